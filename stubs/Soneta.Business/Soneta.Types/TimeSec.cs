// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A span of whole seconds, written "hh:mm:ss" (hours may pass 23). TimeSec.Empty (the default
    /// value) stands for "no value" and is distinct from 00:00:00; it sorts before every value.
    /// </summary>
    public readonly struct TimeSec : IEquatable<TimeSec>, IComparable<TimeSec>, IComparable
    {
        private readonly int? seconds;

        public static readonly TimeSec Empty = default;

        public TimeSec(int seconds)
        {
            if (seconds < 0)
                throw new ArgumentOutOfRangeException(nameof(seconds), seconds, "Seconds cannot be negative.");
            this.seconds = seconds;
        }

        /// <summary>The number of seconds; 0 for TimeSec.Empty.</summary>
        public int TotalSeconds => seconds ?? 0;

        /// <summary>Reads "hh:mm:ss" (minutes and seconds 0 to 59) or a plain number of seconds.</summary>
        public static TimeSec Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string[] parts = text.Trim().Split(':');
            if (parts.Length != 1 && parts.Length != 3)
                throw new FormatException($"'{text}' is not a time in the form hh:mm:ss.");

            var numbers = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
                    throw new FormatException($"'{text}' is not a time in the form hh:mm:ss.");
                if (i > 0 && numbers[i] > 59)
                    throw new FormatException($"'{text}' has minutes or seconds above 59.");
            }

            if (parts.Length == 1)
                return new TimeSec(numbers[0]);
            return new TimeSec(checked(numbers[0] * 3600 + numbers[1] * 60 + numbers[2]));
        }

        /// <summary>"hh:mm:ss"; TimeSec.Empty gives "".</summary>
        public override string ToString()
        {
            if (!seconds.HasValue) return "";
            int s = seconds.Value;
            return $"{s / 3600:00}:{s / 60 % 60:00}:{s % 60:00}";
        }

        public bool Equals(TimeSec other) => seconds == other.seconds;
        public override bool Equals(object obj) => obj is TimeSec other && Equals(other);
        public override int GetHashCode() => seconds.GetHashCode();

        public int CompareTo(TimeSec other) => (seconds ?? -1).CompareTo(other.seconds ?? -1);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is TimeSec other) return CompareTo(other);
            throw new ArgumentException("Object is not a TimeSec.", nameof(obj));
        }

        public static bool operator ==(TimeSec a, TimeSec b) => a.Equals(b);
        public static bool operator !=(TimeSec a, TimeSec b) => !a.Equals(b);
        public static bool operator <(TimeSec a, TimeSec b) => a.CompareTo(b) < 0;
        public static bool operator >(TimeSec a, TimeSec b) => a.CompareTo(b) > 0;
        public static bool operator <=(TimeSec a, TimeSec b) => a.CompareTo(b) <= 0;
        public static bool operator >=(TimeSec a, TimeSec b) => a.CompareTo(b) >= 0;
    }
}
