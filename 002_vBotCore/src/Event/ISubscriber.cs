/*
 * Subscribers supply their handlers as pairs of an event name and an untyped Delegate.
 */
using System;
using System.Collections.Generic;

namespace vBot.Core.Event
{
    public interface ISubscriber
    {
        IEnumerable<(string eventName, Delegate handler)> GetSubscribedEvents();
    }
}
