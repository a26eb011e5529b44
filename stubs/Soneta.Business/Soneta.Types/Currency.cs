// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>
    /// An amount of money (decimal) in a currency given by its symbol, e.g. 12.50 EUR. A missing
    /// symbol (null or "") means "PLN", so the default value, Currency.Empty and Currency.Zero are
    /// all 0 PLN.
    /// </summary>
    public readonly struct Currency : IEquatable<Currency>, IComparable<Currency>, IComparable
    {
        private const string HomeSymbol = "PLN";

        private readonly decimal value;
        private readonly string symbol;

        public static readonly Currency Empty = default;
        public static readonly Currency Zero = default;

        /// <summary>An amount in PLN.</summary>
        public Currency(decimal value) : this(value, HomeSymbol)
        {
        }

        public Currency(decimal value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public decimal Value => value;

        /// <summary>The currency symbol, e.g. "EUR"; "PLN" when none was given.</summary>
        public string Symbol => string.IsNullOrEmpty(symbol) ? HomeSymbol : symbol;

        /// <summary>Reads "12,50 EUR", "12.50 EUR" or "12,50" (then PLN); spaces may group thousands.</summary>
        public static Currency Parse(string text)
        {
            NumberText.Split(text, out string number, out string sym);
            return new Currency(NumberText.ParseDecimal(number), sym);
        }

        /// <summary>The amount with a decimal comma and the symbol, e.g. "12,50 EUR".</summary>
        public override string ToString() => NumberText.WithSymbol(NumberText.Format(value, "0.00##########"), Symbol);

        public bool Equals(Currency other) => value == other.value && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is Currency other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, Symbol);

        /// <summary>Orders by amount, then by symbol.</summary>
        public int CompareTo(Currency other)
        {
            int byValue = value.CompareTo(other.value);
            return byValue != 0 ? byValue : string.CompareOrdinal(Symbol, other.Symbol);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (obj is Currency other) return CompareTo(other);
            throw new ArgumentException("Object is not a Currency.", nameof(obj));
        }

        /// <summary>An amount in the home currency.</summary>
        public static implicit operator Currency(decimal value) => new Currency(value);

        public static bool operator ==(Currency a, Currency b) => a.Equals(b);
        public static bool operator !=(Currency a, Currency b) => !a.Equals(b);
        public static bool operator <(Currency a, Currency b) => a.CompareTo(b) < 0;
        public static bool operator >(Currency a, Currency b) => a.CompareTo(b) > 0;
        public static bool operator <=(Currency a, Currency b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Currency a, Currency b) => a.CompareTo(b) >= 0;
    }
}
