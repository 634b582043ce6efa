/*
 * Publishes named events with optional data and raises two events whose handler types are declared
 * on EventAggregator.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("4F748A1F-0EEB-4589-933E-9853BD0ECAEA")]
    [ComVisible(true)]
    public interface IEventAggregator
    {
        event EventAggregator.EventFiredHandler EventFired;
        event EventAggregator.EventPublishedHandler EventPublished;
        void Publish(string eventName, object data = null);
    }

    
    /// <summary>
    /// IDispatch-only source interface that lets late-bound COM clients sink EventFired; its data
    /// arrives as a string, while Publish accepts any object.
    /// </summary>
    [Guid("CB03189A-6219-4A0C-B4C8-BB5D5B7628BC")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEventAggregatorEvents
    {
        [DispId(1)]
        void EventFired(string eventName, string data);
    }
}
