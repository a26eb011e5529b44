// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// A price held as a double in a currency given by its symbol, e.g. 12.5 EUR. A missing
    /// symbol (null or "") means "PLN", so the default value and DoubleCy.Zero are both 0 PLN.
    /// </summary>
    public readonly struct DoubleCy : IEquatable<DoubleCy>, IComparable<DoubleCy>, IComparable
    {
        private const string HomeSymbol = "PLN";

        private readonly double value;
        private readonly string symbol;

        public static readonly DoubleCy Zero = default;

        /// <summary>A price in PLN.</summary>
        public DoubleCy(decimal value) : this((double)value, HomeSymbol)
        {
        }

        public DoubleCy(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public DoubleCy(decimal value, string symbol) : this((double)value, symbol)
        {
        }

        /// <summary>Lets a whole-number literal be passed, e.g. new DoubleCy(0, "EUR"), which would
        /// otherwise fit both the double and the decimal constructor.</summary>
        public DoubleCy(int value, string symbol) : this((double)value, symbol)
        {
        }

        public double Value => value;

        /// <summary>The currency symbol, e.g. "EUR"; "PLN" when none was given.</summary>
        public string Symbol => string.IsNullOrEmpty(symbol) ? HomeSymbol : symbol;

        /// <summary>Reads "12,50 EUR", "12.50 EUR" or "12,50" (then PLN); spaces may group thousands.</summary>
        public static DoubleCy Parse(string text)
        {
            NumberText.Split(text, out string number, out string sym);
            return new DoubleCy(NumberText.ParseDecimal(number), sym);
        }

        /// <summary>The price with a decimal comma and the symbol, e.g. "12,50 EUR".</summary>
        public override string ToString() => NumberText.WithSymbol(NumberText.Format(value, "0.00########"), Symbol);

        public bool Equals(DoubleCy other) => value.Equals(other.value) && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is DoubleCy other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, Symbol);

        /// <summary>Orders by amount, then by symbol.</summary>
        public int CompareTo(DoubleCy other)
        {
            int byValue = value.CompareTo(other.value);
            return byValue != 0 ? byValue : string.CompareOrdinal(Symbol, other.Symbol);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is DoubleCy other) return CompareTo(other);
            throw new ArgumentException("Object is not a DoubleCy.", nameof(obj));
        }

        public static bool operator ==(DoubleCy a, DoubleCy b) => a.Equals(b);
        public static bool operator !=(DoubleCy a, DoubleCy b) => !a.Equals(b);
        public static bool operator <(DoubleCy a, DoubleCy b) => a.CompareTo(b) < 0;
        public static bool operator >(DoubleCy a, DoubleCy b) => a.CompareTo(b) > 0;
        public static bool operator <=(DoubleCy a, DoubleCy b) => a.CompareTo(b) <= 0;
        public static bool operator >=(DoubleCy a, DoubleCy b) => a.CompareTo(b) >= 0;
    }
}
