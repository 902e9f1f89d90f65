// Stand-in for EventBase, PubSubEvent<TPayload> and SubscriptionToken of Prism's Microsoft.Practices.Prism.PubSubEvents (not served by NuGet).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.PubSubEvents
{
    /// <summary>Identifies one subscription, for Unsubscribe.</summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>Keeps the subscribers of one event, each under its token.</summary>
    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Delegate>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Delegate>>();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            SubscriptionToken token = new SubscriptionToken();
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Delegate>(token, action));
            }
            return token;
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Key == token);
            }
        }

        /// <summary>The subscribers at this moment, so a subscriber may unsubscribe while they are called.</summary>
        protected Delegate[] GetSubscribers()
        {
            lock (_subscriptions)
            {
                return _subscriptions.Select(s => s.Value).ToArray();
            }
        }
    }

    /// <summary>An event whose subscribers receive a payload of type TPayload.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return InternalSubscribe(action);
        }

        public virtual void Publish(TPayload payload)
        {
            // Each subscriber is called on the publisher's thread.
            foreach (Action<TPayload> action in GetSubscribers())
            {
                action(payload);
            }
        }
    }
}
