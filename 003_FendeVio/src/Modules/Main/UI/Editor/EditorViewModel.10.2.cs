using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    /// <summary>
    /// Only DoorLeaf1 of each entrance is checked; flags left true here stay true until the user
    /// declines, and are then set to false.
    /// </summary>
    private async Task CheckForInSwingDoorChanges()
    {
        try
        {
            if (Job?.Entrances == null) return;
            //we only want to check for doors that have the needsreview flag set to true
            var doorsNeedsReview = new List<DoorLeaf>();
            foreach (var entrance in Job.Entrances)
            {
                if (entrance.DoorLeaf1?.NeedsReview == true)
                {
                    string entranceId = entrance.Id;
                    //let's see if any of the elevations have a command associated with this door
                    var doorElevations = Job.Elevations
                        .Where(e => e.Commands.OfType<EntranceCommand>().Any(c => c.EntranceId == entranceId))
                        .ToList();
                    //if there are no elevations the review flag is cleared
                    if (!doorElevations.Any())
                    {
                        // Set to null rather than false, so an unplaced door drops its flag
                        // without being marked as declined. The change is not saved here unless a
                        // dialog is later declined.
                        entrance.DoorLeaf1.NeedsReview = null;
                        continue;
                    }
                    doorsNeedsReview.Add(entrance.DoorLeaf1);
                }
            }
            //if there are doors that need review, let's show the notification
            if (doorsNeedsReview.Count > 0)
            {             
                var dialogParams = new NavigationParameters
                {
                    { "NumberOfInSwingDoors", doorsNeedsReview.Count }
                };
                var result = WindowManager.ShowDialog("InSwingDoorChangeNotificationView", dialogParams);
                // Only an explicit false clears the flags and saves; a null result leaves them
                // true, so the prompt shows again next time.
                if(result == false)
                {
                    foreach (var doorLeaf in doorsNeedsReview)
                    {
                        doorLeaf.NeedsReview = false;
                    }
                    // The whole job is sent, including any nulls set above on unplaced doors.
                    await _apiClient.JobPatchClient.UpdateJob(Job);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including the save, is logged rather than thrown, so callers never see
            // it.
            await _errorLogger.Catch(ex, true);
        }
    }
}

public class AvailableVendorsChangedEvent : PubSubEvent { }
public class PartAddedEvent : PubSubEvent { }
public class ElevationOpenedEvent : PubSubEvent<ElevationWrapper> { }
internal class OpenJobResult
{
    public OpenJobResult(Job job)
    {
        // Succeeded stays false for the failure constructor, which also leaves Job null.
        Succeeded = true;
        Job = job;
    }

    public OpenJobResult(string failureType, string failureMessage)
    {
        FailureType = failureType;
        FailureMessage = failureMessage;
    }

    public Job? Job { get; set; }

    public bool Succeeded { get; set; }

    public string FailureType { get; set; }

    public string FailureMessage { get; set; }
}

public class OpenJobRequestMessage : PubSubEvent<OpenJobRequestMessageArgs> { }

public class OpenJobRequestMessageArgs
{
    public OpenJobRequestMessageArgs(string jobId)
    {
        JobId = jobId;
    }

    public string JobId { get; set; }
}

public class JobOpenedEvent : PubSubEvent<Job> { }

public class JobContentSyncedEvent : PubSubEvent<Job> { }

public class JobUpdatedEvent : PubSubEvent<Job> { }

public class FractionDecimalChangedEvent : PubSubEvent<bool> { }
