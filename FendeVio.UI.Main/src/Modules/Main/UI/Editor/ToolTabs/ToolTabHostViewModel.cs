/*
 * Prism navigation view model for a tool tab host, named by the "toolTab" navigation parameter.
 * IsNavigationTarget lets Prism reuse an instance only when that parameter matches the name stored
 * in OnNavigatedTo. When IsActive turns true, it records this name in the static ActiveToolTab,
 * which all instances share; turning false leaves that value as it is.
 */
using System;
using Prism;
using Prism.Common;
using Prism.Regions;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public class ToolTabHostViewModel : INavigationAware, IActiveAware {
        bool isActive;
        public static string ActiveToolTab { get; private set; }

        public string ToolTabViewName { get; private set; }

        public event EventHandler IsActiveChanged;
        public bool IsActive {
            get {
                return isActive;
            }

            set {
                if (isActive != value) {
                    isActive = value;
                    if (isActive) {
                        ActiveToolTab = ToolTabViewName;
                    }
                    // Raised only on a real change, so setting the same value again raises
                    // nothing.
                    IsActiveChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) {
            return navigationContext.Parameters.GetValue<string>("toolTab") == ToolTabViewName;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) {
        }

        public void OnNavigatedTo(NavigationContext navigationContext) {
            ToolTabViewName = navigationContext.Parameters.GetValue<string>("toolTab");
        }
    }
}
