// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// Reads numbers written the Polish way ("12,50", "1 000,5") or with a dot ("12.50"), and
    /// splits a text such as "12,50 EUR" or "5 kg" into its number and its symbol.
    /// </summary>
    internal static class NumberText
    {
        /// <summary>Reads a decimal; spaces group thousands and a comma or a dot is the decimal point
        /// ("1 000,5", "12.50"). When both a comma and a dot appear, the last one is the decimal
        /// point and the other kind groups thousands ("1.000,50", "1,000.50").</summary>
        public static decimal ParseDecimal(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string s = text.Replace(" ", "").Replace("\u00A0", "");
            int lastComma = s.LastIndexOf(',');
            int lastDot = s.LastIndexOf('.');
            if (lastComma >= 0 && lastDot >= 0)
                s = lastComma > lastDot ? s.Replace(".", "") : s.Replace(",", "");
            s = s.Replace(',', '.');

            if (s.IndexOf('.') != s.LastIndexOf('.')
                || !decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value))
                throw new FormatException($"'{text}' is not a number.");
            return value;
        }

        /// <summary>Splits "12,50 EUR" into "12,50" and "EUR". The number is the leading run of
        /// digits, signs, separators and spaces; the rest, trimmed, is the symbol (possibly "").</summary>
        public static void Split(string text, out string number, out string symbol)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string s = text.Trim();
            int i = 0;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == ',' || s[i] == '.' || s[i] == ' ' || s[i] == '\u00A0'))
                i++;
            number = s.Substring(0, i);
            symbol = s.Substring(i).Trim();
        }

        /// <summary>Writes a decimal with a decimal comma, e.g. 12.5 as "12,50" for format "0.00".</summary>
        public static string Format(decimal value, string format) =>
            value.ToString(format, CultureInfo.InvariantCulture).Replace('.', ',');

        /// <summary>Writes a double with a decimal comma.</summary>
        public static string Format(double value, string format) =>
            value.ToString(format, CultureInfo.InvariantCulture).Replace('.', ',');

        /// <summary>The number followed by a space and the symbol, or the number alone when there is no symbol.</summary>
        public static string WithSymbol(string number, string symbol) =>
            string.IsNullOrEmpty(symbol) ? number : number + " " + symbol;
    }
}
