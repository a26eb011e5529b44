// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A fraction Num/Den, kept in lowest terms with a positive denominator, so equal fractions
    /// are equal values (2/4 == 1/2). Fraction.Zero (also the default value) is 0/1.
    /// </summary>
    public readonly struct Fraction : IEquatable<Fraction>, IComparable<Fraction>, IComparable
    {
        // The default value has den 0 and reads as 0/1.
        private readonly int num;
        private readonly int den;

        public static readonly Fraction Zero = default;

        public Fraction(int num, int den)
        {
            if (den == 0)
                throw new DivideByZeroException("The denominator of a fraction cannot be 0.");
            if (den < 0)
            {
                num = checked(-num);
                den = checked(-den);
            }
            int gcd = Gcd(Math.Abs(num), den);
            this.num = num / gcd;
            this.den = den / gcd;
        }

        public int Num => num;
        public int Den => den == 0 ? 1 : den;

        /// <summary>Reads "num/den", e.g. "1/3" or "-2 / 4"; a whole number such as "2" is 2/1.</summary>
        public static Fraction Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            string[] parts = text.Split('/');
            if (parts.Length > 2
                || !int.TryParse(parts[0].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int n))
                throw new FormatException($"'{text}' is not a fraction in the form num/den.");
            int d = 1;
            if (parts.Length == 2 && !int.TryParse(parts[1].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out d))
                throw new FormatException($"'{text}' is not a fraction in the form num/den.");
            if (d == 0)
                throw new FormatException($"'{text}' has a zero denominator.");
            return new Fraction(n, d);
        }

        /// <summary>"num/den", e.g. "1/3"; Fraction.Zero gives "0/1".</summary>
        public override string ToString() => $"{Num}/{Den}";

        public bool Equals(Fraction other) => Num == other.Num && Den == other.Den;
        public override bool Equals(object obj) => obj is Fraction other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Num, Den);

        public int CompareTo(Fraction other) => ((long)Num * other.Den).CompareTo((long)other.Num * Den);
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Fraction other) return CompareTo(other);
            throw new ArgumentException("Object is not a Fraction.", nameof(obj));
        }

        public static bool operator ==(Fraction a, Fraction b) => a.Equals(b);
        public static bool operator !=(Fraction a, Fraction b) => !a.Equals(b);
        public static bool operator <(Fraction a, Fraction b) => a.CompareTo(b) < 0;
        public static bool operator >(Fraction a, Fraction b) => a.CompareTo(b) > 0;
        public static bool operator <=(Fraction a, Fraction b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Fraction a, Fraction b) => a.CompareTo(b) >= 0;

        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return a == 0 ? 1 : a;
        }
    }
}
