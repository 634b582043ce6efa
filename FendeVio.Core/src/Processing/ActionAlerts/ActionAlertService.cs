/*
 * Holds the current action alerts in one locked list, keyed by the Id string built from code,
 * elevation and entrance, and publishes a payload-free ActionAlertsChangedEvent through Prism
 * after changes. Raise adds a new alert or refreshes the wording of an existing one while keeping
 * its dismissed state. Dismiss hides an alert but keeps it; Resolve, ResolveAllWithCode and
 * ClearAll remove alerts. Publish runs after the lock is released, so event handlers that read the
 * lists do not run while _gate is held.
 */
using Prism.Events;

namespace FendeVio.Core.Processing.ActionAlerts
{
    public class ActionAlertService : IActionAlertService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly object _gate = new object();
        private readonly List<ActionAlert> _alerts = new List<ActionAlert>();

        public ActionAlertService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public IReadOnlyList<ActionAlert> Alerts
        {
            get
            {
                lock (_gate)
                {
                    // Returns a copy of the list, but the alert objects inside are the live
                    // instances.
                    return _alerts.ToList();
                }
            }
        }

        public IReadOnlyList<ActionAlert> ActiveAlerts
        {
            get
            {
                lock (_gate)
                {
                    // Dismissed alerts stay in Alerts and are left out only here.
                    return _alerts.Where(a => !a.IsDismissed).ToList();
                }
            }
        }

        public ActionAlert Raise(ActionAlert alert)
        {
            string id = alert.Id;
            ActionAlert result;
            bool changed;

            lock (_gate)
            {
                // Code "X" with elevation "E1" and no entrance has Id "X|E1|".
                var existing = _alerts.FirstOrDefault(a => a.Id == id);
                if (existing is null)
                {
                    _alerts.Add(alert);
                    result = alert;
                    changed = true;
                }
                else
                {
                    // A dismissed alert stays dismissed; raising the same condition again
                    // must not bring back what the user has answered.
                    bool wordingChanged = existing.Title != alert.Title
                                          || existing.Body != alert.Body
                                          || existing.ActionLabel != alert.ActionLabel;
                    // The stored instance is updated and returned; the alert passed in is dropped,
                    // so callers should keep the return value.
                    existing.Title = alert.Title;
                    existing.Body = alert.Body;
                    existing.ActionLabel = alert.ActionLabel;
                    result = existing;
                    // Raising an alert with identical wording publishes nothing.
                    changed = wordingChanged;
                }
            }

            if (changed)
            {
                Publish();
            }

            return result;
        }

        public bool Dismiss(string id)
        {
            lock (_gate)
            {
                var alert = _alerts.FirstOrDefault(a => a.Id == id);
                // An unknown or already dismissed Id returns false without publishing.
                if (alert is null || alert.IsDismissed)
                {
                    return false;
                }
                alert.IsDismissed = true;
            }

            Publish();
            return true;
        }

        public bool Resolve(string code, string? elevationId = null, string? entranceId = null)
        {
            // A null and an empty id both become an empty segment, so Resolve("X") matches alerts
            // raised with either.
            string id = ActionAlert.MakeId(code, elevationId, entranceId);

            lock (_gate)
            {
                // Removes the alert whether or not it was dismissed.
                if (_alerts.RemoveAll(a => a.Id == id) == 0)
                {
                    return false;
                }
            }

            Publish();
            return true;
        }

        public int ResolveAllWithCode(string code)
        {
            int removed;

            lock (_gate)
            {
                // Matches on code alone, across every elevation and entrance, and returns how many
                // were removed.
                removed = _alerts.RemoveAll(a => a.Code == code);
            }

            if (removed > 0)
            {
                Publish();
            }

            return removed;
        }

        public void ClearAll()
        {
            lock (_gate)
            {
                // An already empty list publishes nothing.
                if (_alerts.Count == 0)
                {
                    return;
                }
                _alerts.Clear();
            }

            Publish();
        }

        public ActionAlert? Find(string code, string? elevationId = null, string? entranceId = null)
        {
            string id = ActionAlert.MakeId(code, elevationId, entranceId);

            lock (_gate)
            {
                // Dismissed alerts are returned as well.
                return _alerts.FirstOrDefault(a => a.Id == id);
            }
        }

        private void Publish()
        {
            _eventAggregator.GetEvent<ActionAlertsChangedEvent>().Publish();
        }
    }

    public class ActionAlertsChangedEvent : PubSubEvent
    {
    }
}
