using System;
using System.Globalization;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Token
{
    /// <summary>
    /// A field value read for a token, with the field's type and display format.
    /// </summary>
    public class LFCFieldValue
    {
        public FieldType DataType { get; set; }

        public FieldFormat Format { get; set; }

        public string Currency { get; set; }

        public string FormatPattern { get; set; }

        public object Data { get; set; }

        /// <summary>
        /// The value as the field displays it: currency with its code, a custom pattern through
        /// the locale, anything else as plain text. Multiple values are joined with ';'.
        /// </summary>
        public string ToString(ILfLocale locale)
        {
            if (Data is object[] values)
            {
                string[] texts = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                    texts[i] = new LFCFieldValue { DataType = DataType, Format = Format, Currency = Currency, FormatPattern = FormatPattern, Data = values[i] }.ToString(locale);
                return string.Join(";", texts);
            }
            if (Data == null)
                return string.Empty;
            if (DataType == FieldType.Currency && !string.IsNullOrEmpty(Currency))
                return locale.FormatCurrency(Data, Currency);
            if (Format == FieldFormat.Custom && !string.IsNullOrEmpty(FormatPattern))
                return locale.FormatCustom(Data, FormatPattern);
            return Convert.ToString(Data, CultureInfo.CurrentCulture);
        }
    }
}
