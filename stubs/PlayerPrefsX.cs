// Replacement for outside code (PlayerPrefsX): written from its callers. Int arrays, Vector2 arrays
// and colours are kept in PlayerPrefs as ';'-separated numbers under the given key.
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetIntArray(string key, int[] intArray)
    {
        return Set(key, intArray.Select(i => (double)i));
    }

    // The stored array, else defaultSize copies of defaultValue.
    public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
    {
        double[] n = Get(key);
        return n == null ? Enumerable.Repeat(defaultValue, defaultSize).ToArray() : n.Select(f => (int)f).ToArray();
    }

    public static bool SetVector2Array(string key, Vector2[] vector2Array)
    {
        return Set(key, vector2Array.SelectMany(v => new double[] { v.x, v.y }));
    }

    public static Vector2[] GetVector2Array(string key, Vector2 defaultValue, int defaultSize)
    {
        double[] n = Get(key);
        if (n == null) return Enumerable.Repeat(defaultValue, defaultSize).ToArray();
        return Enumerable.Range(0, n.Length / 2).Select(i => new Vector2((float)n[2 * i], (float)n[2 * i + 1])).ToArray();
    }

    public static bool SetColor(string key, Color color)
    {
        return Set(key, new double[] { color.r, color.g, color.b, color.a });
    }

    public static Color GetColor(string key, Color defaultValue)
    {
        double[] n = Get(key);
        return n == null ? defaultValue : new Color((float)n[0], (float)n[1], (float)n[2], (float)n[3]);
    }

    static bool Set(string key, System.Collections.Generic.IEnumerable<double> numbers)
    {
        PlayerPrefs.SetString(key, string.Join(";", numbers.Select(d => d.ToString(CultureInfo.InvariantCulture))));
        return true;
    }

    // Null when the key is missing.
    static double[] Get(string key)
    {
        string s = PlayerPrefs.GetString(key, null);
        if (s == null) return null;
        if (s == "") return new double[0];
        return s.Split(';').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
    }
}
