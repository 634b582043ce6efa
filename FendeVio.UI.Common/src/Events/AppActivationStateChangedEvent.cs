using Prism.Events;

namespace FendeVio.UI.Common.Events
{
    /// <summary>
    /// This event is used to notify dependent view-models when the application is either activated or deactivated via
    /// the Windows.Activated and Windows.Deactivated events.
    /// </summary>
    public class AppActivationStateChangedEvent : PubSubEvent<AppActivationStateChangedEventPayload>
    {
    }

    /// <summary>
    /// Carries only the activation flag; any window having focus counts as active.
    /// </summary>
    public class AppActivationStateChangedEventPayload
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="isActive">
        /// Indicates if the application is currently active.
        /// When true, this indicates that the application is active, otherwise it indicates that it is not active.
        ///
        /// Note that this state indicates whether or not any window of the application has focus, 
        /// regardless of which window has focus.
        /// </param>
        public AppActivationStateChangedEventPayload( bool isActive )
        {
            this.IsActive = isActive;
        }

        /// <summary>
        /// Indicates if the application is currently active. 
        /// When true, this indicates that the application is active, otherwise it indicates that it is not active.
        /// 
        /// Note that this state indicates whether or not any window of the application has focus, 
        /// regardless of which window has focus.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
