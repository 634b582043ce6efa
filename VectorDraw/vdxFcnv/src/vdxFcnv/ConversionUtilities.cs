/*
 * Connects vdDocument objects to native conversion libraries for DWG, DXF, DGN, DWF and PDF work,
 * and to managed readers and writers for OBJ, STL and SKP. Most native operations take the same
 * route: Validate checks the environment and caches its answer, GetNewDwgModule or GetNewPDFModule
 * loads the library and caches its handle, GetProcAddress finds an export by name, and Marshal
 * wraps that export in one of the private delegates declared near the end. Under Mono, the DXF/DWG
 * conversions and the two proxy-record builders call P/Invoke imports of a separate library
 * instead. Every method shares the lock object, the cached module handles and retcase.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

using VectorDraw.Serialize;
using VectorDraw.Professional.Utilities;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.WinMessages;
using VectorDraw.Geometry;
using VectorDraw.Generics;


namespace vdxFcnv
{
    /// <summary>
    /// The attribute applies to the P/Invoke imports in this class. On the .NET Framework it stops
    /// the runtime from doing a full security stack walk on each unmanaged call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class ConversionUtilities
    {
        /// <summary>
        /// A single lock that most methods take around their native or format-service calls, so
        /// those calls run one at a time across threads. C# locks are reentrant on the same thread,
        /// so a method that already holds the lock can still call Validate, which takes the same
        /// lock again.
        /// </summary>
        static object lockThreadObj = new object();
        #region[enum dxfversion]
        #region DxfVersion enum

        /// <summary>
        /// This enum sets the DXF version for ConvertDwg2Dxf. The Windows export receives its
        /// integer value. The Mono import receives its name through ToString, so DXF2004 is sent as
        /// the string "DXF2004".
        /// </summary>
        [ComVisible(true)]
        public enum DxfVersion
        {
            Default = 0,
            DXF12 = 1,
            DXF2000 = 2,
            DXF2004 = 3
        }
        #endregion        
        #endregion
        #region DLL imports 
        #region Linux access to dlls
        /// <summary>
        /// The three imports below bind to this library. They are only called on the Mono branches,
        /// and P/Invoke resolves an import at its first call, so the Windows paths never touch this
        /// library through them.
        /// </summary>
        private const string xFiles_Lnx_DLL = "xFiles_Lnx.dll";
        /// <summary>
        /// ConvertDwg2Dxf and ConvertDxf2Dwg treat a return value of 0 as success. ProgressFuncPtr
        /// is a native function pointer made from a RaiseProgressHandler delegate.
        /// </summary>
        [DllImport(xFiles_Lnx_DLL, EntryPoint = "Convert")]
        static extern int lnx_convert(String source, String dest, String version, IntPtr ProgressFuncPtr);

        /// <summary>
        /// Returns a buffer allocated on the native side and writes its byte length into dataSize.
        /// The caller copies exactly dataSize bytes out of it and then passes the pointer to
        /// lnx_FreeMemory.
        /// </summary>
        [DllImport(xFiles_Lnx_DLL, EntryPoint = "ACISDataToProxy")]
        static extern IntPtr lnx_ACISDataToProxy(Byte[] satData, int length, ref int dataSize);

        /// <summary>
        /// Takes the insertion point, normal and direction as nine separate doubles and the colors
        /// as packed integers. The result buffer and its length follow the same contract as
        /// lnx_ACISDataToProxy.
        /// </summary>
        [DllImport(xFiles_Lnx_DLL, EntryPoint = "ToleranceDataToProxy")]
        static extern IntPtr lnx_ToleranceDataToProxy(String text, double px, double py, double pz, double vx, double vy, double vz, double dx, double dy, double dz, int TextColor, double TextHeight, double ScaleFactor, int DimLineColor, ref int dataSize);

        /// <summary>
        /// Releases the buffers returned by the two proxy imports. Callers wrap this call in an
        /// empty catch, so a failure here still leaves the copied record in place.
        /// </summary>
        [DllImport(xFiles_Lnx_DLL, EntryPoint = "FreeMemory")]
        static extern void lnx_FreeMemory(IntPtr data);
        #endregion
        #endregion

        #region Module acces details
        /// <summary>
        /// Each handle is cached after the first successful load and then reused by every later
        /// call. A value of zero means the library is not loaded yet or the last attempt failed, so
        /// the next call tries again.
        /// </summary>
        static IntPtr DwgModuleNew = IntPtr.Zero;
        static IntPtr PDFModuleNew = IntPtr.Zero;

        /// <summary>
        /// Calls LoadLibrary only when File.Exists confirms the path, and File.Exists returns false
        /// for a null or empty path. Any exception is swallowed, so a bad path or a failed load
        /// both come back as IntPtr.Zero.
        /// </summary>
        static IntPtr LoadModuleLibrary(string filename)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                if (File.Exists(filename))
                {
                    hModule = Kernel32.LoadLibrary(filename);
                }
            }
            catch { }
            return hModule;
        }

        /// <summary>
        /// Builds the DWG library name from the process bitness. A 64-bit process looks for
        /// "\x64\xFiles64.dll". A 32-bit process looks for "xFiles.dll" first and then
        /// "\x86\xFiles.dll". Whatever Activator.FindFile returns is handed to LoadModuleLibrary,
        /// which returns zero for a path that does not exist.
        /// </summary>
        static IntPtr GetNewDwgModule()
        {
            if (DwgModuleNew != IntPtr.Zero)
                return DwgModuleNew;
            string strFileLoad = "xFiles" + (IntPtr.Size == 8 ? "64" : "") + ".dll";
            if (IntPtr.Size == 8)
                strFileLoad = "\\x64\\" + strFileLoad;
            string strFindLoad = VectorDraw.Serialize.Activator.FindFile(strFileLoad);
            // The x86 subfolder is only a fallback for 32-bit processes. A 64-bit process gets no
            // second attempt.
            if (!File.Exists(strFindLoad) && IntPtr.Size == 4)
                strFindLoad = VectorDraw.Serialize.Activator.FindFile("\\x86\\" + strFileLoad);
            DwgModuleNew = LoadModuleLibrary(strFindLoad);
            return DwgModuleNew;
        }

        /// <summary>
        /// Follows the same lookup as GetNewDwgModule, but for the PDF library. The name is
        /// "xFiles_pdf64.dll" under "\x64\" in 64-bit processes, and "xFiles_pdf.dll" with a
        /// "\x86\" fallback in 32-bit ones.
        /// </summary>
        static IntPtr GetNewPDFModule()
        {
            if (PDFModuleNew != IntPtr.Zero)
                return PDFModuleNew;
            string strFileLoad = "xFiles_pdf" + (IntPtr.Size == 8 ? "64" : "") + ".dll";
            if (IntPtr.Size == 8)
                strFileLoad = "\\x64\\" + strFileLoad;
            string strFindLoad = VectorDraw.Serialize.Activator.FindFile(strFileLoad);
            if (!File.Exists(strFindLoad) && IntPtr.Size == 4)
                strFindLoad = VectorDraw.Serialize.Activator.FindFile("\\x86\\" + strFileLoad);
            PDFModuleNew = LoadModuleLibrary(strFindLoad);
            return PDFModuleNew;
        }
        #endregion

        #region Validation methods
        /// <summary>
        /// Stores the cached result of Validate. -1 means not checked yet, 0 means every check
        /// failed, and 1 to 11 records which check succeeded. It is never reset, so the first
        /// verdict holds for the life of the process.
        /// </summary>
        static int retcase = -1;

        /// <summary>
        /// Treats the argument as a folder and looks there for a TD_Root*.dll whose version
        /// resource has an accepted product name. A null or blank argument falls back to the
        /// current directory. A path that cannot be parsed, or that does not exist, returns false.
        /// </summary>
        static bool ISFileExist(string path)
        {
            if (path == null)
                path = "";
            path = path.Trim();
            if (path == "")
                path = Environment.CurrentDirectory;
            try
            {
                // Appending a separator and then taking GetDirectoryName normalises a folder path:
                // "C:\dd" becomes "C:\dd\" and then "C:\dd". Invalid path characters make
                // GetDirectoryName throw, and that is reported as false.
                path = Path.GetDirectoryName(path + Path.DirectorySeparatorChar);
            }
            catch { return false; }
            if (!Directory.Exists(path)) return false;
            // Only the top level of the folder is searched. The first DLL whose ProductName equals
            // one of three names (case-insensitive) or contains one of two substrings
            // (case-sensitive IndexOf) makes the method return true.
            foreach (string filename in Directory.GetFiles(path, "TD_Root*.dll", SearchOption.TopDirectoryOnly))
            {
                FileVersionInfo fArt = FileVersionInfo.GetVersionInfo(filename);
                if (String.Compare(fArt.ProductName, "DWGdirect", true) == 0)
                    return true;
                if (String.Compare(fArt.ProductName, "Teigha™ for .dwg files", true) == 0)
                    return true;
                if (String.Compare(fArt.ProductName, "ODA SDK", true) == 0)
                    return true;
                if (fArt.ProductName.IndexOf("Teigha") > -1)
                    return true;
                if (fArt.ProductName.IndexOf("ODA SDK") > -1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reports whether the PDF library can be loaded. It does not call Validate. As a side
        /// effect it loads and caches the PDF module handle used by the PDF methods further down.
        /// </summary>
        public static bool ValidatePDF()
        {

            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewPDFModule();
            if (hModule == IntPtr.Zero) return false;
            return true;
        }
        /// <summary>
        /// Runs a fixed sequence of checks and stops at the first one that passes. The order is:
        /// four registry values naming an existing file, then TD_Root DLL folders from two registry
        /// values, the executable folder and this library's own folder, then a registry match with
        /// the entry assembly, and finally the executable's company name. The whole sequence runs
        /// under the shared lock so concurrent first calls do not probe twice.
        /// </summary>
        public static bool Validate()
        {
            lock (lockThreadObj)
            {
                bool ret = false;
                if (retcase >= 0)
                    return retcase > 0;
                // retcase is set to 0 before any probe. If every check then fails, later calls
                // return false at once and do not repeat the registry and file-system work.
                retcase = 0;
                string root = "";
                string filename = "";
                // The machine-wide value is read before the per-user value, and the newer value
                // name is read before the older one. A value only counts if it is non-empty and
                // names an existing file; a folder path does not count.
                filename = vdGlobals.getuservalue(Registry.LocalMachine, "DrawingConvertAppPath6_4", "");
                if (filename != null && filename != "")
                    if (File.Exists(filename))
                    {
                        retcase = 1;
                        return true;
                    }
                filename = vdGlobals.getuservalue(Registry.CurrentUser, "DrawingConvertAppPath6_4", "");
                if (filename != null && filename != "")
                    if (File.Exists(filename))
                    {
                        retcase = 2;
                        return true;
                    }
                filename = vdGlobals.getuservalue(Registry.LocalMachine, "DrawingConvertAppPath6", "");
                if (filename != null && filename != "")
                    if (File.Exists(filename))
                    {
                        retcase = 3;
                        return true;
                    }
                filename = vdGlobals.getuservalue(Registry.CurrentUser, "DrawingConvertAppPath6", "");
                if (filename != null && filename != "")
                    if (File.Exists(filename))
                    {
                        retcase = 4;
                        return true;
                    }
                // An exception in any probe in this block skips the remaining probes of the block.
                // Execution then continues with the entry-assembly registry checks below.
                try
                {
                    if (ISFileExist(vdGlobals.getuservalue(Registry.CurrentUser, "ddroot", "")))
                    {
                        retcase = 5;
                        return true;
                    }
                    if (ISFileExist(vdGlobals.getuservalue(Registry.LocalMachine, "ddroot", "")))
                    {
                        retcase = 6;
                        return true;
                    }
                    if (ISFileExist(Path.GetDirectoryName(Application.ExecutablePath)))
                    {
                        retcase = 7;
                        return true;
                    }
                    // CodeBase is a file URI. Uri moves any '#' in the path into Fragment, so
                    // appending Fragment to LocalPath gives back the complete file path before its
                    // folder is taken.
                    Uri uri = new Uri(typeof(VectorDraw.Serialize.Activator).Assembly.GetName().CodeBase);
                    if (ISFileExist(Path.GetDirectoryName(uri.LocalPath + uri.Fragment)))
                    {
                        retcase = 8;
                        return true;
                    }
                }
                catch { }
                try
                {
                    // GetEntryAssembly returns null when the process was not started from a
                    // managed executable. In that case checks 9 and 10 are skipped entirely.
                    Assembly asm = Assembly.GetEntryAssembly();
                    if (asm != null)
                    {

                        Uri u1 = new Uri(asm.GetName().CodeBase);
                        Uri u2 = null;
                        root = "";
                        // Four key locations are tried in order: machine, machine WOW6432Node,
                        // user, and user WOW6432Node. Only the first key that opens is searched.
                        RegistryKey rkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\VectorDraw\\UserValues\\ddroot_vd", false);
                        if (rkey == null)
                            rkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\VectorDraw\\UserValues\\ddroot_vd", false);
                        if (rkey == null)
                            rkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\VectorDraw\\UserValues\\ddroot_vd", false);
                        if (rkey == null)
                            rkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\VectorDraw\\UserValues\\ddroot_vd", false);
                        if (rkey != null)
                        {
                            ret = false;
                            string[] vals = rkey.GetValueNames();
                            if (vals != null)
                            {
                                for(int index = 0; index < vals.Length; index++)
                                {
                                    string str = vals[index];
                                    root = rkey.GetValue(str) as string;
                                    if (root == null || root == "")
                                        continue;
                                    // A value that is not an absolute path makes new Uri throw.
                                    // That exception ends the whole try block, so the single-value
                                    // fallback below is skipped as well.
                                    u2 = new Uri(root);
                                    if (u2.IsFile && String.Compare(u1.LocalPath, u2.LocalPath, true) == 0)
                                    {
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                            rkey.Close();
                            if (ret)
                            {
                                retcase = 9;
                                return true;
                            }
                        }
                        // The per-user value is checked before the machine-wide value. Unlike the
                        // key scan above, the URI here is compared without first checking IsFile.
                        root = vdGlobals.getuservalue(Registry.CurrentUser, "ddroot_vd", "");
                        if (root == "")
                            root = vdGlobals.getuservalue(Registry.LocalMachine, "ddroot_vd", "");
                        if (root != "")
                        {
                            u2 = new Uri(root);
                            if (String.Compare(u1.LocalPath, u2.LocalPath, true) == 0)
                            {
                                retcase = 10;
                                return true;
                            }
                        }
                    }
                }
                catch { }
                try
                {
                    // The last check compares the running executable's CompanyName with a fixed
                    // name, ignoring case.
                    if (String.Compare(FileVersionInfo.GetVersionInfo(Application.ExecutablePath).CompanyName, "VectorDraw", true) == 0)
                    {
                        retcase = 11;
                        return true;
                    }
                }
                catch { }
                // ret can only be true here in theory. Its single true assignment is followed
                // immediately by a return, so reaching this line yields false.
                return ret;
            }
        }

        /// <summary>
        /// Serialises the document through the native SaveToMemory export into a fresh
        /// MemoryStream, as DXF when asDxf is true. It returns null under Mono, when validation
        /// fails, when the library cannot be loaded, when the export is absent, when the native
        /// call returns zero, or when it throws. Only the validation failure, the load failure and
        /// a thrown exception are reported through RaiseGenericError.
        /// </summary>
        public static MemoryStream SaveToMemoryStream(vdDocument document, bool asDxf)
        {
            if (Kernel32.IsMonoVM) return null;
            lock (lockThreadObj)
            {
                if (!Validate())
                {
                    document.RaiseGenericError("vdDocument.Save", "FileUnsupported File Format");
                    return null;
                }
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero)
                {
                    document.RaiseGenericError("vdDocument.Save", "Missing Libraries");
                    return null;
                }
                string strFncName = "";
                strFncName = "SaveToMemory";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return null;
                SaveToMemoryDelegate Func = (SaveToMemoryDelegate)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(SaveToMemoryDelegate));
                try
                {
                    byte[] bytes = null;
                    IntPtr retVal = IntPtr.Zero;
                    // The native side returns a global-memory handle. Zero means it produced
                    // nothing, and no error event is raised for that case.
                    retVal = Func(document, asDxf);
                    if (retVal == IntPtr.Zero) return null;
                    // The bytes must be read out through HandleToBytes before GlobalFree releases
                    // the handle. The MemoryStream is then built over the managed array, not the
                    // native memory.
                    bytes = Kernel32.HandleToBytes(retVal);
                    Kernel32.GlobalFree(retVal);
                    return new MemoryStream(bytes);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Save", ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream into a byte array and passes the array and its length to the
        /// native LoadFromMemory export. Unlike the save path, this method does not take
        /// lockThreadObj.
        /// </summary>
        public static bool LoadFromStream(vdDocument document, Stream stream)
        {
            if (Kernel32.IsMonoVM) return false;
            if (!Validate())
            {
                document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                return false;
            }
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewDwgModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                return false;
            }
            string strFncName = "";
            strFncName = "LoadFromMemory";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return false;
            LoadFromMemoryDelegate Func = (LoadFromMemoryDelegate)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(LoadFromMemoryDelegate));
            try
            {
                // The null check comes after the library lookup. A library that cannot be loaded
                // is therefore reported even when the stream is null, while a null stream alone
                // returns false without any error event.
                if (stream == null)
                    return false;
                // Length is cast to int and the stream is rewound to position 0. Bytes the caller
                // has already consumed are included again.
                var count = (int)stream.Length;
                stream.Seek(0, SeekOrigin.Begin);
                var data = new byte[count];
                stream.Read(data, 0, count);
                bool retVal = Func(document, data, count);
                return retVal;
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("vdDocument.Open", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Asks the native GetThumbnailImage export to fill an out ByteArray for the given file.
        /// The method returns null when the export reports false, when the call throws, or when any
        /// earlier step fails.
        /// </summary>
        public static ByteArray getThumbnailImage(vdDocument document, string filename)
        {
            if (Kernel32.IsMonoVM) return null;
            lock (lockThreadObj)
            {
                if (!Validate())
                {
                    document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                    return null;
                }
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero)
                {
                    document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                    return null;
                }
                string strFncName = "GetThumbnailImage";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return null;
                GetThumbnailImage Func = (GetThumbnailImage)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(GetThumbnailImage));
                ByteArray image = null;
                try
                {
                    if (!Func(document, filename, out image))
                        return null;
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Open", ex.Message);
                    return null;
                }
                return image;
            }
        }

        /// <summary>
        /// Replaces the document's contents with an OBJ file using the managed vdOBJ_Format
        /// service. Undo recording is disabled and the action stack is frozen for the whole import,
        /// and both are restored in reverse order at the end.
        /// </summary>
        public static bool OpenOBJ(vdDocument document, string filename)
        {
            bool retval = false;
            document.UndoHistory.PushEnable(false);
            document.FreezeActionsStack.Push(true);
            // The clear happens before the lock is taken, so even a failed import leaves the
            // document emptied rather than merged.
            document.ClearAll();
            lock (lockThreadObj)
            {
                VectorDraw.Professional.Serialize.vdOBJ_Format objService = new VectorDraw.Professional.Serialize.vdOBJ_Format();
                try
                {
                    retval = objService.Open(filename, document);
                }
                catch
                {
                    // A thrown import clears any partial content. retval stays false, so the
                    // caller sees a failure, and no error event is raised.
                    document.ClearAll();
                }
            }
            // EnsureDefaults and ZoomExtents run on both success and failure. They run before the
            // stacks are popped, so neither step is recorded in undo.
            document.EnsureDefaults();
            document.ZoomExtents();
            document.FreezeActionsStack.Pop();
            document.UndoHistory.PopEnable();
            return retval;
        }

        /// <summary>
        /// Follows the same sequence as OpenOBJ, but uses the vdSTL_Format service for STL input.
        /// </summary>
        public static bool OpenSTL(vdDocument document, string filename)
        {
            bool retval = false;
            document.UndoHistory.PushEnable(false);
            document.FreezeActionsStack.Push(true);
            document.ClearAll();
            lock (lockThreadObj)
            {
                VectorDraw.Professional.Serialize.vdSTL_Format objService = new VectorDraw.Professional.Serialize.vdSTL_Format();
                try
                {
                    retval = objService.Open(filename, document);
                }
                catch
                {
                    document.ClearAll();
                }
            }
            document.EnsureDefaults();
            document.ZoomExtents();
            document.FreezeActionsStack.Pop();
            document.UndoHistory.PopEnable();
            return retval;
        }

        /// <summary>
        /// Saves the given document to an STL file.
        /// </summary>
        /// <param name="document">The document to save.</param>
        /// <param name="filename">The STL filename.</param>
        /// <returns>Returns true if saving succeeded, false otherwise.</returns>
        public static bool SaveSTL(vdDocument document, string filename)
        {
            // Only the lock guards this call. An exception thrown by vdSTL_Format.Save reaches the
            // caller, because this method has no catch.
            lock (lockThreadObj)
            {
                VectorDraw.Professional.Serialize.vdSTL_Format objService = new VectorDraw.Professional.Serialize.vdSTL_Format();
                return objService.Save(filename, document);
            }
        }

        /// <summary>
        /// Imports a SketchUp file through vdskupOpen, whose Open returns 0 on success. It follows
        /// the same undo and freeze sequence as OpenOBJ, except that it does not call ZoomExtents
        /// afterwards.
        /// </summary>
        public static bool OpenSKP(vdDocument document, string filename)
        {
            bool retval = false;
            document.UndoHistory.PushEnable(false);
            document.FreezeActionsStack.Push(true);
            document.ClearAll();
            lock (lockThreadObj)
            {
                vdskupOpen objService = new vdskupOpen();
                try
                {
                    retval = objService.Open(filename, document) == 0;
                }
                catch
                {
                    document.ClearAll();
                }
            }
            document.EnsureDefaults();
            document.FreezeActionsStack.Pop();
            document.UndoHistory.PopEnable();
            return retval;
        }

        /// <summary>
        /// skpRender.Export returns 0 on success. Any exception it throws reaches the caller.
        /// </summary>
        public static bool SaveSKP(vdDocument document, string filename)
        {
            lock (lockThreadObj)
            {
                return skpRender.Export(filename, document) == 0;
            }
        }

        /// <summary>
        /// Sets eleven default comparison tolerances on Globals to one value. These are static
        /// settings, so they affect all later geometry comparisons, not just this document. OpenDwg
        /// calls it with 1E-12 before a DWF import.
        /// </summary>
        static void SetDrawingEQuality(vdDocument document, double equality)
        {
            Globals.DefaultScaleEquality = equality;
            Globals.DefaultLinearEquality = equality;
            Globals.DefaultPointEquality = equality;
            Globals.DefaultPointOnPlaneEquality = equality;
            Globals.DefaultBulgeEquality = equality;
            Globals.DefaultIntersectEquality = equality;
            Globals.DefaultAngularEquality = equality;
            Globals.DefaultAreaEquality = equality;
            Globals.DefaultTextSizeEquality = equality;
            Globals.Default3DMatrixEquality = equality;
            Globals.Default2DMatrixEquality = equality;
        }
        /// <summary>
        /// This delegate's signature must match the native ExportPrintStyle export. The table is
        /// passed as a COM interface and the directory as a BSTR, followed by a template byte array
        /// with its length and a lineweight array with its count.
        /// </summary>
        delegate int _ExportPrintStyle([MarshalAs(UnmanagedType.Interface)] Object vdpst, [MarshalAs(UnmanagedType.BStr)] String DirectoryName, byte[] ctb, int len, double[] lweights, int nlw);
        delegate int _ImportPrintStyle([MarshalAs(UnmanagedType.Interface)] Object vdpst, [MarshalAs(UnmanagedType.BStr)] String filename);
        /// <summary>
        /// Returns 2 when the table, its printer or the printer's document is null. It returns 3
        /// when validation fails, 4 when the library cannot be loaded, and 5 when the export is
        /// absent or throws; otherwise it returns the native result. Codes 3, 4 and 5-by-exception
        /// also raise an error event on the document.
        /// </summary>
        public static int ImportPrintStyle(IvdPrintStyleTable vdpst, string filename)
        {
            // The document is taken from the printer that owns the table. Without it there is
            // nothing to raise errors on, which is why the null case returns 2 silently.
            vdDocument document = (vdpst != null && vdpst.Printer != null) ? ((vdBaseObject)vdpst.Printer).Document : null;
            int retval = 1;
            if (vdpst == null || vdpst.Printer == null || document == null)
                return 2;
            if (!Validate())
            {
                document.RaiseGenericError("ImportPrintStyle", "FileUnsupported File Format");
                return 3;
            }
            IntPtr hModule = IntPtr.Zero;            
            hModule = GetNewDwgModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("ImportPrintStyle", "Missing Libraries");
                return 4;
            }
            string strFncName = "ImportPrintStyle";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return 5;
            _ImportPrintStyle Func = (_ImportPrintStyle)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(_ImportPrintStyle));
            // The lock covers only the native call. Validation and module lookup run before it,
            // and each of those takes or does not need the lock on its own.
            lock (lockThreadObj)
            {
                try
                {
                    retval = Func(vdpst, filename);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("ImportPrintStyle", ex.Message);
                    retval = 5;
                }
            }
            return retval;
        }
        /// <summary>
        /// Writes the print style table into DirectoryName through the native ExportPrintStyle
        /// export. It passes along an embedded template and a sorted list of distinct lineweights.
        /// It uses the same pre-call codes as ImportPrintStyle (2, 3, 4, 5); inside the lock, an
        /// empty table returns 1 and a directory that does not exist returns 2.
        /// </summary>
        public static int ExportPrintStyle(vdPrintStyleTable vdpst, string DirectoryName)
        {
            vdDocument document = (vdpst != null && vdpst.Printer != null) ? ((vdBaseObject)vdpst.Printer).Document : null;
            int retval = 1;
            if (vdpst == null || vdpst.Printer == null || document == null)
                return 2;
            if (!Validate())
            {
                document.RaiseGenericError("ExportPrintStyle", "FileUnsupported File Format");
                return 3;
            }
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewDwgModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("ExportPrintStyle", "Missing Libraries");
                return 4;
            }
            string strFncName = "ExportPrintStyle";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return 5;
            _ExportPrintStyle Func = (_ExportPrintStyle)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(_ExportPrintStyle));
            lock (lockThreadObj)
            {
                try
                {
                    if (vdpst.IsEmpty)
                        return 1;
                    if (!Directory.Exists(DirectoryName)) return 2;
                    SortedDictionary<double, double> coll = new SortedDictionary<double, double>();
                    // This is a base list of 27 values that always goes to the native side.
                    // Lineweights from the table entries are appended to it.
                    DoubleArray lineWeight = new DoubleArray(new double[] { 0, 0.05, 0.09, 0.10, 0.13, 0.15, 0.18, 0.20, 0.25, 0.30, 0.35, 0.40, 0.45, 0.50, 0.53, 0.60, 0.65, 0.70, 
                    0.80, 0.90, 1.00, 1.06, 1.20, 1.40, 1.58, 2.00, 2.11 });
                    for (int i = 0; i < vdpst.Count; i++)
                    {
                        // Negative lineweights are skipped and never reach the native side.
                        if (vdpst[i].LineWeight < 0) continue;
                        lineWeight.Add(vdpst[i].LineWeight);
                    }
                    // The SortedDictionary serves as a sorted set. For example, table weights
                    // 0.25, 0.33 and -1 add only 0.33 (0.25 is already in the base list and -1 is
                    // skipped), giving 28 ascending values with 0.33 between 0.30 and 0.35.
                    for (int i = 0; i < lineWeight.Count; i++)
                    {
                        double lw = lineWeight[i];
                        if (!coll.ContainsKey(lw)) coll.Add(lw, lw);
                    }
                    double[] lweights = new double[coll.Count];
                    int iLw = 0;
                    foreach (double dbl in coll.Keys)
                        lweights[iLw++] = dbl;
                    // The template comes from the project's embedded resources and is passed
                    // unchanged together with its length.
                    byte[] ctb = vdxFcnv.Properties.Resources.acad_ctb;
                    retval = Func(vdpst, DirectoryName, ctb, ctb.Length, lweights, lweights.Length);
                }
                catch (Exception ex)
                {
                    // If an exception occurs here, retval keeps its initial value of 1. An error
                    // event is raised on the document.
                    document.RaiseGenericError("ExportPrintStyle", ex.Message);
                }
            }
            return retval;
        }
        /// <summary>
        /// This function will load the given dwg, dgn or dwf drawing into the document
        /// </summary>
        /// <param name="document">The document which will be populated by the dwg</param>
        /// <param name="filename">The path of dwg file</param>
        public static bool OpenDwg(vdDocument document, string filename)
        {
            // Validation runs before the Mono check. Under Mono an invalid environment therefore
            // still raises an error, while a valid one returns false silently.
            bool Retval = false;
            if (!Validate())
            {
                document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                return false;
            }
            if (Kernel32.IsMonoVM) return false;
            IntPtr hModule = IntPtr.Zero;            
            hModule = GetNewDwgModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                return false;
            }
            string strFncName = "OpenDwg";
            // The file extension, ignoring case, chooses the native export. "plan.DGN" uses
            // OpenDgn, "plan.Dwf" uses OpenDwf, and any other name, including one without an
            // extension, uses OpenDwg.
            if (filename.EndsWith(".dgn", StringComparison.InvariantCultureIgnoreCase))
                strFncName = "OpenDgn";
            else if (filename.EndsWith(".dwf", StringComparison.InvariantCultureIgnoreCase))
                strFncName = "OpenDwf";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return false;
            DwgToDocument Func = (DwgToDocument)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(DwgToDocument));
            bool aborted = false;
            // Undo is disabled and the action stack is frozen before the native import so the
            // loaded entities do not become undo steps. Both are popped before a possible ClearAll
            // below.
            document.UndoHistory.PushEnable(false);
            document.FreezeActionsStack.Push(true);
            // Only the DGN import takes the shared lock. DWG and DWF imports run without it.
            if (strFncName == "OpenDgn")
            {
                lock (lockThreadObj)
                {
                    try
                    {
                        Retval = Func(document, filename);
                    }
                    catch (Exception ex)
                    {
                        document.RaiseGenericError("vdDocument.Open", ex.Message);
                        Retval = false;
                        aborted = true;
                    }
                }
            }
            else
            {
                // The caller's import flags are saved here and restored after the import, whether
                // it succeeds or fails, so the DWF override does not persist.
                vdFileProperties.DWGImportFlags dwgImportFlags = document.FileProperties.ImportDWGFlags;
                if (strFncName == "OpenDwf")
                {
                    // DWF input is always read with these three flags, and the global tolerances
                    // are set to 1E-12. The tolerance change is not undone at the end of this
                    // method.
                    document.FileProperties.ImportDWGFlags = vdFileProperties.DWGImportFlags.Lineweights | vdFileProperties.DWGImportFlags.MultiLayout | vdFileProperties.DWGImportFlags.SpaceFasterFill;
                    SetDrawingEQuality(document, 1E-12);
                }
                try
                {
                    Retval = Func(document, filename);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Open", ex.Message);
                    Retval = false;
                    aborted = true;
                }
                // After a successful DWF import, the model and every layout are zoomed to their
                // extents. Printer paper display is also turned off for every layout.
                if (Retval && strFncName == "OpenDwf")
                {
                    document.Model.ZoomExtents();
                    foreach (vdLayout layout in document.LayOuts)
                    {
                        layout.ZoomExtents();
                        layout.DisableShowPrinterPaper = true;
                    }
                }
                document.FileProperties.ImportDWGFlags = dwgImportFlags;
            }
            document.FreezeActionsStack.Pop();
            document.UndoHistory.PopEnable();
            // Only a thrown exception clears the document. A native false return leaves whatever
            // the import produced.
            if (aborted)
                document.ClearAll();
            return Retval;
        }
        /// <summary>
        /// This function will convert the given drawing to dwg
        /// </summary>
        /// <param name="document">The document to be converted</param>
        /// <param name="filename">The path of output dwg file</param>
        public static bool SaveDwg(vdDocument document, string filename)
        {
            // Writes the document through the native SaveDgn export when the name ends in ".dgn"
            // (ignoring case), and through SaveDwg otherwise. All steps run under the shared lock.
            if (Kernel32.IsMonoVM) return false;
            lock (lockThreadObj)
            {
                if (!Validate())
                {
                    document.RaiseGenericError("vdDocument.Save", "FileUnsupported File Format");
                    return false;
                }
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero)
                {
                    document.RaiseGenericError("vdDocument.Save", "Missing Libraries");
                    return false;
                }
                string strFncName = "SaveDwg";
                if (filename.EndsWith(".dgn", StringComparison.InvariantCultureIgnoreCase))
                    strFncName = "SaveDgn";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return false;
                DocumentToDwg Func = (DocumentToDwg)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(DocumentToDwg));

                bool retval = false;
                try
                {
                    retval = Func(document, filename);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Save", ex.Message);
                    retval = false;
                }
                return retval;
            }
        }

        /// <summary>
        /// Builds a proxy record for a tolerance entity and returns its bytes. It returns null when
        /// validation fails, when the library or export cannot be found, or when the native call
        /// returns nothing. Windows uses the loaded module and a global-memory handle; Mono uses
        /// the lnx import and its own free function.
        /// </summary>
        public static byte[] ToleranceDataToProxyRecords(string text, gPoint inspt, Vector normal, Vector direction, vdColor TextColor, double TextHeight, double ScaleFactor, vdColor DimLineColor)
        {
            lock (lockThreadObj)
            {
                if (!ConversionUtilities.Validate()) return null;
                byte[] record = null;
                if (!Kernel32.IsMonoVM)
                {
                    IntPtr hModule = IntPtr.Zero;
                    hModule = GetNewDwgModule();
                    if (hModule == IntPtr.Zero) return null;
                    string strFncName = "ToleranceDataToProxy";
                    IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                    if (Ptr == IntPtr.Zero) return null;
                    ToleranceDataToProxyFunc Func = (ToleranceDataToProxyFunc)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(ToleranceDataToProxyFunc));
                    IntPtr retVal = IntPtr.Zero;
                    try
                    {
                        // Points and vectors are flattened into x, y, z doubles, and colors are
                        // packed with ToInt32, matching the native parameter order exactly.
                        retVal = Func(text, inspt.x, inspt.y, inspt.z, normal.x, normal.y, normal.z, direction.x, direction.y, direction.z, TextColor.ToInt32(), TextHeight, ScaleFactor, DimLineColor.ToInt32());
                        if (retVal == IntPtr.Zero) return null;
                        record = Kernel32.HandleToBytes(retVal);
                        Kernel32.GlobalFree(retVal);
                    }
                    catch
                    {
                        record = null;
                    }
                }
                else
                {
                    int nLen = 0;
                    // On the Mono path the native side reports the buffer length through nLen. The
                    // method copies exactly that many bytes and then frees the buffer.
                    IntPtr ptr = lnx_ToleranceDataToProxy(text, inspt.x, inspt.y, inspt.z, normal.x, normal.y, normal.z, direction.x, direction.y, direction.z, TextColor.ToInt32(), TextHeight, ScaleFactor, DimLineColor.ToInt32(), ref nLen);
                    if (ptr != IntPtr.Zero)
                    {
                        record = new byte[nLen];
                        Marshal.Copy(ptr, record, 0, nLen);
                        try
                        {
                            lnx_FreeMemory(ptr);
                        }
                        catch { }
                    }
                }
                return record;
            }
        }
        /// <summary>
        /// Passes the OLE bytes and the target size to the native export, which returns a COM
        /// object. The "as" cast turns any result that is not a vdImageDef into null, and
        /// exceptions also give null without an error event.
        /// </summary>
        public static vdImageDef OleBytesToImageBytes(vdDocument document, ByteArray dxfbytes, double width, double height)
        {
            if (Kernel32.IsMonoVM) return null;
            lock (lockThreadObj)
            {
                object img = null;
                if (!ConversionUtilities.Validate())
                    return null;
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero) return null;
                string strFncName = "OleBytesToImageBytes";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return null;
                OleBytesToImageBytesFunc Func = (OleBytesToImageBytesFunc)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(OleBytesToImageBytesFunc));
                try
                {
                    img = Func(document, dxfbytes, width, height);
                }
                catch
                {
                    img = null;
                }
                return img as vdImageDef;
            }
        }
        /// <summary>
        /// Creates an empty ByteArray and lets the native export fill it from the image. A false
        /// result or an exception discards it and returns null.
        /// </summary>
        public static ByteArray OleBytesFromImageBytes(vdImage image)
        {
            if (Kernel32.IsMonoVM) return null;
            lock (lockThreadObj)
            {
                ByteArray dxfbytes = null;
                if (!ConversionUtilities.Validate())
                    return null;
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero) return null;
                string strFncName = "OleBytesFromImageBytes";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return null;
                OleBytesFromImageBytesFunc Func = (OleBytesFromImageBytesFunc)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(OleBytesFromImageBytesFunc));
                try
                {
                    dxfbytes = new ByteArray();
                    if (!Func(image, dxfbytes))
                        dxfbytes = null;
                }
                catch
                {
                    dxfbytes = null;
                }
                return dxfbytes;
            }
        }
        /// <summary>
        /// Joins the byte arrays into one buffer with CR LF (13, 10) after each one, then converts
        /// that buffer to a proxy record through the native or Mono export.
        /// </summary>
        public static byte[] AcisDataToProxyRecords(vdArray<byte[]> data)
        {
            lock (lockThreadObj)
            {
                if (!ConversionUtilities.Validate()) return null;
                int len = 0;
                // Each array contributes its length plus 2 for the line break. For arrays of 3 and
                // 5 bytes, len is 5 + 7 = 12, and the output holds the 3 bytes, 13, 10, the 5
                // bytes, 13, 10. An empty collection gives a zero-length buffer.
                foreach (byte[] a in data)
                    len += a.Length + 2;
                byte[] input = new byte[len];
                len = 0;
                foreach (byte[] a in data)
                {
                    for (int j = 0; j < a.Length; j++)
                    {
                        input[len] = a[j];
                        len++;
                    }
                    input[len] = 13;
                    len++;
                    input[len] = 10;
                    len++;
                }
                byte[] record = null;
                IntPtr retVal = IntPtr.Zero;
                if (!Kernel32.IsMonoVM)
                {
                    IntPtr hModule = IntPtr.Zero;
                    hModule = GetNewDwgModule();
                    if (hModule == IntPtr.Zero) return null;
                    string strFncName = "ACISDataToProxy";
                    IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                    if (Ptr == IntPtr.Zero) return null;
                    ACISDataToProxyFunc Func = (ACISDataToProxyFunc)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(ACISDataToProxyFunc));
                    try
                    {
                        // On Windows the byte count is not returned separately.
                        // Kernel32.HandleToBytes reads it from the global-memory handle before
                        // GlobalFree releases it.
                        retVal = Func(input, input.Length);
                        if (retVal == IntPtr.Zero) return null;
                        record = Kernel32.HandleToBytes(retVal);
                        Kernel32.GlobalFree(retVal);
                    }
                    catch
                    {
                        record = null;
                    }
                }
                else
                {
                    int nLen=0;
                    IntPtr ptr = lnx_ACISDataToProxy(input, input.Length, ref nLen);
                    if (ptr != IntPtr.Zero)
                    {
                        record = new byte[nLen];
                        Marshal.Copy(ptr, record, 0, nLen);
                        try
                        {
                            lnx_FreeMemory(ptr);
                        }
                        catch { }
                    }
                }
                return record;
            }
        }
        /// <summary>
        /// Each delegate below must match the calling convention and parameters of the native
        /// export it wraps. Marshal.GetDelegateForFunctionPointer does not check the signature, so
        /// a mismatch shows up only at call time.
        /// </summary>
        private delegate IntPtr ToleranceDataToProxyFunc(String text, double px, double py, double pz, double vx, double vy, double vz, double dx, double dy, double dz, int TextColor, double TextHeight, double ScaleFactor, int DimLineColor);
        private delegate IntPtr ACISDataToProxyFunc(Byte[] satData, Int32 length);
        /// <summary>
        /// With UnmanagedType.Interface, the managed document is passed to native code as a COM
        /// interface pointer. This lets the native side call back into the document object.
        /// </summary>
        private delegate IntPtr SaveToMemoryDelegate([MarshalAs(UnmanagedType.Interface)] object document, bool asDxf);
        private delegate bool LoadFromMemoryDelegate([MarshalAs(UnmanagedType.Interface)] object document, byte[] satData, Int32 length);
        private delegate bool OleBytesFromImageBytesFunc([MarshalAs(UnmanagedType.Interface)] object image, [MarshalAs(UnmanagedType.Interface)] object dxfbytes);
        /// <summary>
        /// The return value is marshalled as a COM interface and comes back as a managed object.
        /// OleBytesToImageBytes then casts it to vdImageDef.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        private delegate object OleBytesToImageBytesFunc([MarshalAs(UnmanagedType.Interface)] object document, [MarshalAs(UnmanagedType.Interface)] object dxfbytes, double width, double height);
        /// <summary>
        /// The signature must match RaiseProgressEx on the top-most document.
        /// Delegate.CreateDelegate binds to that method by name and fails if the signature differs.
        /// </summary>
        delegate void RaiseProgressHandler(int percent, String jobDescription);
        private delegate bool Dwg2Dxf([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String dwgfilename, [MarshalAs(UnmanagedType.BStr)] String dxffilename, DxfVersion version, bool purgeUnusedBlocks);
        /// <summary>
        /// This one signature serves the OpenDwg, OpenDgn and OpenDwf exports. Strings are passed
        /// as BSTRs.
        /// </summary>
        private delegate bool DwgToDocument([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String filename);
        private delegate bool DocumentToDwg([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String filename);
        private delegate bool Dxf2Dwg([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String dxffilename, [MarshalAs(UnmanagedType.BStr)] String dwgfilename);
        private delegate int OpenPdf([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String pdffilename, int pageindex);
        private delegate int PDF_GetPageCount([MarshalAs(UnmanagedType.BStr)] String pdffilename);
        private delegate bool Export([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String filename);
        private delegate int PDF_GetPageSizeByIndex([MarshalAs(UnmanagedType.BStr)] String pdffilename, int index, ref double width, ref double height);
        private delegate int PDF_RenderPageToBitmap([MarshalAs(UnmanagedType.BStr)] String pdffilename, int pageid, int width, int height, IntPtr first_scan, int stride);
        private delegate bool GetThumbnailImage([MarshalAs(UnmanagedType.Interface)] Object document, [MarshalAs(UnmanagedType.BStr)] String filename, out VectorDraw.Geometry.ByteArray bytes);


        /// <summary>
        /// Calls the native export named DwfExport with the document and the output file name. It
        /// returns false when the call throws or when any earlier step fails.
        /// </summary>
        public static bool ExportSVG_DWF(string FileName, vdDocument doc, Delegate Percent)
        {
            if (Kernel32.IsMonoVM) return false;
            lock (lockThreadObj)
            {
                if (!Validate()) return false;
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                string strFncName = "DwfExport";
                if (hModule == IntPtr.Zero) return false;
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return false;
                Export Func = (Export)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(Export));

                bool retval = false;
                try
                {
                    retval = Func(doc, FileName);
                }
                catch (Exception ex)
                {
                    doc.RaiseGenericError("vdDocument.Open", ex.Message);
                    retval = false;
                }
                return retval;
            }
        }
        /// <summary>
        /// This function will convert the given dwg drawingfile to a dxf drawingfile
        /// </summary>
        /// <param name="document">The document which will be populated by the dwg</param>
        /// <param name="dwgfilename">The path of dwg file</param>
        /// <param name="dxffilename">The path of dxf file</param>
        /// <param name="version">The version of dxf</param>
        /// <param name="purgeUnusedBlocks">If true, it will purge unused blocks</param>
        public static bool ConvertDwg2Dxf(vdDocument document, string dwgfilename, string dxffilename, DxfVersion version, bool purgeUnusedBlocks)
        {
            // Converts one file to DXF at the requested version. Under Mono it calls lnx_convert
            // with a progress callback. On Windows it calls the DWG2DXF export, which also
            // receives the document and the purge flag.
            lock (lockThreadObj)
            {
                bool Retval = false;
                if (!Validate())
                {
                    document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                    return false;
                }
                if (Kernel32.IsMonoVM)
                {
                    try
                    {
                        // Binds RaiseProgressEx on the top-most document to a
                        // RaiseProgressHandler. Its function pointer lets the native converter
                        // report percent and job text while it runs.
                        Delegate progress = Delegate.CreateDelegate(typeof(RaiseProgressHandler), document.TopMostDocumet, "RaiseProgressEx");
                        IntPtr pFncCallBack = Marshal.GetFunctionPointerForDelegate(progress);
                        Retval = lnx_convert(dwgfilename, dxffilename, version.ToString(), pFncCallBack) == 0;
                        // A function pointer does not keep its delegate alive. KeepAlive keeps the
                        // delegate reachable until lnx_convert has returned, so no callback can
                        // arrive after the delegate has been collected.
                        GC.KeepAlive(progress);
                    }
                    catch (Exception ex)
                    {
                        document.RaiseGenericError("vdDocument.Open", ex.Message);
                        Retval = false;
                    }
                    return Retval;
                }
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero)
                {
                    document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                    return false;
                }
                string strFncName = "DWG2DXF";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return false;
                Dwg2Dxf Func = (Dwg2Dxf)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(Dwg2Dxf));

                try
                {
                    Retval = Func(document, dwgfilename, dxffilename, version, purgeUnusedBlocks);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Open", ex.Message);
                    Retval = false;
                }
                return Retval;
            }
        }
        /// <summary>
        /// This function will convert the given dxf drawingfile to a dwg drawingfile
        /// </summary>
        /// <param name="document">The document used for the conversion</param>
        /// <param name="dxffilename">The path of dxf file</param>
        /// <param name="dwgfilename">The path of dwg file</param>
        public static bool ConvertDxf2Dwg(vdDocument document, string dxffilename, string dwgfilename)
        {
            // Mirrors ConvertDwg2Dxf in the other direction. It calls the DXF2DWG export on
            // Windows and lnx_convert under Mono. Both paths run under the shared lock after
            // Validate.
            lock (lockThreadObj)
            {
                bool Retval = false;
                if (!Validate())
                {
                    document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                    return false;
                }
                if (Kernel32.IsMonoVM)
                {
                    try
                    {
                        Delegate progress = Delegate.CreateDelegate(typeof(RaiseProgressHandler), document.TopMostDocumet, "RaiseProgressEx");
                        IntPtr pFncCallBack = Marshal.GetFunctionPointerForDelegate(progress);
                        // Under Mono the target version comes from
                        // document.FileProperties.ExternalFileVersion, not from a parameter.
                        Retval = lnx_convert(dxffilename, dwgfilename, document.FileProperties.ExternalFileVersion, pFncCallBack) == 0;
                        GC.KeepAlive(progress);
                    }
                    catch (Exception ex)
                    {
                        document.RaiseGenericError("vdDocument.Open", ex.Message);
                        Retval = false;
                    }
                    return Retval;
                }
                IntPtr hModule = IntPtr.Zero;
                hModule = GetNewDwgModule();
                if (hModule == IntPtr.Zero)
                {
                    document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                    return false;
                }
                string strFncName = "DXF2DWG";
                IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
                if (Ptr == IntPtr.Zero) return false;
                Dxf2Dwg Func = (Dxf2Dwg)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(Dxf2Dwg));
                try
                {
                    Retval = Func(document, dxffilename, dwgfilename);
                }
                catch (Exception ex)
                {
                    document.RaiseGenericError("vdDocument.Open", ex.Message);
                    Retval = false;
                }
                return Retval;
            }
        }
        /// <summary>
        /// This function will check if file is dwf and it will load it into the document
        /// </summary>
        ///<param name="document">The document which will be populated by the dwf</param>
        /// <param name="filename">The path of dwf file</param>
        public static bool OpenDwf(vdDocument document, string filename)
        {
            // The extension check here uses the current culture, ignoring case, and anything else
            // returns false without an error event. OpenDwg then picks OpenDwf with its own
            // culture-invariant test.
            if (!filename.EndsWith(".dwf", StringComparison.CurrentCultureIgnoreCase))
                return false;
            return OpenDwg(document, filename);
        }


        /// <summary>
        /// This function will open the pdf file and extract the page as entity group
        /// </summary>
        /// <param name="document">The document which will be populated by the pdf page</param>
        /// <param name="filename">The path of pdf file</param>
        /// <param name="pageindex">The index of pdf start from zero</param>
        public static int openpdf(vdDocument document, string filename, int pageindex)
        {
            // Loads one page of a PDF through the PDF library's OpenPdf export. It returns 3 for
            // every local failure (validation, Mono, library not loaded, export absent,
            // exception); otherwise it returns the native result.
            int Retval = 3;
            if (!Validate())
            {
                document.RaiseGenericError("vdDocument.Open", "FileUnsupported File Format");
                return 3;
            }
            if (Kernel32.IsMonoVM)
                return 3;
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewPDFModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("vdDocument.Open", "Missing Libraries");
                return 3;
            }
            string strFncName = "OpenPdf";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return 3;
            OpenPdf Func = (OpenPdf)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(OpenPdf));
            bool aborted = false;
            document.UndoHistory.PushEnable(false);
            document.FreezeActionsStack.Push(true);
            // Hatch fill and lineweights are forced on during the import. The finally block
            // restores the caller's flags, pops the action stack and re-enables undo even when the
            // native call throws.
            vdDocument.OpenFlagsEnum oldflags = document.Openflags;
            document.Openflags |= vdDocument.OpenFlagsEnum.OF_FORCE_HATCH_FILL;
            document.Openflags |= vdDocument.OpenFlagsEnum.OF_FORCE_LINEWEIGHT;
            try
            {
                Retval = Func(document, filename, pageindex);
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("vdDocument.Open", ex.Message);
                Retval = 3;
                aborted = true;
            }
            finally
            {
                document.Openflags = oldflags;
                document.FreezeActionsStack.Pop();
                document.UndoHistory.PopEnable();
            }
            // A thrown import clears the document after the stacks are restored. A native error
            // code alone leaves the document as the import left it.
            if (aborted)
                document.ClearAll();
            return Retval;
        }
        /// <summary>
        /// Renders a PDF page into a new width-by-height Bitmap through PDF_RenderPageToBitmap. The
        /// bitmap is returned only when the native call returns 0. A width or height of zero or
        /// less makes the Bitmap constructor throw, which is reported through RaiseGenericError and
        /// gives null.
        /// </summary>
        public static Bitmap PDFPageBitmapPreview(vdDocument document, string pdffilename, int pageid, int width, int height)
        {
            Bitmap Retval = null;
            if (!Validate())
            {
                document.RaiseGenericError("PDFPageBitmapPreview", "FileUnsupported File Format");
                return null;
            }
            if (Kernel32.IsMonoVM)
                return null;
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewPDFModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("PDFPageBitmapPreview", "Missing Libraries");
                return null;
            }
            string strFncName = "PDF_RenderPageToBitmap";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero)
                return Retval;
            PDF_RenderPageToBitmap Func = (PDF_RenderPageToBitmap)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(PDF_RenderPageToBitmap));
            try
            {
                Bitmap bitmap = new Bitmap(width, height);
                // The bits are locked as 24bpp RGB, so the native side writes 3 bytes per pixel
                // into rows Stride bytes apart. Stride is padded to a multiple of 4: a width of
                // 101 gives 303 bytes per row and a Stride of 304.
                System.Drawing.Imaging.BitmapData bmpdata = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                int iret = Func(pdffilename, pageid, bitmap.Width, bitmap.Height, bmpdata.Scan0, bmpdata.Stride);
                // UnlockBits must run before the bitmap is used, so that the pixels written
                // through Scan0 are committed to it.
                bitmap.UnlockBits(bmpdata);
                if (iret == 0)
                    Retval = bitmap;
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("PDFPageBitmapPreview", ex.Message);
            }
            return Retval;
        }

        /// <summary>
        /// Returns {width, height} when the native call returns 0, and null otherwise. The units
        /// are whatever the native export writes into the two ref doubles.
        /// </summary>
        public static double[] PDFGetPageSizeByIndex(vdDocument document, string pdffilename, int index)
        {
            double[] Retval = null;
            if (!Validate())
            {
                document.RaiseGenericError("PDFGetPageSizeByIndex", "FileUnsupported File Format");
                return null;
            }
            if (Kernel32.IsMonoVM)
                return null;
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewPDFModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("PDFGetPageSizeByIndex", "Missing Libraries");
                return null;
            }
            string strFncName = "PDF_GetPageSizeByIndex";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero)
                return null;
            PDF_GetPageSizeByIndex Func = (PDF_GetPageSizeByIndex)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(PDF_GetPageSizeByIndex));
            try
            {
                double w = 0;
                double h = 0;
                if (Func(pdffilename, index, ref w, ref h) == 0)
                {
                    Retval = new double[] { w, h };
                }
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("PDFGetPageSizeByIndex", ex.Message);
            }
            return Retval;
        }

        /// <summary>
        /// Returns the native page count. It returns -1 when validation fails, under Mono, when the
        /// export is absent, or when the call throws, and 0 when the PDF library cannot be loaded.
        /// </summary>
        public static int PDFGetPageCount(vdDocument document, string pdffilename)
        {
            int Retval = -1;
            if (!Validate())
            {
                document.RaiseGenericError("PDFGetPageCount", "FileUnsupported File Format");
                return -1;
            }
            if (Kernel32.IsMonoVM)
                return -1;
            IntPtr hModule = IntPtr.Zero;
            hModule = GetNewPDFModule();
            if (hModule == IntPtr.Zero)
            {
                document.RaiseGenericError("PDFGetPageCount", "Missing Libraries");
                return 0;
            }
            string strFncName = "PDF_GetPageCount";
            IntPtr Ptr = Kernel32.GetProcAddress(hModule, strFncName);
            if (Ptr == IntPtr.Zero) return -1;
            PDF_GetPageCount Func = (PDF_GetPageCount)Marshal.GetDelegateForFunctionPointer(Ptr, typeof(PDF_GetPageCount));
            try
            {
                Retval = Func(pdffilename);
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("PDFGetPageCount", ex.Message);
            }
            return Retval;
        }
        #endregion
    }
}
