/*
 * Helpers shared by the loading code. ResolvePath puts a path into forward-slash form with ".."
 * segments collapsed for Resources lookups, and Cast turns property strings into typed values.
 */
namespace Tangent;

using System;
using System.Collections.Generic;
using System.Globalization;

public static class Utilities
{
    public static string ResolvePath(string path)
    {
        path = path.Replace('\\', '/');    // To fit URLs
        var split = path.Split('/');
        List<string> parts = new();
        for (int i = 0; i < split.Length; i++)
        {
            // A leading ".." with nothing to pop is dropped, so "../a" becomes "a".
            if (split[i] == "..")
            {
                if (parts.Count > 0)
                    parts.RemoveAt(parts.Count - 1);
            }
            else
            {
                // Empty and "." segments are kept as they are.
                parts.Add(split[i]);
            }
        }
        return string.Join("/", parts.ToArray());
    }

    public static T Cast<T>(object o)
    {
        // An exact type match returns the value unchanged, so a string requested as string skips
        // conversion.
        if (o.GetType() == typeof(T))
        {
            return (T)o;
        }
        if (typeof(T) == typeof(int))
        {
            if (o is string)
            {
                o = int.Parse((string)o, CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                o = Convert.ToInt32(o);
            }
        }
        if (typeof(T) == typeof(float))
        {
            // Numbers parse with the invariant culture, so "1.5" reads the same on any device
            // locale, and text that is not a number throws FormatException.
            o = o is string ? float.Parse((string)o, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToSingle(o);
        }
        if (typeof(T) == typeof(double))
        {
            o = o is string ? double.Parse((string)o, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToDouble(o);
        }
        if (typeof(T) == typeof(decimal))
        {
            o = o is string ? decimal.Parse((string)o, CultureInfo.InvariantCulture.NumberFormat) : Convert.ToDecimal(o);
        }
        if (typeof(T) == typeof(bool))
        {
            // The result is false for "false" in any letter case, an empty string or "0"; anything
            // else, such as "no", gives true.
            o = (o.ToString().ToLower() == "false" || o.ToString() == "" || o.ToString() == "0") ? false : true;
        }
        if (typeof(T) == typeof(string) && !(o is string))
        {
            o = o.ToString();
        }
        return (T)o;
    }
}
