/*
 * Copies property values by name from one object to another of any type using reflection. Values
 * are assigned as they are, so reference-typed values end up shared between source and
 * destination.
 */
using CalleNix.Domain.Commons.Exceptions;
using System.Reflection;

namespace CalleNix.Domain.Commons
{
    public static class ObjectCopier
    {
        public static void CopyProperties(this object source, object destination)
        {
            // A null argument on either side is reported as a JobProcessException, not an
            // ArgumentNullException.
            if (source == null || destination == null) throw new JobProcessException("Source or/and Destination Objects are null");

            var type2 = destination.GetType();

            PropertyInfo[] properties = source.GetType().GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                if (pi.CanRead == false) continue;
                PropertyInfo pi2 = type2.GetProperty(pi.Name);

                if (pi2 == null || pi2.CanWrite == false) continue;
                // CanWrite is also true for private setters, so those destinations are skipped
                // here explicitly.
                if (pi2.GetSetMethod(true) != null && pi2.GetSetMethod(true).IsPrivate) continue;
                if ((pi2.GetSetMethod(true).Attributes & MethodAttributes.Static) != 0) continue;
                // The types must be assignable; for example, a string source property is never
                // copied into an int property with the same name.
                if (!pi2.PropertyType.IsAssignableFrom(pi.PropertyType)) continue;

                pi2.SetValue(destination, pi.GetValue(source, null), null);
            }
        }
    }
}
