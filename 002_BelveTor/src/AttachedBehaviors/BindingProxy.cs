/*
 * A Freezable with one Data dependency property; CreateInstanceCore returns a new BindingProxy,
 * which Freezable needs to create copies.
 */
using System.Windows;

namespace BelveTor.AttachedBehaviors
{
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), null);

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
