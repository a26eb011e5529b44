// Stand-in for the host ERP's API (Soneta.Business): features (user-defined fields) of rows,
// defined per table by FeatureDefinition rows. Written from the add-on's callers; not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.Db;
using Soneta.Types;

namespace Soneta.Business
{
    public enum FeatureTypeNumber
    {
        STRING, INT, REAL, DATE, BOOL, TIME, FROMTO, FRACTION, CURRENCY, PERCENT, DOUBLECY,
        YEARMONTH, REFERENCE, STRINGS, MULTISTRING, TIMESEC, AMOUNT
    }

    public class FeatureDefinition : GuidedRow
    {
        public string Name { get; set; }
        /// <summary>The name of the table whose rows have this feature.</summary>
        public string TableName { get; set; }
        public FeatureTypeNumber TypeNumber { get; set; }
        public Table ReferenceTable { get; set; }
        /// <summary>Values are kept by date.</summary>
        public bool History { get; set; }
        public DictionaryItem[] DictionaryList { get; set; }

        /// <summary>The type of the feature's values.</summary>
        public Type FeatureType => EmptyValue?.GetType() ?? typeof(Row);

        /// <summary>What an unset feature reads as.</summary>
        public object EmptyValue => TypeNumber switch
        {
            FeatureTypeNumber.INT => 0,
            FeatureTypeNumber.REAL => 0m,
            FeatureTypeNumber.DATE => Date.Empty,
            FeatureTypeNumber.BOOL => false,
            FeatureTypeNumber.TIME => Time.Empty,
            FeatureTypeNumber.FROMTO => FromTo.Empty,
            FeatureTypeNumber.FRACTION => Fraction.Zero,
            FeatureTypeNumber.CURRENCY => Currency.Empty,
            FeatureTypeNumber.PERCENT => Percent.Zero,
            FeatureTypeNumber.DOUBLECY => DoubleCy.Zero,
            FeatureTypeNumber.YEARMONTH => YearMonth.Empty,
            FeatureTypeNumber.TIMESEC => TimeSec.Empty,
            FeatureTypeNumber.AMOUNT => Amount.Empty,
            FeatureTypeNumber.REFERENCE => null,
            _ => "",
        };

        public override string ToString() => Name;
    }

    /// <summary>The feature values of one row, read and written by feature name.</summary>
    public class FeatureCollection
    {
        private readonly Row _row;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, FeatureHistory> _history = new Dictionary<string, FeatureHistory>();

        internal FeatureCollection(Row row) { _row = row; }

        /// <summary>The definitions of the row's table.</summary>
        public IEnumerable<FeatureDefinition> Definitions =>
            _row.Table == null ? Enumerable.Empty<FeatureDefinition>()
                : BusinessModule.GetInstance(_row.Table.Session).FeatureDefs.Where(fd => fd.TableName == _row.Table.Name);

        private FeatureDefinition Definition(string name) => Definitions.FirstOrDefault(fd => fd.Name == name);

        public object this[string name]
        {
            get
            {
                var fd = Definition(name);
                if (fd != null && fd.History) return this[name, Date.Today];
                return _values.TryGetValue(name, out var value) ? value : fd?.EmptyValue;
            }
            set => _values[name] = value;
        }

        /// <summary>A history feature's value as of the date.</summary>
        public object this[string name, Date date] => GetHistory(name).ValueAt(date) ?? Definition(name)?.EmptyValue;

        public FeatureHistory GetHistory(string name)
        {
            if (!_history.TryGetValue(name, out var history)) _history[name] = history = new FeatureHistory();
            return history;
        }

        public DoubleCy GetDoubleCy(string name) => this[name] is DoubleCy value ? value : DoubleCy.Zero;
    }

    public class FeatureHistory
    {
        private readonly SortedDictionary<Date, object> _values = new SortedDictionary<Date, object>();

        /// <summary>The value from that date on.</summary>
        public object this[Date date]
        {
            get => ValueAt(date);
            set => _values[date] = value;
        }

        internal object ValueAt(Date date) => _values.Where(p => p.Key <= date).Select(p => p.Value).LastOrDefault();
    }
}
