// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A time of day in whole minutes, 0 (00:00) to 1439 (23:59). Time.Empty (the default value)
    /// stands for "no time" and is distinct from midnight; it sorts before every time.
    /// </summary>
    public readonly struct Time : IEquatable<Time>, IComparable<Time>, IComparable
    {
        private readonly int? minutes;

        public static readonly Time Empty = default;

        /// <summary>A time given as minutes after midnight, e.g. 90 for 01:30.</summary>
        public Time(int minutes)
        {
            if (minutes < 0 || minutes >= 24 * 60)
                throw new ArgumentOutOfRangeException(nameof(minutes), minutes, "A time of day is 0 to 1439 minutes.");
            this.minutes = minutes;
        }

        /// <summary>Minutes after midnight; 0 for Time.Empty.</summary>
        public int TotalMinutes => minutes ?? 0;

        /// <summary>"HH:mm"; Time.Empty gives "".</summary>
        public override string ToString() =>
            minutes.HasValue ? $"{minutes.Value / 60:00}:{minutes.Value % 60:00}" : "";

        public bool Equals(Time other) => minutes == other.minutes;
        public override bool Equals(object obj) => obj is Time other && Equals(other);
        public override int GetHashCode() => minutes.GetHashCode();

        public int CompareTo(Time other) => (minutes ?? -1).CompareTo(other.minutes ?? -1);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Time other) return CompareTo(other);
            throw new ArgumentException("Object is not a Time.", nameof(obj));
        }

        public static bool operator ==(Time a, Time b) => a.Equals(b);
        public static bool operator !=(Time a, Time b) => !a.Equals(b);
        public static bool operator <(Time a, Time b) => a.CompareTo(b) < 0;
        public static bool operator >(Time a, Time b) => a.CompareTo(b) > 0;
        public static bool operator <=(Time a, Time b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Time a, Time b) => a.CompareTo(b) >= 0;
    }
}
