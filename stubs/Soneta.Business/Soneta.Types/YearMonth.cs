// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A month of a year, written "yyyy-MM". YearMonth.Empty (the default value, year 0 month 0)
    /// stands for "no month" and sorts before every month.
    /// </summary>
    public readonly struct YearMonth : IEquatable<YearMonth>, IComparable<YearMonth>, IComparable
    {
        public static readonly YearMonth Empty = default;

        public YearMonth(int year, int month)
        {
            if (year < 1 || year > 9999)
                throw new ArgumentOutOfRangeException(nameof(year), year, "The year must be 1 to 9999.");
            if (month < 1 || month > 12)
                throw new ArgumentOutOfRangeException(nameof(month), month, "The month must be 1 to 12.");
            Year = year;
            Month = month;
        }

        public int Year { get; }
        public int Month { get; }

        /// <summary>Reads "yyyy-MM" (a one-digit month is accepted too, e.g. "2024-3").</summary>
        public static YearMonth Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string[] parts = text.Trim().Split('-');
            if (parts.Length != 2
                || parts[0].Length != 4
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int year)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int month)
                || year < 1 || month < 1 || month > 12)
                throw new FormatException($"'{text}' is not a month in the form yyyy-MM.");
            return new YearMonth(year, month);
        }

        /// <summary>"yyyy-MM"; YearMonth.Empty gives "".</summary>
        public override string ToString() => this == Empty ? "" : $"{Year:0000}-{Month:00}";

        public bool Equals(YearMonth other) => Year == other.Year && Month == other.Month;
        public override bool Equals(object obj) => obj is YearMonth other && Equals(other);
        public override int GetHashCode() => Year * 12 + Month;

        public int CompareTo(YearMonth other) => (Year * 12 + Month).CompareTo(other.Year * 12 + other.Month);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is YearMonth other) return CompareTo(other);
            throw new ArgumentException("Object is not a YearMonth.", nameof(obj));
        }

        public static bool operator ==(YearMonth a, YearMonth b) => a.Equals(b);
        public static bool operator !=(YearMonth a, YearMonth b) => !a.Equals(b);
        public static bool operator <(YearMonth a, YearMonth b) => a.CompareTo(b) < 0;
        public static bool operator >(YearMonth a, YearMonth b) => a.CompareTo(b) > 0;
        public static bool operator <=(YearMonth a, YearMonth b) => a.CompareTo(b) <= 0;
        public static bool operator >=(YearMonth a, YearMonth b) => a.CompareTo(b) >= 0;
    }
}
