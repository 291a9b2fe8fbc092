using System.Reflection;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Domain.Commons;

public static class ObjectCopier
{
    /// <summary>
    /// This is a shallow copy. Reference-typed values are shared between the two objects, not
    /// cloned.
    /// </summary>
    public static void CopyProperties(this object source, object destination)
    {
        if (source == null || destination == null)
            throw new JobProcessException("Source or/and Destination Objects are null");

        var destinationType = destination.GetType();
        var sourceProperties = source.GetType().GetProperties();
        foreach (var sourceProperty in sourceProperties)
        {
            if (!sourceProperty.CanRead)
                continue;
            // Matching is by exact property name. If the destination has two properties with that
            // name, GetProperty throws AmbiguousMatchException.
            var destinationProperty = destinationType.GetProperty(sourceProperty.Name);

            //check whether property exist in Destination object 
            if (destinationProperty == null)
                continue;
            if (!destinationProperty.CanWrite)
                continue;
            if (destinationProperty.GetSetMethod(true) != null &&
                destinationProperty.GetSetMethod(true).IsPrivate)
                continue;

            // Private setters were skipped above. A protected or internal setter gets past that
            // check, so the setter is looked up including non-public ones here.
            if ((destinationProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) != 0)
                continue;

            // A property is copied only when the source type can be assigned to the destination
            // type. For example, int to long is skipped, because no conversion is attempted.
            if (!destinationProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                continue;

            // Passed all tests, lets set the value
            destinationProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);
        }
    }
}
