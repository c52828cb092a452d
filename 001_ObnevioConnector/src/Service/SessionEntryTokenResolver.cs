/*
 * Turns a repository entry into named token values: one for each LFCEntryTokenType member, taken
 * from the entry's properties, and one for each field of the entry. ResetEntry sets the entry
 * before any token is requested and drops cached field values. Those values are then read once on
 * the first field lookup and reused. Token names take the form %(prefix+name), with a separate
 * prefix for fields. Every value is a list of strings rendered with the invariant culture, so the
 * text does not depend on the machine's locale.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Resolve token value from entry context
    /// </summary>
    class SessionEntryTokenResolver : ILFCEntryTokenResolver
    {
        /// <summary>
        /// Entry whose tokens are produced; it is null until ResetEntry runs, and every token
        /// getter dereferences it.
        /// </summary>
        private EntryInfo _entryInfo;
        /// <summary>
        /// Cache of the entry's field values, filled by LoadFieldValues and cleared by ResetEntry
        /// so a new entry never reuses the previous entry's fields.
        /// </summary>
        private FieldValueCollection _fieldValues;
        private const string GROUP_ID = "LFCEntryToken_";
        /// <summary>
        /// The field prefix begins with the system prefix, so field token names also start with
        /// GROUP_ID.
        /// </summary>
        private const string FIELD_GROUP_ID = "LFCEntryToken_Field_";

        public SessionEntryTokenResolver()
        {
        }
        /// <summary>
        /// Get current group id
        /// </summary>
        public string GetGroupId()
        {
            return GROUP_ID;
        }

        /// <summary>
        /// Get current group id for fields
        /// </summary>
        public string GetFieldGroupId()
        {
            return FIELD_GROUP_ID;
        }
        /// <summary>
        /// Reset the context to the new entry 
        /// </summary>
        /// <param name="entry"></param>
        public void ResetEntry(EntryInfo entry)
        {
            _entryInfo = entry;
            // Clearing the cache makes the next field lookup read from the new entry.
            _fieldValues = null;
        }
        /// <summary>
        /// Get EntryInfo's properties
        /// </summary>
        public ICollection<LFCTokenValue> GetSystemTokens()
        {
            List<LFCTokenValue> columnValues = new List<LFCTokenValue>();
            // Each enum name is parsed back to its value and also serves as the token suffix, e.g.
            // Name gives %(LFCEntryToken_Name). A member without a case in GetSystemToken makes
            // this method throw NotSupportedException.
            string[] types = Enum.GetNames(typeof(LFCEntryTokenType));
            foreach (string strType in types)
            {
                LFCEntryTokenType type = (LFCEntryTokenType)Enum.Parse(typeof(LFCEntryTokenType), strType);
                columnValues.Add(GetSystemToken(type, strType));
            }
            return columnValues;
        }

        /// <summary>
        /// Get fields' values in current entry
        /// </summary>
        public ICollection<LFCTokenValue> GetFieldTokens()
        {
            List<LFCTokenValue> columnValues = new List<LFCTokenValue>();
            // Token order follows FieldNames; GetFieldToken looks each name up again in the same
            // cached collection.
            foreach (string name in LoadFieldValues().FieldNames)
                columnValues.Add(GetFieldToken(name));
            return columnValues;
        }

        /// <summary>
        /// Load FieldValueCollection in lazy mode
        /// </summary>
        /// <returns></returns>
        private FieldValueCollection LoadFieldValues()
        {
            // Only a non-null collection counts as cached, so a null result from GetFieldValues is
            // requested again on the next call.
            if (_fieldValues != null)
                return _fieldValues;
            return _fieldValues = _entryInfo.GetFieldValues();
        }
        /// <summary>
        /// Get current field value's token
        /// </summary>
        private LFCTokenValue GetFieldToken(string name)
        {
            FieldValueCollection fields = LoadFieldValues();

            object val = fields[name];
            // Field names pass through EscapeField before they are embedded in the token name.
            string strName = string.Format("%({0}{1})", FIELD_GROUP_ID, LFCEntryToken.EscapeField(name));

            // Multi-value fields arrive as arrays. Copying into object[] boxes elements of any
            // element type so each can be converted, giving one string per value. A null value is
            // not an array and becomes one empty string.
            if (val != null && val.GetType().IsArray)
            {
                object[] set = new object[((Array)val).Length];
                Array.Copy((Array)val, set, set.Length);
                List<string> list = new List<string>();

                foreach (object obj in set)
                    list.Add(ValueToString(obj));

                return new LFCTokenValue() { Name = strName, Type = GetTokenType(fields.GetFieldType(name)), Value = list };
            }
            return new LFCTokenValue()
            {
                Name = strName,
                Type = GetTokenType(fields.GetFieldType(name)),
                Value = new List<string>() { ValueToString(val) }
            };
        }
        /// <summary>
        /// Get system Token's value in EntryInfo
        /// </summary>
        private LFCTokenValue GetSystemToken(LFCEntryTokenType type, string name)
        {
            // Each case reads one EntryInfo property. Id is typed Integer and goes through
            // ValueToString; the others are typed String and used as they are, including when they
            // are null.
            switch (type)
            {
                case LFCEntryTokenType.Name:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.Name }
                    };
                case LFCEntryTokenType.Id:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.Integer,
                        Value = new List<string>() { ValueToString(_entryInfo.Id) }
                    };
                case LFCEntryTokenType.Creator:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.Creator }
                    };
                case LFCEntryTokenType.Owner:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.Owner }
                    };
                case LFCEntryTokenType.Path:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.Path }
                    };
                case LFCEntryTokenType.Volume:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.VolumeName }
                    };
                case LFCEntryTokenType.Template:
                    return new LFCTokenValue()
                    {
                        Name = string.Format("%({0}{1})", GROUP_ID, name),
                        Type = LFCTokenType.String,
                        Value = new List<string>() { _entryInfo.TemplateName }
                    };
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Convert FieldType to TokenType
        /// </summary>
        private LFCTokenType GetTokenType(FieldType? type)
        {
            // A null field type falls back to String, as does any field type not listed below.
            if (!type.HasValue)
                return LFCTokenType.String;
            switch (type)
            {
                case FieldType.Date:
                    return LFCTokenType.Date;
                case FieldType.DateTime:
                    return LFCTokenType.DateTime;
                case FieldType.LongInteger:
                    return LFCTokenType.Long;
                case FieldType.Number:
                    return LFCTokenType.Number;
                case FieldType.ShortInteger:
                    return LFCTokenType.Integer;
                case FieldType.Time:
                    return LFCTokenType.Time;
                default: return LFCTokenType.String;
            }
        }
        /// <summary>
        /// Convert value to string
        /// </summary>
        private string ValueToString(object value)
        {
            // Null, and any type not listed below, gives an empty string.
            if (value == null)
                return "";
            Type type = value.GetType();
            if (type == typeof(string))
                return (string)value;
            else if (type == typeof(DateTime))
                return ((DateTime)value).ToString(CultureInfo.InvariantCulture);
            else if (type == typeof(TimeOfDay))
            {
                TimeOfDay time = (TimeOfDay)value;
                // Milliseconds are added only when non-zero: 9:05:07 gives 09:05:07, and with 250
                // ms it gives 09:05:07.250.
                if (time.Millisecond == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", time.Hour, time.Minute, time.Second);
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", time.Hour, time.Minute, time.Second, time.Millisecond);
            }
            else if (type == typeof(double))
                return ((double)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(decimal))
                return ((decimal)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(long))
                return ((long)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(uint))
                return ((uint)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(int))
                return ((int)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(ushort))
                return ((ushort)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(short))
                return ((short)value).ToString("g", CultureInfo.InvariantCulture);
            else if (type == typeof(byte[]))
                return Convert.ToBase64String((byte[])value, Base64FormattingOptions.None);
            else
                return "";
        }
    }
}
