using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Saved values by key, kept as text so any value type fits in the save file (a JSON object).
/// </summary>
public class GenericKeyValueCollection : Dictionary<string, string>
{
    public void Set<T>(string key, T value)
    {
        this[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public bool TryGetInt(string key, out int value)
    {
        string text;
        if (TryGetValue(key, out text))
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        value = 0;
        return false;
    }
}
