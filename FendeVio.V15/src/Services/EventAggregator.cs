/*
 * Publishes named events to two kinds of listeners: one event carries the data serialized to
 * invariant-culture JSON, and the other carries the object itself. ComSourceInterfaces exposes the
 * events to COM clients through IEventAggregatorEvents. GetSelectedLite turns a JSON string back
 * into a Lite using the same culture setting.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("7BA502AA-17AE-4764-8FF7-5A2438DB79D8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IEventAggregatorEvents))]
    public class EventAggregator : IEventAggregator
    {
        public EventAggregator()
        {
        }

        public void Publish(string eventName, object data)
        {
            // Null, empty or whitespace names are rejected before either event is raised.
            if (string.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentException("eventName must be a valid string");
            }

            // The JSON event is raised first, then the object event; with no subscribers the
            // null-conditional invoke does nothing.
            EventFired?.Invoke(eventName, JsonConvert.SerializeObject(data, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture }));
            EventPublished?.Invoke(eventName, data);
        }

        public Lite GetSelectedLite(string serializedLite)
        {
            // Invariant culture keeps numbers and dates in the same text form the Publish
            // serializer writes them.
            return JsonConvert.DeserializeObject<Lite>(serializedLite, new JsonSerializerSettings {Culture = CultureInfo.InvariantCulture});
        }

        public delegate void EventFiredHandler(string eventName, string data);

        public delegate void EventPublishedHandler(string eventName, object evt);

        public event EventFiredHandler EventFired;
        public event EventPublishedHandler EventPublished;
    }
}
