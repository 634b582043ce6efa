using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using ToastNotifications.Messages;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public partial class JobExplorerViewModel
    {
        /// <summary>
        /// Removes OperableWindowTemplates not used by any elevation.
        /// </summary>
        public static async Task PurgeUnusedOperableWindowTemplates(
            IAppService appService,
            IApiClient apiClient,
            IEventAggregator eventAggregator,
            ToastNotifications.Notifier toaster)
        {
            JobDataCache jobDataCache = appService.JobDataCache;

            if (jobDataCache == null) return;

            List<OperableWindowTemplate> allTemplates = jobDataCache.Model.OperableWindowTemplates;

            int fsCount = 0;

            for (int i = 0; i < allTemplates.Count; i++)
            {
                OperableWindowTemplate template = allTemplates[i];

                // A template is unused when no cached elevation has an operable-window command
                // that references its ID.
                if (!jobDataCache.Elevations.Any(e => e.Value.Model.Commands.OfType<OperableWindowCommand>().Any(cm => cm.OperableWindowTemplateId == template.Id)))
                {
                    fsCount++;

                    jobDataCache.Model.OperableWindowTemplates.Remove(template);
                    // Stepping i back keeps the next template from being skipped after a removal
                    // shifts the list.
                    i--;
                }
            }

            if (fsCount > 0)
            {
                toaster.ShowSuccess($"Purged {fsCount} Unused Template(s)");
                await apiClient.JobPatchClient.UpdateJob(appService.Job);
                await appService.ProcessElevations();
                // Published only after a real purge and save, so listeners refresh only when
                // templates actually went away.
                eventAggregator.GetEvent<OperableWindowsPurgedEvent>().Publish();
            }
            else
            {
                toaster.ShowSuccess("Nothing To Purge");
            }
        }
    }
}
