/*
 * Reads properties, writes properties and calls methods on any object by name at run time, using
 * Type.InvokeMember on the object's runtime type with the default binder, and returns results as
 * object.
 */
using System.ComponentModel;
using System.Reflection;

namespace Common
{
    public static class LateBinding
    {
        public static object GetPropertyValue(this object obj, [Localizable(false)] string propertyName)
        {
            // Passing null arguments selects a property that takes no parameters.
            return obj.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, obj, null);
        }

        [Localizable(false)]
        public static object GetPropertyValue(this object obj, [Localizable(false)] string propertyName, params object[] args)
        {
            // The arguments are passed as index values, so a property that takes parameters can be
            // read.
            return obj.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, obj, args);
        }

        public static void SetPropertyValue(this object obj, [Localizable(false)] string propertyName, object value)
        {
            // The new value goes in a one-element array, which is the form SetProperty expects.
            obj.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, obj, new object[] { value });
        }

        public static object InvokeMethod(this object obj, [Localizable(false)] string methodName)
        {
            return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, null);
        }

        public static object InvokeMethod(this object obj, [Localizable(false)] string methodName, params object[] args)
        {
            return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, args);
        }
    }
}
