/*
 * Loads and saves CAD content between streams and an attached Eyeshot Design control, which is the
 * state every other member reads. AttachControl binds the control, usually through the attached
 * property in DesignIOProxyBehavior. Load clears the control and starts a background read job. It
 * returns a task that the one-shot WorkCompleted or WorkFailed handler finishes through tcsLoad.
 * Save builds a writer for the chosen format and runs it synchronously. Both expect a control to
 * be attached and refuse to start while it is busy.
 */
using devDept;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Translators;
using devDept.Serialization;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Cad;

public class DesignIOProxy : IDisposable
{
    #region "Fields - Members"
    private Design? _designControl = null!;
    private bool _disposedValue;
    private readonly IErrorLogger _errorLogger;

    #endregion

    /// <summary>
    /// Completion source for the load in flight. Load sets it, and whichever load handler finishes
    /// the task sets it back to null.
    /// </summary>
    private TaskCompletionSource<bool>? tcsLoad;

    public DesignIOProxy(IErrorLogger errorLogger)
    {
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Invoked after each non-null control is attached.
    /// </summary>
    public Action OnControlAttached { get; set; } = null!;

    /// <summary>
    /// Unsubscribes from the previous control before subscribing to the new one, so re-attaching
    /// the same control leaves a single subscription, and passing null only detaches.
    /// </summary>
    public void AttachControl(Design designControl)
    {
        // 1. Detach from the old control if one was attached
        if (_designControl != null)
        {
            _designControl.WorkCompleted -= EyeshotControl_WorkCompleted;
        }

        // 2. Attach to the new one
        _designControl = designControl;

        if(_designControl != null)
        {
            _designControl.WorkCompleted += EyeshotControl_WorkCompleted; ;
            if(OnControlAttached != null)
            {
                OnControlAttached();
            }
        }
    }

    /// <summary>
    /// Stays subscribed for the proxy's lifetime, so every finished read job is zoomed to fit,
    /// including reads not started through Load.
    /// </summary>
    private void EyeshotControl_WorkCompleted(object sender, WorkCompletedEventArgs e)
    {
        Design designControl =(Design)sender;

        if(e.WorkUnit is ReadFileAsync readFileAsyncJob)
        {
            designControl.ZoomFit();
        }
    }

    #region Public Methods and Properties

    public bool IsInitialized { get => _designControl! != null!; }

    public bool IsBusy
    {
        get
        {
            GaurdControlIsSet();
            return _designControl!.IsBusy;
        }
    }

    /// <summary>
    /// DoWork runs the writer on the calling thread, so the returned task is already complete and a
    /// write error is thrown rather than faulting the task.
    /// </summary>
    public Task Save(Stream streamToWriteTo, CadFileType cadFileType)
    {
        if (_designControl!.IsBusy)
        {
            throw new InvalidOperationException("Cannot call Load() while the control is busy.");
        }

        WriteFileAsync writeJob;

        if (cadFileType == CadFileType.SheetMetal) //Shemet Metal 
        {
            var param = new WriteFileParams(_designControl!.Document,contentType.Model, default) { Content = contentType.sMetal, SerializationMode = serializationType.BinaryDesign};
            writeJob = new WriteFile(param, streamToWriteTo);
            
        }
        else if (cadFileType == CadFileType.Dxf) //Dxf StandAlone
        {

            // DXF targets the 2004 Autodesk version with Purge on; the DWG branch uses the same
            // version without setting Purge.
            var param = new WriteAutodeskParams(_designControl!.Document)
            {
                Version = autodeskVersionType._2004,
                Format = WriteAutodesk.formatType.dxf,
                Password = null
            };
            param.Purge = true;
            writeJob = new WriteAutodesk(param, streamToWriteTo);
        }
        else if(CadFileType.Any == cadFileType) //Dwg
        {
            writeJob = new WriteAutodesk(new WriteAutodeskParams(_designControl!.Document)
            {
                Version = autodeskVersionType._2004,
                Format = WriteAutodesk.formatType.dwg
            }, streamToWriteTo);
        }
        else
        {
            throw new InvalidOperationException("Unsupported file type");
        }

        writeJob.DoWork();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolves true once the read content is opened into the control and false when the reader
    /// reports failure. It faults when the work fails or anything before StartWork throws. Dxf and
    /// Any use identical reader settings.
    /// </summary>
    public Task<bool> Load(Stream byteStream, CadFileType cadFileType)
    {
        try
        {
            if (_designControl!.IsBusy)
            {
                throw new InvalidOperationException($"Cannot call {nameof(Load)}() while the control is busy.");
            }

            // Clearing happens before the read starts, so a load that fails or returns false
            // leaves the control empty.
            _designControl!.Clear();

            WorkUnit workUnit;

            if (cadFileType == CadFileType.SheetMetal) //Shemet Metal 
            {
                workUnit = new ReadFile(byteStream, contentType.sMetal);
            }
            else if (cadFileType == CadFileType.Dxf) //Dxf StandAlone
            {
                workUnit = new ReadAutodesk(byteStream, null, true, true)
                {
                    SkipOleObjects = true,
                    SkipExternalReferences = true,
                };
            }
            else if (CadFileType.Any == cadFileType)
            {
                workUnit = new ReadAutodesk(byteStream, null, true, true)
                {
                    SkipOleObjects = true,
                    SkipExternalReferences = true,
                };
            }
            else
            {
                throw new InvalidOperationException("Unsupported file type");
            }

            tcsLoad = new TaskCompletionSource<bool>();


            // These subscriptions exist only for this load; each handler removes both before
            // completing the task, so the task is finished once.
            _designControl.WorkCompleted += OnLoadWorkCompleted;
            _designControl.WorkFailed += OnLoadWorkFailed;

            _designControl.StartWork(workUnit);

            return tcsLoad.Task;
        }
        catch (Exception ex)
        {
            // The exception goes to the error logger before being returned as the task's fault.
            _errorLogger.Catch2(ex,true);


            // A throw, such as the busy check, still yields a faulted task of its own instead of
            // an exception from Load.
            var failedLoad = new TaskCompletionSource<bool>();
            failedLoad.SetException(ex);

            return failedLoad.Task;
        }
    }

    /// <summary>
    /// Throws if no control is attached; otherwise it empties the control and invalidates it so the
    /// view is redrawn.
    /// </summary>
    public void Clear()
    {
        if(_designControl == null)
        {
            throw new InvalidOperationException("Cannot call clear before the design control is attached");
        }

        _designControl.Clear();
        _designControl.Invalidate();
    }

    /// <summary>
    /// Removes both load subscriptions, then faults the pending task with the work's exception.
    /// </summary>
    private void OnLoadWorkFailed(object sender, WorkFailedEventArgs e)
    {
        Design designControl = (Design)sender;
        designControl.WorkCompleted -= OnLoadWorkCompleted;
        designControl.WorkFailed -= OnLoadWorkFailed;

        if (tcsLoad == null)
        {
            throw new InvalidOperationException($"{nameof(Design.WorkCompleted)} was triggered but the {nameof(TaskCompletionSource<bool>)} is null. This handler should not be listening if tcs is null. Did it stop listening last run?");
        }

        tcsLoad.SetException(e.Exception);
        tcsLoad = null;
    }

    /// <summary>
    /// Both subscriptions are removed first, so even the throwing paths below leave no handler
    /// attached for the next load.
    /// </summary>
    private void OnLoadWorkCompleted(object sender, WorkCompletedEventArgs e)
    {
        Design designControl = (Design)sender;
        designControl.WorkCompleted -= OnLoadWorkCompleted;
        designControl.WorkFailed -= OnLoadWorkFailed;

        if (e.WorkUnit is ReadFileAsync readFileAsyncJob)
        {
            if (tcsLoad == null)
            {
                throw new InvalidOperationException($"{nameof(Design.WorkCompleted)} was triggered but the {nameof(TaskCompletionSource<bool>)} is null. This handler should not be listening if tcs is null. Did it stop listening last run?");
            }

            var result = readFileAsyncJob.Result;

            // A false reader result completes the task with false and opens nothing, leaving the
            // control as Load cleared it.
            if(!result)
            {
                tcsLoad.SetResult(false);
                tcsLoad = null;
                return;
            }
            // The read content is moved into the control, fitted and redrawn before the task
            // resolves, so awaiting code sees the loaded model.
            readFileAsyncJob.OpenTo(designControl, null, false);
            designControl.ZoomFit();
            designControl.Invalidate();

            tcsLoad.SetResult(true);
            tcsLoad = null;
        }
        else
        {
            throw new NotImplementedException("Proxy handling of anything but load and save async operations is not implemented");
        }
    }

    #endregion



    #region "Private Functions - Methods"

    private void GaurdControlIsSet()
    {
        if (_designControl == null)
        {
            throw new InvalidOperationException("You must set the Design control with SetControl(...) before using this function.");
        }
    }
    #endregion





    /// <summary>
    /// _disposedValue makes repeat calls do nothing. AttachControl(null) removes the WorkCompleted
    /// subscription and drops the control without raising OnControlAttached.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                AttachControl(null);
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
