// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A calendar day without a time of day. Date.Empty (the default value) stands for "no date"
    /// and holds DateTime.MinValue.
    /// </summary>
    public readonly struct Date : IEquatable<Date>, IComparable<Date>, IComparable
    {
        private readonly DateTime day;

        public static readonly Date Empty = new Date(DateTime.MinValue);

        public static Date Today => new Date(DateTime.Today);

        public Date(int year, int month, int day)
        {
            this.day = new DateTime(year, month, day);
        }

        /// <summary>Keeps only the date part of the given moment.</summary>
        public Date(DateTime dateTime)
        {
            day = dateTime.Date;
        }

        public int Year => day.Year;
        public int Month => day.Month;
        public int Day => day.Day;

        public Date AddDays(int days) => new Date(day.AddDays(days));

        /// <summary>Reads "yyyy-MM-dd".</summary>
        public static Date Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (!DateTime.TryParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                throw new FormatException($"'{text}' is not a date in the form yyyy-MM-dd.");
            return new Date(parsed);
        }

        /// <summary>Formats like DateTime.ToString(format), with the invariant culture.</summary>
        public string ToString(string format) => day.ToString(format, CultureInfo.InvariantCulture);

        /// <summary>"yyyy-MM-dd"; Date.Empty gives "0001-01-01".</summary>
        public override string ToString() => ToString("yyyy-MM-dd");

        public bool Equals(Date other) => day == other.day;
        public override bool Equals(object obj) => obj is Date other && Equals(other);
        public override int GetHashCode() => day.GetHashCode();

        public int CompareTo(Date other) => day.CompareTo(other.day);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Date other) return CompareTo(other);
            throw new ArgumentException("Object is not a Date.", nameof(obj));
        }

        public static bool operator ==(Date a, Date b) => a.Equals(b);
        public static bool operator !=(Date a, Date b) => !a.Equals(b);
        public static bool operator <(Date a, Date b) => a.CompareTo(b) < 0;
        public static bool operator >(Date a, Date b) => a.CompareTo(b) > 0;
        public static bool operator <=(Date a, Date b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Date a, Date b) => a.CompareTo(b) >= 0;
    }
}
