/*
 * Prism event that publishes a single FramingSystem to its subscribers.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class JobFramingSystemChangedEvent : PubSubEvent<FramingSystem>;
