// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A decimal amount with a unit symbol, e.g. 5 kg. The unit may be "". Amount.Empty (the
    /// default value) is 0 with no unit.
    /// </summary>
    public readonly struct Amount : IEquatable<Amount>, IComparable<Amount>, IComparable
    {
        private readonly decimal value;
        private readonly string symbol;

        public static readonly Amount Empty = default;

        public Amount(decimal value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public decimal Value => value;

        /// <summary>The unit, e.g. "kg"; "" when there is none.</summary>
        public string Symbol => symbol ?? "";

        /// <summary>Reads "5 kg", "2,5 m2", "2.5kg" or a bare number (no unit).</summary>
        public static Amount Parse(string text)
        {
            NumberText.Split(text, out string number, out string unit);
            return new Amount(NumberText.ParseDecimal(number), unit);
        }

        /// <summary>The amount with a decimal comma and the unit, e.g. "2,5 kg".</summary>
        public override string ToString() => NumberText.WithSymbol(NumberText.Format(value, "0.############"), Symbol);

        public bool Equals(Amount other) => value == other.value && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is Amount other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, Symbol);

        /// <summary>Orders by amount, then by unit.</summary>
        public int CompareTo(Amount other)
        {
            int byValue = value.CompareTo(other.value);
            return byValue != 0 ? byValue : string.CompareOrdinal(Symbol, other.Symbol);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Amount other) return CompareTo(other);
            throw new ArgumentException("Object is not an Amount.", nameof(obj));
        }

        public static bool operator ==(Amount a, Amount b) => a.Equals(b);
        public static bool operator !=(Amount a, Amount b) => !a.Equals(b);
        public static bool operator <(Amount a, Amount b) => a.CompareTo(b) < 0;
        public static bool operator >(Amount a, Amount b) => a.CompareTo(b) > 0;
        public static bool operator <=(Amount a, Amount b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Amount a, Amount b) => a.CompareTo(b) >= 0;
    }
}
