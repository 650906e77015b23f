using System;
using System.Reflection;

namespace Elvadex.Common
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Deep copy through the data contract, of the source's own type (a derived series stays
        /// derived). Event handlers are left off the copy unless includeHandlers is true; then the
        /// copy gets the source's handlers.
        /// </summary>
        public static T Copy<T>(this T source, bool includeHandlers)
        {
            T copy = (T)ObjectUtils.CloneDataContract((object)source);
            if (includeHandlers && copy != null)
            {
                for (Type type = source.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                            field.SetValue(copy, field.GetValue(source));
                    }
                }
            }
            return copy;
        }
    }
}
