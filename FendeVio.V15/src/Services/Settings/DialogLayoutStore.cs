/*
 * Persists dialog size and position through the form-setting service, keyed by a dialog key
 * string. It translates between the service's FormPosition records and DialogLayout objects by
 * copying Width, Height, Left and Top.
 */
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Services.Settings
{
    public class DialogLayoutStore : IDialogLayoutStore
    {
        private readonly IFormSettingService formSettingService;

        public DialogLayoutStore(IFormSettingService formSettingService)
        {
            this.formSettingService = formSettingService;
        }

        public DialogLayout Load(string dialogKey)
        {
            FormPosition layout = formSettingService.Load(dialogKey);
            // When no position is stored for the key, null is returned rather than an empty
            // layout.
            if (layout != null)
            {
                return new DialogLayout()
                {
                    Width = layout.Width,
                    Height = layout.Height,
                    Left = layout.Left,
                    Top = layout.Top
                };
            }
            return null;
        }

        public void Save(DialogLayout dialogLayout, string dialogKey)
        {
            // A fresh FormPosition is built on every save, and dialogLayout must not be null.
            FormPosition formPosition = new FormPosition();
            formPosition.Width = dialogLayout.Width;
            formPosition.Height = dialogLayout.Height;
            formPosition.Left = dialogLayout.Left;
            formPosition.Top = dialogLayout.Top;
            formSettingService.Save(formPosition, dialogKey);
        }
    }
}
