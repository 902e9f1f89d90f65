using System;
using System.ComponentModel;
using System.Windows;

namespace BelveTor.Common.WeakEvents
{
    /// <summary>
    /// Subscriptions to PropertyChanged that do not keep the subscriber alive: once the
    /// subscriber has been collected, its handler is no longer called.
    /// </summary>
    public static class WeakEventExtensions
    {
        /// <summary>
        /// The handler gets the subscriber as its first argument, so it need not capture it; the
        /// source holds the subscriber only weakly and drops the subscription on the first event
        /// after the subscriber is gone.
        /// </summary>
        public static void PropertyChangedWeakSubscribe<TSubscriber>(this INotifyPropertyChanged source, TSubscriber subscriber,
            Action<TSubscriber, object, PropertyChangedEventArgs> handler) where TSubscriber : class
        {
            var weakSubscriber = new WeakReference<TSubscriber>(subscriber);
            PropertyChangedEventHandler listener = null;
            listener = (s, e) =>
            {
                TSubscriber target;
                if (weakSubscriber.TryGetTarget(out target))
                    handler(target, s, e);
                else
                    source.PropertyChanged -= listener;
            };
            source.PropertyChanged += listener;
        }

        /// <summary>
        /// Calls the handler for changes of the named property (and for "all properties changed"
        /// notices) while the handler's target object lives.
        /// </summary>
        public static void AddWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, string propertyName, PropertyChangedEventHandler handler)
        {
            // The new delegate keeps the handler's own target, which the manager holds weakly.
            var weakHandler = (EventHandler<PropertyChangedEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<PropertyChangedEventArgs>), handler.Target, handler.Method);
            PropertyChangedEventManager.AddHandler(source, weakHandler, propertyName);
        }

        /// <summary>
        /// Calls the handler for a change of any property.
        /// </summary>
        public static void AddWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            source.AddWeakPropertyChangedEventHandler(string.Empty, handler);
        }
    }
}
