// Stand-in for the host ERP's API (Soneta.Business): row conditions on dotted field paths.
// Written from the add-on's callers; not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Soneta.Business
{
    public abstract class RowCondition
    {
        /// <summary>Matches every row; under | and &amp; it leaves the other side as it is.</summary>
        public static readonly RowCondition Empty = new EmptyCondition();

        public abstract bool Matches(Row row);

        public static RowCondition operator |(RowCondition a, RowCondition b) =>
            a is EmptyCondition ? b : b is EmptyCondition ? a : new Combined(a, b, false);

        public static RowCondition operator &(RowCondition a, RowCondition b) =>
            a is EmptyCondition ? b : b is EmptyCondition ? a : new Combined(a, b, true);

        private sealed class EmptyCondition : RowCondition
        {
            public override bool Matches(Row row) => true;
        }

        private sealed class Combined : RowCondition
        {
            private readonly RowCondition _a, _b;
            private readonly bool _and;
            public Combined(RowCondition a, RowCondition b, bool and) { _a = a; _b = b; _and = and; }
            public override bool Matches(Row row) => _and ? _a.Matches(row) && _b.Matches(row) : _a.Matches(row) || _b.Matches(row);
        }
    }

    public abstract class FieldCondition : RowCondition
    {
        protected FieldCondition(string path, object value) { Path = path; Value = value; }

        public string Path { get; }
        public object Value { get; }

        public override bool Matches(Row row)
        {
            var field = FieldPath.Get(row, Path, out var type);
            return Test(field, type);
        }

        protected abstract bool Test(object field, Type type);

        protected int Compare(object field, Type type) =>
            FieldPath.Comparer.Compare(field ?? FieldPath.EmptyOf(type), FieldPath.Convert(Value, type));

        public class Equal : FieldCondition
        {
            public Equal(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) == 0;
        }

        public class NotEqual : FieldCondition
        {
            public NotEqual(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) != 0;
        }

        public class Greater : FieldCondition
        {
            public Greater(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) > 0;
        }

        public class Less : FieldCondition
        {
            public Less(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) < 0;
        }

        public class GreaterEqual : FieldCondition
        {
            public GreaterEqual(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) >= 0;
        }

        public class LessEqual : FieldCondition
        {
            public LessEqual(string path, object value) : base(path, value) { }
            protected override bool Test(object field, Type type) => Compare(field, type) <= 0;
        }

        /// <summary>Case-insensitive; % and * match any run of characters.</summary>
        public class Like : FieldCondition
        {
            public Like(string path, string pattern) : base(path, pattern) { }
            protected override bool Test(object field, Type type)
            {
                if (Value == null) return field == null;
                var regex = "^" + string.Concat(Value.ToString().Select(c => c == '%' || c == '*' ? ".*" : Regex.Escape(c.ToString()))) + "$";
                return Regex.IsMatch(FieldPath.Text(field), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }

        /// <summary>Equal to any of its strings.</summary>
        public class In : FieldCondition
        {
            public In(string path, string[] values) : base(path, values) { }
            protected override bool Test(object field, Type type) =>
                ((string[])Value).Any(v => FieldPath.Comparer.Compare(field ?? FieldPath.EmptyOf(type), FieldPath.Convert(v, type)) == 0);
        }
    }

    /// <summary>Reads dotted paths (Features.X reads feature X) and compares field values.</summary>
    public static class FieldPath
    {
        public static object Get(object obj, string path) => Get(obj, path, out _);

        public static object Get(object obj, string path, out Type type)
        {
            type = typeof(object);
            foreach (var part in path.Split('.'))
            {
                if (obj == null) return null;
                if (obj is FeatureCollection features)
                {
                    obj = features[part];
                    type = obj?.GetType() ?? typeof(object);
                    continue;
                }
                var property = obj.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance)
                    ?? throw new ArgumentException($"Nieznane pole '{part}' w ścieżce '{path}'.");
                type = property.PropertyType;
                obj = property.GetValue(obj);
            }
            return obj;
        }

        internal static string Text(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        internal static object EmptyOf(Type type) =>
            type == typeof(string) ? "" : type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

        /// <summary>Converts a condition's value to the field's type: text, numbers, Date, Guid, enums.</summary>
        public static object Convert(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return Text(value);
            if (type == typeof(Guid)) return Guid.Parse(value.ToString());
            if (type.IsEnum)
                return value is string s && !int.TryParse(s, out _) ? Enum.Parse(type, s, true) : Enum.ToObject(type, System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
            if (type == typeof(Soneta.Types.Date)) return Soneta.Types.Date.Parse(value.ToString());
            if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value is string t ? t.Replace(',', '.') : value, type, CultureInfo.InvariantCulture);
            var parse = type.GetMethod("Parse", new[] { typeof(string) });
            return parse != null ? parse.Invoke(null, new object[] { value.ToString() }) : value;
        }

        public static readonly IComparer<object> Comparer = new ValueComparer();

        private sealed class ValueComparer : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                if (x is string || y is string) return string.Compare(x as string ?? Text(x), y as string ?? Text(y), StringComparison.Ordinal);
                if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
                if (x is IComparable c && x.GetType() == y.GetType()) return c.CompareTo(y);
                if (x is IConvertible && y is IConvertible && !(x is Enum) && !(y is Enum))
                    return System.Convert.ToDecimal(x, CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDecimal(y, CultureInfo.InvariantCulture));
                return x.Equals(y) ? 0 : string.Compare(Text(x), Text(y), StringComparison.Ordinal);
            }
        }
    }
}
