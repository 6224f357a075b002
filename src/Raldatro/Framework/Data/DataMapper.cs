/*
 * Copies property values between objects of unrelated types by matching property names through
 * reflection.
 */
using System;
using System.Reflection;

namespace Raldatro.Framework.Data
{
    /// <summary>
    /// 同名属性复制
    /// </summary>
    public class DataMapper
    {
        private readonly BindingFlags flags;

        public DataMapper(bool ignoreCase = true)
        {
            // Only the lookup on the target may ignore case. Source properties are always the
            // public instance ones, with their exact names.
            flags = BindingFlags.Public | BindingFlags.Instance | (ignoreCase ? BindingFlags.IgnoreCase : 0);
        }

        /// <summary>
        /// 把 from 每个可读属性复制到 to 中同名、类型可赋值的可写属性
        /// </summary>
        public void Copy(object from, object to)
        {
            foreach (var source in from.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var target = to.GetType().GetProperty(source.Name, flags);
                // A property is copied only when the target type accepts the source type. For
                // example, a string goes into an object property, but an object is not copied into
                // a string property.
                if (source.CanRead && target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(source.PropertyType))
                {
                    target.SetValue(to, source.GetValue(from, null), null);
                }
            }
        }

        public void Copy<T>(object from, T to)
        {
            // When T is a struct, the values land in a boxed copy and the caller's variable keeps
            // its old values.
            Copy(from, (object)to);
        }
    }
}
