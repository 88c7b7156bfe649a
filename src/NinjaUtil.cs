/*
 * Formats amounts for display, either in full with dot-separated thousands or shortened to a
 * thousands, millions or billions unit, with the sign added back at the end.
 */
using System;

public class NinjaUtil
{
    /// <summary>Groups digits by thousands with dots: 1234567 gives "1.234.567".</summary>
    public static string getMoneys(long m)
    {
        string digits = Math.Abs(m).ToString();
        string text = "";
        for (int i = 0; i < digits.Length; i++)
        {
            // A dot goes before each digit whose remaining digit count is a multiple of three: for
            // 1234567, of length 7, the dots fall before i=1 and i=4.
            if (i > 0 && (digits.Length - i) % 3 == 0) text += ".";
            text += digits[i];
        }
        return m < 0 ? "-" + text : text;
    }

    public static string Replace(string text, string regex, string replacement) { return text.Replace(regex, replacement); }
}

public class Res
{
    /// <summary>A short form that fits a slot: 999, 1,5k, 12Tr, 3Tỷ (one decimal below 100 units).</summary>
    public static string formatNumber(long number)
    {
        long n = Math.Abs(number);
        string[] units = { "Tỷ", "Tr", "k" };
        long[] sizes = { 1000000000L, 1000000L, 1000L };
        string text = n.ToString();
        for (int i = 0; i < sizes.Length; i++)
        {
            if (n < sizes[i]) continue;
            // The tenth is truncated rather than rounded: 1550 gives whole 1 and tenth 5, so
            // "1,5k". From 100 units up the tenth is dropped, so 123456789 gives "123Tr".
            long whole = n / sizes[i], tenth = n % sizes[i] * 10 / sizes[i];
            text = whole + (whole < 100 && tenth > 0 ? "," + tenth : "") + units[i];
            break;
        }
        return number < 0 ? "-" + text : text;
    }
}

public class mResources
{
    public static string CLOSE = "Đóng";
}
