// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A range of days from From to To, both included, written "yyyy-MM-dd..yyyy-MM-dd".
    /// FromTo.Empty (the default value) has both ends Date.Empty.
    /// </summary>
    public readonly struct FromTo : IEquatable<FromTo>, IComparable<FromTo>, IComparable
    {
        public static readonly FromTo Empty = default;

        public FromTo(Date from, Date to)
        {
            if (from > to)
                throw new ArgumentException($"The range starts ({from}) after it ends ({to}).");
            From = from;
            To = to;
        }

        public Date From { get; }
        public Date To { get; }

        /// <summary>
        /// Reads "yyyy-MM-dd..yyyy-MM-dd" or "yyyy-MM-dd - yyyy-MM-dd" (the dash with spaces
        /// around it); a single "yyyy-MM-dd" is a one-day range.
        /// </summary>
        public static FromTo Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string[] parts = text.Split(new[] { "..", " - " }, StringSplitOptions.None);
            if (parts.Length == 1)
            {
                Date day = Date.Parse(parts[0]);
                return new FromTo(day, day);
            }
            if (parts.Length != 2)
                throw new FormatException($"'{text}' is not a range in the form yyyy-MM-dd..yyyy-MM-dd.");
            return new FromTo(Date.Parse(parts[0]), Date.Parse(parts[1]));
        }

        /// <summary>"yyyy-MM-dd..yyyy-MM-dd"; FromTo.Empty gives "".</summary>
        public override string ToString() => this == Empty ? "" : $"{From}..{To}";

        public bool Equals(FromTo other) => From == other.From && To == other.To;
        public override bool Equals(object obj) => obj is FromTo other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(From, To);

        /// <summary>Orders by From, then by To.</summary>
        public int CompareTo(FromTo other)
        {
            int byFrom = From.CompareTo(other.From);
            return byFrom != 0 ? byFrom : To.CompareTo(other.To);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is FromTo other) return CompareTo(other);
            throw new ArgumentException("Object is not a FromTo.", nameof(obj));
        }

        public static bool operator ==(FromTo a, FromTo b) => a.Equals(b);
        public static bool operator !=(FromTo a, FromTo b) => !a.Equals(b);
        public static bool operator <(FromTo a, FromTo b) => a.CompareTo(b) < 0;
        public static bool operator >(FromTo a, FromTo b) => a.CompareTo(b) > 0;
        public static bool operator <=(FromTo a, FromTo b) => a.CompareTo(b) <= 0;
        public static bool operator >=(FromTo a, FromTo b) => a.CompareTo(b) >= 0;
    }
}
