/*
 * Method-only marker attribute; it holds no data or logic itself.
 */
namespace CalleNix.Infra.Commons.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public class MaxUploadSizeAttribute : Attribute
{
}
