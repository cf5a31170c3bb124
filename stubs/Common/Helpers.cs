// Replacement of the maker's Talrenia.Common.Helpers module: property copying between records and
// view models, and the logger contract.
using System.Reflection;

namespace Talrenia.Common.Helpers;

public interface ILogger
{
    void LogError(Exception exception);
}

public static class Reflection
{
    /// <summary>
    /// Copies every readable public property of the source's runtime type onto the writable
    /// public property of the same name on the target, where the value fits its type; the names in
    /// ignore are skipped.
    /// </summary>
    public static void ReflectionCopy(object source, object target, params string[] ignore)
    {
        if (source == null || target == null) return;
        var targetType = target.GetType();
        foreach (var from in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!from.CanRead || from.GetIndexParameters().Length > 0 || ignore.Contains(from.Name)) continue;
            var to = targetType.GetProperty(from.Name, BindingFlags.Public | BindingFlags.Instance);
            if (to == null || !to.CanWrite || to.SetMethod?.IsPublic != true || to.GetIndexParameters().Length > 0) continue;
            var value = from.GetValue(source);
            var toType = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
            if (value == null ? (!to.PropertyType.IsValueType || toType != to.PropertyType) : toType.IsInstanceOfType(value))
                to.SetValue(target, value);
        }
    }

    /// <summary>Puts every readable public property of the source into the dictionary by name.</summary>
    public static void ReflectionCopyToDictionary(object source, IDictionary<string, object> target)
    {
        foreach (var p in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (p.CanRead && p.GetIndexParameters().Length == 0)
                target[p.Name] = p.GetValue(source);
    }
}

public static class ReflectionExtensions
{
    public static void ReflectionCopy(this object source, object target, params string[] ignore)
        => Reflection.ReflectionCopy(source, target, ignore);

    public static void ReflectionCopyToDictionary(this object source, IDictionary<string, object> target)
        => Reflection.ReflectionCopyToDictionary(source, target);
}
