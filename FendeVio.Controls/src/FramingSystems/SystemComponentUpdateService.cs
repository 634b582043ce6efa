/*
 * Writes the edited rows of one component back to storage. Placeholder rows and rows without a
 * resolved Part are dropped first. Depending on what was stored before and what remains, all rows
 * are inserted, all stored rows are deleted, or (if any row differs) the stored set is deleted and
 * reinserted. Parts of a system that belongs to a job are made sure to exist on that job before
 * insertion.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Controls.FramingSystems
{
    public class SystemComponentUpdateService
    {
        private readonly ComponentPartService framingComponentPartService;
        private readonly IJobPartService jobPartService;

        public SystemComponentUpdateService(ComponentPartService componentPartService, IJobPartService jobPartService)
        {
            framingComponentPartService = componentPartService;
            this.jobPartService = jobPartService;
        }

        public void SaveChangesToComponent(ComponentQuickViewModel updatedComponent, ISystem system)
        {
            // Zero ids are rejected before anything is read or written.
            if (system.Id == 0)
                throw new System.ArgumentException("system.$Id must be greater than 0.");

            if (updatedComponent.ComponentId == 0)
                throw new System.ArgumentException("updatedComponent.$ComponentId must be greater than 0.");

            var component = updatedComponent.ComponentId;               // system.Components is a map of component id to parts
            // Only rows that are not the placeholder and have a resolved Part take part in the
            // comparison and are saved.
            var updatedParts = updatedComponent.ComponentParts.Where(cpvm => cpvm.IsNewItem == false && cpvm.Part != null).ToList();
            // system.Components maps a component id to its stored parts. A missing key and an
            // empty list are treated alike.
            bool componentNotFoundOrIsEmpty = !system.Components.ContainsKey(component) || system.Components[component].Count <= 0;


            if (componentNotFoundOrIsEmpty && updatedParts.Count == 0)
                return;     // No components before and no new components now

            if ( componentNotFoundOrIsEmpty ) {          // this component has no parts currently

                AddAllPartsForTheComponent(updatedParts, system);

            } else if (updatedParts.Count == 0) {       // We are removing all parts for this component
                                                        
                RemoveAllPartsFromTheComponent(system.Id, component);

            } else {                                   // We are adding or removing some components but not all in this component

                UpdateChangedPartsOfTheComponent(updatedComponent.ComponentId, updatedParts, system);
            }
        }

        private void SetIndexesOfComponentParts(List<ComponentPartViewModel> updatedComponent)
        {
            for (var i = 0; i < updatedComponent.Count; i++) {
                updatedComponent[i].Index = i + 1;
            }
        }
        
        private void AddAllPartsForTheComponent(List<ComponentPartViewModel> updatedComponentParts, ISystem system)
        {
            foreach (var cp in updatedComponentParts) {
                SaveComponentPartToSystem(system, cp);
            }
        }

        //  This component had some parts and now has none, so remove them
        private void RemoveAllPartsFromTheComponent(int framingSystemId, int componentId)
        {
            framingComponentPartService.DeleteByComponentId(framingSystemId, componentId);
        }

        // Either delete all the old parts and save all the new parts
        // or leave everything alone cause no change.
        private void UpdateChangedPartsOfTheComponent(int componentId, List<ComponentPartViewModel> componentParts, ISystem system)
        {
            // Requires an existing entry, which the caller guarantees by reaching this branch only
            // when the component is stored and non-empty.
            var originalComponent = system.Components[componentId];

            if ( AtLeastOneComponentPartChanged(originalComponent, componentParts)) {
                // No row-level update is done. The whole component is deleted and every row is
                // reinserted in list order.
                framingComponentPartService.DeleteByComponentId(system.Id, componentId);

                foreach (var cp in componentParts) {
                    SaveComponentPartToSystem(system, cp);
                }
            }
        }

        private bool AtLeastOneComponentPartChanged(ComponentPartList originalComponent, IList<ComponentPartViewModel> updatedComponent)
        {
            // Rows are compared position by position, so a reordered list counts as changed even
            // when it has the same parts.
            if (updatedComponent.Count != originalComponent.Count)
                return true;

            for (var i = 0; i < updatedComponent.Count; i++) {
                var o = originalComponent[i];
                var u = updatedComponent[i];

                // The stored part's Equals is used against a fresh entity built from the row.
                if (!o.Equals(u.ToComponentPart()))
                    return true;
            }

            return false;
        }

        private bool AreEquivalent(Entities.ComponentPart o, Entities.ComponentPart u)
        {
            return (o.PartId == u.PartId
                    && o.LengthAdjustment == u.LengthAdjustment
                    && o.Quantity == u.Quantity
                    && o.Index == u.Index);
        }

        private void SaveComponentPartToSystem(ISystem system, ComponentPartViewModel cp)
        {
            // A missing Part or a PartID of 0 stops the save with the component header and row
            // index in the message. Rows inserted earlier in the same save are not undone here.
            if (cp.Part == null || cp.Part.PartID == 0) {
                throw new System.InvalidOperationException($"Component {cp.ComponentOwner?.Header} has invalid part data for part {cp.Index}.");
            }

            if ( IsASystemForAJob(system) ) {
                jobPartService.EnsurePartIsSavedToJob(system.JobId, cp.Part.PartID);
            }

            var componentPart = cp.ToComponentPart();
            // The system's id replaces whatever SystemId the row carried.
            componentPart.SystemId = system.Id;
            framingComponentPartService.Insert(componentPart);
        }
        
        private bool IsASystemForAJob(ISystem system)
        {
            // A JobId above 0 marks a system that belongs to a job.
            return system.JobId > 0;
        }

        public string TryToMakeDetailPathRelativeToVendorDirectory(string detailPath)
        {
            if (Path.IsPathRooted(detailPath)) {
                // Only a rooted path that contains the marker exactly once is shortened. For
                // example, "C:\Data\Vendor Details\Maker\x.dwg" becomes "Maker\x.dwg". Relative
                // paths, and paths with no marker or with the marker more than once, are returned
                // unchanged.
                string[] parts = detailPath.Split(new string[] { @"Vendor Details\" }, System.StringSplitOptions.None);
                if (parts.Length == 2)
                    detailPath = parts[1];
            }

            return detailPath;
        }
    }
}
