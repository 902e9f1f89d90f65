using System;
using System.Linq;
using System.Windows;
using System.Reflection;

namespace Avalon.Windows.Utility
{
    public static class DependencyHelpers
    {
            /// <summary>
            /// Gets the public DependencyProperty with the specified name
            /// on the specifed type.
            /// </summary>
            /// <param name="type">The type to retrieve the property from.</param>
            /// <param name="propertyName">Name of the property.</param>
            /// <returns>A DependencyProperty with the requested name.</returns>
            public static DependencyProperty GetDependencyProperty(Type type, string propertyName)
            {
                DependencyProperty result = null;

                if (type != null)
                {
                    // Looks for the public static field that follows the usual registration
                    // naming, so the name "Width" finds "WidthProperty". Instance or non-public
                    // fields are not found, and the result stays null.
                    FieldInfo fieldInfo = type.GetField(propertyName + "Property",
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                    if (fieldInfo != null)
                    {
                        result = (fieldInfo.GetValue(null) as DependencyProperty);
                    }
                }

                return result;
            }

            /// <summary>
            /// Gets the public DependencyProperty with the specified name
            /// on the specifed DependencyObject.
            /// </summary>
            /// <param name="o">The dependency object to retrieve the property from.</param>
            /// <param name="propertyName">Name of the property.</param>
            /// <returns>A DependencyProperty with the requested name.</returns>
            public static DependencyProperty GetDependencyProperty(this DependencyObject o, string propertyName)
            {
                DependencyProperty result = null;

                if (o != null)
                {
                    // Uses the runtime type of the object, so properties declared on derived types
                    // are found as well.
                    result = GetDependencyProperty(o.GetType(), propertyName);
                }

                return result;
            }

            /// <summary>
            /// Sets the dependency property if it hasn't been modified
            /// </summary>
            /// <typeparam name="T">The dependency property's type.</typeparam>
            /// <param name="o">The dependency object.</param>
            /// <param name="property">The dependency property to set.</param>
            /// <param name="value">The new value for the dependency property.</param>
            /// <returns>True if it was set, otherwise false (i.e., already set by binding, etc.).</returns>
            /// <exception cref="System.ArgumentException">value must be assignable to the type of the dependency property</exception>
            public static bool SetIfDefault<T>(this DependencyObject o, DependencyProperty property, T value)
            {
                // The value type is checked against the property type before the value source is
                // read, so a mismatched value never reaches SetValue.
                if (!property.PropertyType.IsAssignableFrom(typeof(T)))
                {
                    throw new ArgumentException();
                }

                // Only a value still coming from the property's default counts as unmodified. A
                // local value, style, binding or inherited value leaves the property untouched and
                // the method returns false.
                if (DependencyPropertyHelper.GetValueSource(o, property).BaseValueSource == BaseValueSource.Default)
                {
                    o.SetValue(property, value);
                    return true;
                }
                else
                {
                    return false;
                }
            }

    }
}
