// Stand-in for the maker's ICU-based localisation library: number formats and ICU decimal patterns over .NET.
using System;
using System.Globalization;

namespace Obnevio.I18n
{
    public enum I18nType
    {
        Double,
        Long,
        Integer,
        String
    }

    public class NumberFormat : I18nObject
    {
        private readonly char style;

        /// <param name="style">N number, C currency, P percent, E scientific.</param>
        internal NumberFormat(Locale locale, char style)
        {
            Culture = (locale ?? new Locale()).Culture;
            this.style = style;
            MaximumFractionDigits = style == 'P' ? 0 : style == 'C' ? Culture.NumberFormat.CurrencyDecimalDigits : 3;
        }

        public static NumberFormat CreateInstance() => CreateInstance(new Locale());

        public static NumberFormat CreateInstance(Locale locale) => new NumberFormat(locale, 'N');

        public static NumberFormat CreateCurrencyInstance(Locale locale) => new NumberFormat(locale, 'C');

        public static NumberFormat CreatePercentInstance(Locale locale) => new NumberFormat(locale, 'P');

        public static NumberFormat CreateScientificInstance(Locale locale) => new NumberFormat(locale, 'E');

        /// <summary>
        /// ISO 4217 code of the currency shown; null or empty keeps the locale's.
        /// </summary>
        public string Currency { get; set; }

        public int MaximumFractionDigits { get; set; }

        public bool IsGroupingUsed { get; set; } = true;

        internal CultureInfo Culture { get; }

        public string Format(int value) => Format((IFormattable)value);

        public string Format(long value) => Format((IFormattable)value);

        public string Format(double value) => Format((IFormattable)value);

        /// <summary>
        /// Reads a number as this locale writes it: whole numbers as Integer or Long, others as Double. Text that is
        /// no number gives a non-numeric result.
        /// </summary>
        public Formattable Parse(string text, ParsePosition position)
        {
            NumberFormatInfo info = Info();
            string s = (text ?? string.Empty).Trim();
            long l;
            double d;
            if (style == 'P')
            {
                if (double.TryParse(s.Replace(info.PercentSymbol, string.Empty), NumberStyles.Any, info, out d))
                    return new Formattable(I18nType.Double, d / 100, 0);
            }
            else if (long.TryParse(s, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, info, out l))
                return new Formattable(l >= int.MinValue && l <= int.MaxValue ? I18nType.Integer : I18nType.Long, l, l);
            else if (double.TryParse(s, NumberStyles.Any, info, out d))
                return new Formattable(I18nType.Double, d, 0);
            return new Formattable(I18nType.String, 0, 0);
        }

        /// <summary>
        /// The .NET format string for this format.
        /// </summary>
        internal virtual string Pattern(NumberFormatInfo info)
        {
            string fraction = MaximumFractionDigits > 0 ? "." + new string('#', MaximumFractionDigits) : string.Empty;
            switch (style)
            {
                case 'C':
                    return "C" + MaximumFractionDigits;
                case 'E':
                    return "0.###############E0";
                default:
                    return (IsGroupingUsed ? "#,##0" : "0") + fraction + (style == 'P' ? "%" : string.Empty);
            }
        }

        internal string CurrencyCode()
        {
            if (!string.IsNullOrEmpty(Currency))
                return Currency;
            try
            {
                return new RegionInfo(Culture.Name).ISOCurrencySymbol;
            }
            catch (ArgumentException)
            {
                return "XXX";
            }
        }

        private string Format(IFormattable value)
        {
            NumberFormatInfo info = Info();
            return value.ToString(Pattern(info), info);
        }

        private NumberFormatInfo Info()
        {
            NumberFormatInfo info = (NumberFormatInfo)Culture.NumberFormat.Clone();
            if (!string.IsNullOrEmpty(Currency))
                info.CurrencySymbol = CurrencySymbol(Currency);
            return info;
        }

        /// <summary>
        /// The symbol of a currency code, from the first region that uses it; the code itself if none does.
        /// </summary>
        private static string CurrencySymbol(string code)
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    RegionInfo region = new RegionInfo(culture.Name);
                    if (string.Equals(region.ISOCurrencySymbol, code, StringComparison.OrdinalIgnoreCase))
                        return region.CurrencySymbol;
                }
                catch (ArgumentException)
                {
                }
            }
            return code;
        }
    }

    /// <summary>
    /// A number format from an ICU decimal pattern such as "#,##0.00", "¤#,##0.00" or "0.###E0".
    /// </summary>
    public class DecimalFormat : NumberFormat
    {
        private readonly string pattern;

        public DecimalFormat(string pattern, Locale locale) : base(locale, 'N')
        {
            this.pattern = pattern ?? throw new ArgumentNullException("pattern");
        }

        internal override string Pattern(NumberFormatInfo info)
        {
            // ¤ is the currency symbol, ¤¤ the ISO code; rounding-increment digits 1-9 stand as 0.
            return IcuPattern.ToNet(pattern, c => "0123456789#,.;%‰E+¤".IndexOf(c) >= 0, (c, n) =>
                c == '¤' ? IcuPattern.Literal(n == 1 ? info.CurrencySymbol : CurrencyCode())
                : char.IsDigit(c) ? new string('0', n) : new string(c, n));
        }
    }

    /// <summary>
    /// A parsed value.
    /// </summary>
    public class Formattable : I18nObject
    {
        internal Formattable(I18nType type, double value, long whole)
        {
            Type = type;
            Double = value;
            Int64 = whole;
        }

        public I18nType Type { get; }

        public bool IsNumeric => Type != I18nType.String;

        public double Double { get; }

        public long Int64 { get; }

        public int Int32 => checked((int)Int64);
    }
}
