using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using BelveTor.Model.Common;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// Base of the view models: property change notification, work handed to the UI thread, and
    /// disposal through OnDispose.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Shown in place of a value that the sensor omitted.
        /// </summary>
        public const string _OmittedString = "—";

        /// <summary>
        /// The calibration that turns the view model's values into the units shown.
        /// </summary>
        public TransformSettings transformSettings;

        /// <summary>
        /// The number of decimals values are shown with, as the precision settings choose it.
        /// </summary>
        public static int Precision
        {
            get { return BelveTor.Common.Extensions.FloatExtensions.numPlacesAfterDecimalPoint; }
            set { BelveTor.Common.Extensions.FloatExtensions.numPlacesAfterDecimalPoint = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            NotifyPropertyChanged(PropertyName(property));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the field; returns
        /// whether it did.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> property, ref T field, T value)
        {
            return Set(ref field, value, PropertyName(property));
        }

        private static string PropertyName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; runs it at once when called on that
        /// thread or when there is no application.
        /// </summary>
        public static void Invoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the method with the arguments on the UI thread and waits for it; runs it at once
        /// when called on that thread or when there is no application.
        /// </summary>
        public static void Invoke(Delegate method, params object[] args)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                method.DynamicInvoke(args);
            else
                dispatcher.Invoke(method, args);
        }

        /// <summary>
        /// Queues the method on the UI thread without waiting; with no application it runs at once.
        /// </summary>
        public static void BeginInvoke(Delegate method, params object[] args)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                method.DynamicInvoke(args);
            else
                dispatcher.BeginInvoke(method, args);
        }

        public virtual void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Releases what the view model holds; overrides call the base.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
