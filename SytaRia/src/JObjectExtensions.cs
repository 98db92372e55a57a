using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

/// <summary>
/// Quick search aid for NewtonSoft JObject library
/// </summary>
internal static class JObjectExtensions
{
    /// <summary>
    /// Check if property is available, and get float value
    /// </summary>
    public static float GetFloat(this JObject jo, string propertyName, float defaultReturn)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        // An empty property name also throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));

        // This check makes TryGetValue below always succeed, so the default is returned only when
        // the key is absent.
        if (!jo.ContainsKey(propertyName)) return defaultReturn;

        // The explicit cast throws when a present value cannot convert to float; it does not fall
        // back to defaultReturn.
        return jo.TryGetValue(propertyName, out var result) ? (float)result : defaultReturn;
    }

    /// <summary>
    /// Check if property is available, and get double value
    /// </summary>
    public static double GetDouble(this JObject jo, string propertyName, double defaultReturn)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));

        if (!jo.ContainsKey(propertyName)) return defaultReturn;

        return jo.TryGetValue(propertyName, out var result) ? (double)result : defaultReturn;
    }

    /// <summary>
    /// Check if property is available, and get int value
    /// </summary>
    public static int GetInt(this JObject jo, string propertyName, int defaultReturn)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));

        if (!jo.ContainsKey(propertyName)) return defaultReturn;

        // A present value that cannot convert to int throws here instead of returning the default.
        return jo.TryGetValue(propertyName, out var result) ? (int)result : defaultReturn;
    }

    /// <summary>
    /// Check if property is available, and get bool value
    /// </summary>
    public static bool GetBool(this JObject jo, string propertyName, bool defaultReturn)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));
        if (!jo.ContainsKey(propertyName)) return defaultReturn;
        return jo.TryGetValue(propertyName, out var result) ? (bool)result : defaultReturn;
    }

    /// <summary>
    /// Check if property is available, and get string value
    /// </summary>
    public static string GetString(this JObject jo, string propertyName, string defaultReturn)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));
        if (!jo.ContainsKey(propertyName)) return defaultReturn;
        // For an object or array token, ToString yields its JSON text; for a string token, the raw
        // string. GetDoubleArray relies on this.
        return jo.TryGetValue(propertyName, out var result) ? result.ToString() : defaultReturn;
    }

    /// <summary>
    /// Check if property is available, and get double[] value
    /// </summary>
    public static double[]? GetDoubleArray(this JObject jo, string propertyName)
    {
        if (jo is null) throw new ArgumentNullException(nameof(jo));
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException(nameof(propertyName));

        if (!jo.ContainsKey(propertyName)) return null;

        // The value may be a JSON array or a string holding array text; either way its text is
        // parsed below.
        var result = jo.GetString(propertyName, string.Empty);
        // An empty string value returns null, while malformed text makes the deserializer throw.
        if (!String.IsNullOrEmpty(result)) return JsonConvert.DeserializeObject<double[]>(result);

        return null;
    }

}
