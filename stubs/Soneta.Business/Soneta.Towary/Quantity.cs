// Stand-in for the host ERP's API (Soneta.Towary): the quantity value type the add-on calls;
// written from the add-on's callers.
using System;
using Soneta.Types;

namespace Soneta.Towary
{
    /// <summary>
    /// A quantity of goods (double) in a unit given by its symbol, e.g. 2.5 kg. The unit may be
    /// "". Quantity.Empty (the default value) is 0 with no unit; 0 "szt" is not Empty.
    /// </summary>
    public readonly struct Quantity : IEquatable<Quantity>, IComparable<Quantity>, IComparable
    {
        private readonly double value;
        private readonly string symbol;

        public static readonly Quantity Empty = default;

        public Quantity(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public Quantity(decimal value, string symbol) : this((double)value, symbol)
        {
        }

        /// <summary>Lets a whole number be passed, e.g. new Quantity(1, "szt"), which would
        /// otherwise fit both the double and the decimal constructor.</summary>
        public Quantity(int value, string symbol) : this((double)value, symbol)
        {
        }

        public double Value => value;

        /// <summary>The unit, e.g. "szt"; "" when there is none.</summary>
        public string Symbol => symbol ?? "";

        /// <summary>Reads "5 szt", "2,5 kg", "2.5kg" or a bare number (no unit).</summary>
        public static Quantity Parse(string text)
        {
            NumberText.Split(text, out string number, out string unit);
            return new Quantity(NumberText.ParseDecimal(number), unit);
        }

        /// <summary>The quantity with a decimal comma and the unit, e.g. "2,5 kg".</summary>
        public override string ToString() => NumberText.WithSymbol(NumberText.Format(value, "0.##########"), Symbol);

        public bool Equals(Quantity other) => value.Equals(other.value) && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is Quantity other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, Symbol);

        /// <summary>Orders by amount, then by unit.</summary>
        public int CompareTo(Quantity other)
        {
            int byValue = value.CompareTo(other.value);
            return byValue != 0 ? byValue : string.CompareOrdinal(Symbol, other.Symbol);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Quantity other) return CompareTo(other);
            throw new ArgumentException("Object is not a Quantity.", nameof(obj));
        }

        public static bool operator ==(Quantity a, Quantity b) => a.Equals(b);
        public static bool operator !=(Quantity a, Quantity b) => !a.Equals(b);
        public static bool operator <(Quantity a, Quantity b) => a.CompareTo(b) < 0;
        public static bool operator >(Quantity a, Quantity b) => a.CompareTo(b) > 0;
        public static bool operator <=(Quantity a, Quantity b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Quantity a, Quantity b) => a.CompareTo(b) >= 0;
    }
}
