// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A percentage held as a fraction: 0.15 is 15%. Percent.Zero is also the default value.
    /// </summary>
    public readonly struct Percent : IEquatable<Percent>, IComparable<Percent>, IComparable
    {
        private readonly decimal value;

        public static readonly Percent Zero = default;

        /// <summary>A percentage from its fraction, e.g. new Percent(0.15m) is 15%.</summary>
        public Percent(decimal value)
        {
            this.value = value;
        }

        /// <summary>The fraction, e.g. 0.15 for 15%.</summary>
        public static explicit operator decimal(Percent percent) => percent.value;

        /// <summary>Reads a number of percent with or without the sign: "15%", "15 %" and "15" all
        /// give 0.15; "12,5%" and "12.5" give 0.125.</summary>
        public static Percent Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string number = text.Trim();
            if (number.EndsWith("%"))
                number = number.Substring(0, number.Length - 1);
            return new Percent(NumberText.ParseDecimal(number) / 100m);
        }

        /// <summary>The number of percent with a decimal comma and a "%" sign, e.g. "12,5%".</summary>
        public override string ToString() => NumberText.Format(value * 100m, "0.############") + "%";

        public bool Equals(Percent other) => value == other.value;
        public override bool Equals(object obj) => obj is Percent other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();

        public int CompareTo(Percent other) => value.CompareTo(other.value);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Percent other) return CompareTo(other);
            throw new ArgumentException("Object is not a Percent.", nameof(obj));
        }

        public static bool operator ==(Percent a, Percent b) => a.Equals(b);
        public static bool operator !=(Percent a, Percent b) => !a.Equals(b);
        public static bool operator <(Percent a, Percent b) => a.CompareTo(b) < 0;
        public static bool operator >(Percent a, Percent b) => a.CompareTo(b) > 0;
        public static bool operator <=(Percent a, Percent b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Percent a, Percent b) => a.CompareTo(b) >= 0;
    }
}
