using System;
using System.Globalization;
using System.Text;

public static class StringExtensions
{
    /// <summary>
    /// True for null as well as for "".
    /// </summary>
    public static bool IsEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool IsNotEmpty(this string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Appends a date in the one form that message hashes use, the same on every device: UTC to the
    /// second, e.g. 20260801143000. A local time is turned into UTC first; a date without a kind is
    /// taken as UTC, as it comes back from JSON.
    /// </summary>
    public static StringBuilder AppendSpecial(this StringBuilder sb, DateTime date)
    {
        if (date.Kind == DateTimeKind.Local)
        {
            date = date.ToUniversalTime();
        }

        return sb.Append(date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
    }
}
