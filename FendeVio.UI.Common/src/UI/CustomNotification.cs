/*
 * Toast model for one quick tip: it copies title, body, media bytes and link from a QuickTip into
 * bindable properties and creates its CustomDisplayPart on first access to DisplayPart. When the
 * user ticks the do-not-show box and closes the toast, DoNotShowTipAgain clears the matching
 * QuickTipSettings flag on a settings object from DeepCopy and saves it through the user settings
 * service.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using ToastNotifications.Core;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;

namespace FendeVio.UI.Common.UI
{
    public class CustomNotification : NotificationBase, INotifyPropertyChanged
    {
        private CustomDisplayPart? _displayPart;

        public override NotificationDisplayPart DisplayPart
        {
            get
            {
                // Created on first read and reused afterwards, so every read returns the same part
                // bound to this notification.
                return _displayPart ?? (_displayPart = new CustomDisplayPart(this));
            }
        }

        public CustomNotification(QuickTip qt, MessageOptions mOptions, string tipDisplaySetting, IUserSettingsService userSettingsService)
            : base(qt.Title, mOptions)
        {
            this.TipTitle = qt.Title;
            this.Body = qt.Body;
            // qt.Media is wrapped in a MemoryStream, which throws ArgumentNullException if the
            // bytes are null.
            this.MediaStream = new MemoryStream(qt.Media);
            this.MediaLink = qt.MediaLink;
            // Holds the name of the QuickTipSettings flag to clear, matched with nameof in
            // DoNotShowTipAgain.
            this.TipSettingName = tipDisplaySetting;
            _userSettingsService = userSettingsService;
        }

        private string? _tipTitle;
        public string? TipTitle
        {
            get { return _tipTitle; }
            set
            {
                _tipTitle = value;
                OnPropertyChanged();
            }
        }

        private string? _body;
        public string? Body
        {
            get { return _body; }
            set
            {
                _body = value;
                OnPropertyChanged();
            }
        }

        private string? _mediaLink;
        public string? MediaLink
        {
            get { return _mediaLink; }
            set
            {
                _mediaLink = value;
                OnPropertyChanged();
            }
        }

        private Stream? _mediaStream;
        public Stream? MediaStream
        {
            get { return _mediaStream; }
            set
            {
                _mediaStream = value;
                OnPropertyChanged();
            }
        }

        private bool _doNotShowTipCheckbox;
        public bool DoNotShowTipCheckbox
        {
            get { return _doNotShowTipCheckbox; }
            set
            {
                _doNotShowTipCheckbox = value;
                OnPropertyChanged();
            }
        }

        private string? _tipSettingName;
        public string? TipSettingName
        {
            get => _tipSettingName;
            set
            {
                _tipSettingName = value;
                OnPropertyChanged();
            }
        }

        private readonly IUserSettingsService _userSettingsService;

        public void DoNotShowTipAgain()
        {
            // CustomDisplayPart checks the box before calling, and this repeat check means no
            // other caller can save while the box is unticked.
            if (DoNotShowTipCheckbox)
            {
                // The flag is cleared on the object returned by DeepCopy, and that object is what
                // gets passed to SaveRoamingUserSettings.
                RoamingUserSettings settings = _userSettingsService.RoamingUserSettings.DeepCopy();
                // Only two tip names are recognised; any other TipSettingName clears no flag, but
                // the settings are still saved.
                if (TipSettingName == nameof(settings.QuickTipSettings.ShowEntrancesCanSpanPanelsTip))
                    settings.QuickTipSettings.ShowEntrancesCanSpanPanelsTip = false;
                else if (TipSettingName == nameof(settings.QuickTipSettings.ShowRakesTip))
                    settings.QuickTipSettings.ShowRakesTip = false;
                _userSettingsService.SaveRoamingUserSettings(settings);
            }
        }

        // the PropertyChanged event handling is below in order to provide INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter raises
        /// PropertyChanged for itself.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null!)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler is not null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
