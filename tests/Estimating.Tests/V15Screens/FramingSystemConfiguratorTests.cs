/*
 * Drives the framing system configurator view model against a fresh V15Kernel catalog. A system
 * with one head component part is inserted, opened by id, edited and saved, then read back from
 * the database. The constructor installs screen support and adds a Storefront labor frame type,
 * matching the system's frame type, before the test runs. Dispose releases the kernel's catalog.
 */
using System;
using System.Linq;
using FendeVio.Controls.FramingSystems;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using Xunit;

namespace Estimating.Tests.V15Screens
{
    public class FramingSystemConfiguratorTests : IDisposable
    {
        readonly V15Kernel v15;

        public FramingSystemConfiguratorTests()
        {
            V15Screen.Install();
            v15 = new V15Kernel();
            v15.Kernel.Get<ILaborFrameTypeService>().Insert(new LaborFrameType { FrameType = "Storefront" });
        }

        public void Dispose() => v15.Dispose();

        // Framing systems, configurator Save on a catalog system: the edited fields are written, the
        // head component keeps its part, and the dialog closes with the system's id.
        [Fact]
        public void SavingAnEditedCatalogSystemWritesItAndKeepsItsComponentParts()
        {
            var part = new Part { PartNumber = "MUL-450", PartType = "Stock", Description = "Mullion", Multiplier = 1, StockLength = 288, LastModified = DateTime.Today };
            v15.Kernel.Get<IPartService>().Insert(part);
            var systems = v15.Kernel.Get<IFramingSystemService>();
            var system = new FramingSystem
            {
                Description = "Center set", FrameType = "Storefront", GlazingMethod = "Outside", GlassPosition = "Center",
                GlassThickness = 1, Profile = 1.75, LastModified = DateTime.Today,
            };
            systems.Insert(system);
            // Component 1 is the one the view model shows as HeadComponent, and its quantity of 2
            // is checked again after the save.
            v15.Kernel.Get<IFramingComponentPartService>().Insert(new ComponentPart
            {
                SystemId = system.Id, PartId = part.PartID, ComponentId = 1, Quantity = 2, Index = 0, LengthAdjustment = -0.125f, LastModified = DateTime.Today,
            });

            var vm = v15.Kernel.Get<FramingSystemConfiguratorViewModel>();
            object closedWith = null;
            vm.RequestClose += r => closedWith = r;
            // Passing an id opens the dialog in edit mode on that system.
            vm.OnDialogOpening(new DialogParameters().Add("id", system.Id));
            Assert.True(vm.InEditMode);
            // The component's list also holds a blank new-item row, so the stored part is picked
            // out with !IsNewItem.
            Assert.Equal("MUL-450", vm.HeadComponent.ComponentParts.Single(p => !p.IsNewItem).PartNumber);

            vm.FramingSystem.Description = "Center set 4-1/2\"";
            vm.FramingSystem.GlassThickness = 0.25;
            vm.SaveAndCloseCommand.Execute(null);

            // The dialog closes with the saved system's id as its result.
            Assert.Equal(system.Id, closedWith);
            // The true argument loads the components too, so the head part can be checked.
            var saved = systems.FindOne(system.Id, true);
            Assert.Equal("Center set 4-1/2\"", saved.Description);
            Assert.Equal(0.25, saved.GlassThickness);
            var head = saved.Components[1].Single();
            Assert.Equal(part.PartID, head.PartId);
            Assert.Equal(2, head.Quantity);
        }
    }
}
