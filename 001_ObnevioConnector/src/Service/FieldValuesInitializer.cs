/*
 * Turns the field mappings of a step definition into checked values in a FieldValueCollection,
 * testing each value against its field's type, length, range and constraint before storing it. Run
 * builds the mapping table once per instance through InitializeMetadata.
 * ValidateFieldValueCollection then checks group assign modes and clears multi-value fields that
 * will be replaced, and finally each mapping is resolved through tokens, parsed, checked and
 * written back. Field details come from the OnRetrieveFieldInfo event, so a handler must be
 * attached before Run. Numeric constraints use a small expression language of comparisons joined
 * by NOT, AND, OR, !, & and | with parentheses, which ValidateMaskedNumber reduces to true or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.RepositoryAccess;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Holds per-instance state that is filled on the first Run and reused afterwards: the mapping
    /// table and the cached highest row per group. Field metadata reaches it only through the two
    /// events.
    /// </summary>
    internal class FieldValuesInitializer
    {
        #region Delegates

        /// <summary>
        /// Returns the metadata for one field by name; Run and ValidateFieldValueCollection read
        /// the result without a null check, so a handler must return an object for every mapped
        /// field name.
        /// </summary>
        public delegate LFFieldInfo RetrieveFieldInfoDelegate(string fieldName);

        /// <summary>
        /// Returns the metadata of every field in the template; only consulted when a multi-value
        /// field is mapped with ClearAllValues, to learn whether the template requires that field.
        /// </summary>
        public delegate List<LFFieldInfo> RetrieveTemplateFieldsInfoDelegate();

        #endregion

        #region Class

        /// <summary>
        /// Describes one field as supplied by the event handlers; Run reads its type, multi-value
        /// flag, length, constraint and required flag to decide how each mapped value is checked
        /// and stored.
        /// </summary>
        public class LFFieldInfo
        {
            public string FieldName { get; set; }

            public string LocalizedName { get; set; }

            /// <summary>
            /// Used in every error raised for the field: with LocalizedName "Kunde" and FieldName
            /// "Customer" it reads "Kunde (Customer)", and an empty or null LocalizedName gives
            /// just the field name.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    if (!String.IsNullOrEmpty(LocalizedName))
                    {
                        return String.Format("{0} ({1})", LocalizedName, FieldName);
                    }
                    else
                    {
                        return FieldName;
                    }
                }
            }
            public bool IsMultiValue { get; set; }
            /// <summary>
            /// Raw numeric type code; FieldType below casts it straight to the FieldType enum.
            /// </summary>
            public int Type { get; set; }
            public FieldType FieldType
            {
                get
                {
                    return (FieldType)Type;
                }
            }
            /// <summary>
            /// For numeric fields a comparison expression evaluated by ValidateMaskedNumber; for
            /// string fields a .NET regular expression each non-empty value must match. Null or
            /// empty means no constraint.
            /// </summary>
            public string Constraint { get; set; }

            /// <summary>
            /// Text passed along with FieldValueConstraintViolation when a value fails Constraint.
            /// </summary>
            public string ConstraintError { get; set; }

            /// <summary>
            /// Maximum string length, checked only for string fields; Run treats any negative value
            /// as no limit.
            /// </summary>
            public int Length { get; set; }
            /// <summary>
            /// A required field must end up with at least one non-empty value, or have no mapped
            /// values and a non-empty DefaultValue, otherwise Run throws
            /// RequiredFieldNotConfigured.
            /// </summary>
            public bool IsRequired { get; set; }

            /// <summary>
            /// Only read when a field has no mapped values, to decide whether a required field is
            /// still satisfied; it is never written into the collection here.
            /// </summary>
            public object DefaultValue { get; set; }
        }

        #endregion

        #region NestedClass

        /// <summary>
        /// Holds a decimal string as first + second, an integer part plus a non-negative fractional
        /// part, so CompareTo can order two numbers by comparing the integer parts and then the
        /// fractions without parsing into one floating-point value.
        /// </summary>
        private class Number : IComparable<Number>
        {
            /// <summary>
            /// Integer part, built digit by digit from the characters before the point and negated
            /// for negative numbers.
            /// </summary>
            private long first = 0;
            /// <summary>
            /// Fractional part, always added to first, so for negatives it counts upward from a
            /// more negative integer.
            /// </summary>
            private double second = 0;

            /// <summary>
            /// Only '-', '.' and digits are read; any other character, '+' included, is skipped,
            /// and a '-' anywhere marks the number negative. Example "-2.25": first becomes 2, the
            /// fraction digits add (9-2)*0.1 and (9-5)*0.01 giving 0.74, then the sign step turns
            /// first into -3 and adds the last place value 0.01, so second is 0.75 and -3 + 0.75 =
            /// -2.25.
            /// </summary>
            public Number(string numStr)
            {
                bool isPoint = false;
                bool isNegative = false;
                // Place value of the current fraction digit, divided by ten before each digit:
                // 0.1, then 0.01, and so on.
                double temp = 1;
                for (int i = 0; i < numStr.Length; i++)
                {
                    var c = numStr[i];
                    if (c == '-')
                        isNegative = true;
                    else if (c == '.')
                        isPoint = true;
                    else if (c >= '0' && c <= '9')
                    {
                        if (isPoint)
                        {
                            temp /= 10;
                            // For negatives each fraction digit is stored as its nines' complement
                            // (9 - digit), so adding one final place value afterwards gives one
                            // minus the fraction.
                            if (isNegative)
                                second += (0x39 - c) * temp;
                            else
                                second += (c - 0x30) * temp;
                        }
                        else
                            first = first * 10 + c - 0x30;
                    }
                }

                // A negative with a fraction moves the integer part one further down and leaves
                // second as one minus the original fraction, so first + second still equals the
                // value; without a point only the sign is applied.
                if (isNegative)
                {
                    first = -first;
                    if (isPoint)
                    {
                        first--;
                        second += temp;
                    }
                }
            }

            /// <summary>
            /// Integer parts decide first and fractions only break ties, which orders correctly
            /// because second is never negative and is always added to first.
            /// </summary>
            public int CompareTo(Number other)
            {
                if (first > other.first)
                    return 1;
                else if (first < other.first)
                    return -1;
                else
                {
                    if (second > other.second)
                        return 1;
                    else if (second < other.second)
                        return -1;
                    else
                        return 0;
                }
            }
        }

        #endregion



        #region Fields

        /// <summary>
        /// Shared by all instances; InitializeMetadata logs through it while building the mapping
        /// table.
        /// </summary>
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FieldValuesInitializer");

        /// <summary>
        /// Field name to its configured values and assign mode. Keys are case-insensitive, so
        /// mappings whose names differ only in case merge into one entry. Null until the first Run.
        /// </summary>
        private Dictionary<string, LFMetadataMapping> _fieldMappings;
        /// <summary>
        /// Group id to the highest row number the group already used in the collection; built by
        /// UpdateGroupInfo on the first multi-value update and kept afterwards, since only the
        /// first InitializeMetadata call resets it.
        /// </summary>
        private Dictionary<int, int> _fieldGroupRows;

        #endregion


        #region Events

        /// <summary>
        /// Must have a handler before Run, because it is invoked for every mapping without a null
        /// check.
        /// </summary>
        public event RetrieveFieldInfoDelegate OnRetrieveFieldInfo;
        /// <summary>
        /// Optional; with no handler the template is treated as having no fields, so the required
        /// check for ClearAllValues never throws.
        /// </summary>
        public event RetrieveTemplateFieldsInfoDelegate OnRetrieveTemplateFields;

        #endregion

        #region Public Methods

        /// <summary>
        /// Exposes the live mapping table rather than a copy; it is null until Run has been called
        /// once.
        /// </summary>
        public Dictionary<string, LFMetadataMapping> GetFieldMappings()
        {
            return _fieldMappings;
        }

        /// <summary>
        /// Applies every mapping to fieldValues and returns the collection to use afterwards, which
        /// is a new one when fieldValues is null. The first field whose values break a rule raises
        /// LFCServiceException, and fields handled before it stay updated. keepMultipleFieldValues
        /// is passed on as the flag that keeps empty values for ungrouped multi-value fields.
        /// </summary>
        public FieldValueCollection Run(FlowContext context, TokenUtility tokenUtility, LFCStepDef workerDef, FieldValueCollection fieldValues, Dictionary<string, int> groupsInTemplate, bool keepMultipleFieldValues = false)
        {
            // Builds the mappings only on the first call per instance; later calls reuse them even
            // when a different workerDef is passed.
            InitializeMetadata(workerDef);

            if (fieldValues == null) fieldValues = new FieldValueCollection();

            // Runs before any value is written, so group mode conflicts are raised first and
            // replaced multi-value fields start empty.
            fieldValues = ValidateFieldValueCollection(fieldValues, groupsInTemplate);

            // Loaded at most once per Run, and only when a ClearAllValues mapping on a multi-value
            // field needs it.
            List<LFFieldInfo> templateFields = null;
            foreach (var fm in _fieldMappings)
            {

                var fieldInfo = OnRetrieveFieldInfo(fm.Key);
                // ClearAllValues on a multi-value field ignores the configured values and stores a
                // single empty string; a field the template marks as required cannot be cleared
                // and raises RequiredFieldNotConfigured.
                if (fieldInfo.IsMultiValue && fm.Value.AssignFieldValueMode == AssignFieldValueMode.ClearAllValues)
                {
                    if (templateFields == null)
                    {
                        if (OnRetrieveTemplateFields != null)
                        {
                            templateFields = OnRetrieveTemplateFields();
                        }
                        else
                        {
                            templateFields = new List<LFFieldInfo>();
                        }
                    }
                    // Case-insensitive match, in line with the case-insensitive mapping keys.
                    var templateField = templateFields.Find(r => String.Compare(r.FieldName, fm.Key, true) == 0);
                    if (templateField != null && templateField.IsRequired)
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.RequiredFieldNotConfigured, fieldInfo.DisplayName);
                    }

                    if (fieldValues.ContainsField(fm.Key))
                    {
                        fieldValues.Remove(fm.Key);
                        fieldValues.Add(fm.Key, "");
                    }
                    else
                    {
                        fieldValues.Add(fm.Key, "");
                    }
                    continue;
                }

                // Mapped values are handled one by one; each may expand into several values when
                // it names a multi-value token, and all results gather in values before the field
                // is written once.
                if (fm.Value.FieldValue != null && fm.Value.FieldValue.Count > 0)
                {
                    var values = new List<object>();

                    for (int z = 0; z < fm.Value.FieldValue.Count; z++)
                    {
                        string v = fm.Value.FieldValue[z];
                        LFCTokenValue tokenValue;
                        // A value found as a token in the context takes that token's values and
                        // type; anything else is treated as text with embedded tokens substituted
                        // and becomes a single value.
                        if (!context.TryGetToken(v, out tokenValue))
                        {
                            var newValue = tokenUtility.SubstituteTokens(v, true);
                            tokenValue = new LFCTokenValue();
                            tokenValue.Value = new List<string>()
                            {
                                newValue
                            };
                        }

                        // Numeric constraints are checked on the raw strings before parsing;
                        // values that still contain a token or are empty are skipped, and the
                        // first failing value raises FieldValueConstraintViolation with the
                        // field's ConstraintError.
                        if (fieldInfo.FieldType == FieldType.Long || fieldInfo.FieldType == FieldType.Double || fieldInfo.FieldType == FieldType.Integer)
                        {
                            if (!string.IsNullOrEmpty(fieldInfo.Constraint))
                            {
                                foreach (var x in tokenValue.Value)
                                {
                                    if (tokenUtility.ContainsToken(x)) continue;
                                    if (IsEmptyValue(x)) continue;
                                    if (!ValidateMaskedNumber(fieldInfo.Constraint, x))
                                        throw new LFCServiceException(CALDADORServiceErrorCode.FieldValueConstraintViolation, fieldInfo.DisplayName, fieldInfo.ConstraintError);
                                }
                            }
                        }

                        // Forces the token's type to match the field type so ParseRawValues parses
                        // the text accordingly. Pattern is cleared only when the type is changed,
                        // so a token already of the right type keeps its pattern. Currency fields
                        // are rejected outright, and every other type is parsed as a string
                        // without touching Pattern.
                        if (fieldInfo.FieldType == FieldType.Timestamp)
                        {
                            if (tokenValue.Type != LFCTokenType.DateTime)
                            {
                                tokenValue.Type = LFCTokenType.DateTime;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Date)
                        {
                            if (tokenValue.Type != LFCTokenType.Date)
                            {
                                tokenValue.Type = LFCTokenType.Date;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Long)
                        {
                            if (tokenValue.Type != LFCTokenType.Long)
                            {
                                tokenValue.Type = LFCTokenType.Long;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Double)
                        {
                            if (tokenValue.Type != LFCTokenType.Number)
                            {
                                tokenValue.Type = LFCTokenType.Number;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Integer)
                        {
                            if (tokenValue.Type != LFCTokenType.Integer)
                            {
                                tokenValue.Type = LFCTokenType.Integer;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Time)
                        {
                            if (tokenValue.Type != LFCTokenType.Time)
                            {
                                tokenValue.Type = LFCTokenType.Time;
                                tokenValue.Pattern = null;
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Currency)
                        {
                            throw new LFCServiceException(CALDADORServiceErrorCode.InvalidFieldValue, fieldInfo.DisplayName);
                        }
                        else
                        {
                            tokenValue.Type = LFCTokenType.String;
                        }

                        List<object> tmpvalue = null;
                        try
                        {
                            // Parse failures are reported as InvalidFieldValue naming the field;
                            // other service errors pass through unchanged.
                            tmpvalue = tokenUtility.ParseRawValues(tokenValue);
                        }
                        catch (LFCServiceException e)
                        {
                            if (e.ErrorCode == CALDADORServiceErrorCode.FailParseTokenValue)
                                throw new LFCServiceException(CALDADORServiceErrorCode.InvalidFieldValue, e, fieldInfo.DisplayName);
                            else
                                throw;
                        }
                        // String checks run on parsed values: values containing a token are
                        // skipped entirely, length is checked even for empty strings, and only
                        // non-empty values are matched against the Constraint regex. Example:
                        // Length 5 with value "abcdef" raises TooLongFieldValue.
                        if (fieldInfo.FieldType == FieldType.String)
                        {
                            int len = fieldInfo.Length >= 0 ? fieldInfo.Length : int.MaxValue;
                            Regex r = null;
                            if (!string.IsNullOrEmpty(fieldInfo.Constraint))
                                r = new Regex(fieldInfo.Constraint);
                            foreach (string x in tmpvalue)
                            {
                                if (tokenUtility.ContainsToken(x)) continue;

                                if (x.Length > len)
                                    throw new LFCServiceException(CALDADORServiceErrorCode.TooLongFieldValue, fieldInfo.DisplayName);

                                if (IsEmptyValue(x)) continue;
                                if (r != null)
                                {
                                    if (!r.IsMatch(x))
                                    {
                                        throw new LFCServiceException(CALDADORServiceErrorCode.FieldValueConstraintViolation, fieldInfo.DisplayName, fieldInfo.ConstraintError);

                                    }
                                }
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Long)
                        {
                            // Values still held as strings, and empty ones, are not range-checked;
                            // other values must lie within 0 to 3999999999 inclusive, so -1 or
                            // 4000000000 raise InvalidFieldValue.
                            foreach (var x in tmpvalue)
                            {
                                if (x is string) continue;
                                if (IsEmptyValue(x)) continue;
                                if ((long)x < 0L || (long)x > 3999999999L)
                                    throw new LFCServiceException(CALDADORServiceErrorCode.InvalidFieldValue, fieldInfo.DisplayName);
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Integer)
                        {
                            // Same rule for Integer fields with the range 0 to 64999 inclusive;
                            // 65000 fails.
                            foreach (var x in tmpvalue)
                            {
                                if (x is string) continue;
                                if (IsEmptyValue(x)) continue;
                                if ((int)x < 0 || (int)x > 64999)
                                    throw new LFCServiceException(CALDADORServiceErrorCode.InvalidFieldValue, fieldInfo.DisplayName);
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Date || fieldInfo.FieldType == FieldType.Timestamp)
                        {
                            // Parsed DateTime items are turned back into text with the "r" (RFC
                            // 1123) pattern in the invariant culture; null and non-DateTime items
                            // stay as they are.
                            for (int m = 0; m < tmpvalue.Count; m++)
                            {
                                var item = tmpvalue[m];
                                if (item == null) continue;
                                if (item.GetType() == typeof(DateTime))
                                {
                                    tmpvalue[m] = ((DateTime)item).ToString("r", CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        else if (fieldInfo.FieldType == FieldType.Time)
                        {
                            // TimeOfDay items become zero-padded "HH:mm:ss" text, with ".fff"
                            // added only when milliseconds are non-zero: 9:05:03 gives "09:05:03",
                            // and with 40 ms "09:05:03.040".
                            for (int v1 = 0; v1 < tmpvalue.Count; v1++)
                            {
                                var item = tmpvalue[v1];
                                if (item == null) continue;
                                if (item.GetType() == typeof(TimeOfDay))
                                {
                                    var d = (TimeOfDay)item;
                                    if (d.Millisecond == 0)
                                        tmpvalue[v1] = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", d.Hour, d.Minute, d.Second);
                                    else
                                        tmpvalue[v1] = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", d.Hour, d.Minute, d.Second, d.Millisecond);
                                }
                            }
                        }
                        values.AddRange(tmpvalue);
                    }

                    // A required single-value field drops empty values here, so a mapping that
                    // yields only empty text is caught by the count check below.
                    if (fieldInfo.IsRequired && !fieldInfo.IsMultiValue)
                    {
                        values.RemoveAll(r => IsEmptyValue(r));
                    }

                    // No values is an error only for required fields; for an optional field
                    // nothing is written.
                    if (values.Count == 0)
                    {
                        if (fieldInfo.IsRequired)
                            throw new LFCServiceException(CALDADORServiceErrorCode.RequiredFieldNotConfigured, fieldInfo.DisplayName);
                    }
                    else if (values.Count == 1)
                    {
                        // A single value for a multi-value field still goes through the group and
                        // row logic; for a single-value field it replaces whatever the collection
                        // held.
                        if (fieldInfo.IsMultiValue)
                        {
                            fieldValues = UpdateFieldValueCollectionForMultipleFields(fieldValues, fm.Key,
                                        values,
                                        groupsInTemplate,
                                        fieldInfo.IsRequired,
                                        fm.Value.AssignFieldValueMode == AssignFieldValueMode.AppendToExistingValues,
                                        keepMultipleFieldValues,
                                        fieldInfo);
                        }
                        else
                        {
                            if (fieldValues.ContainsField(fm.Key))
                                fieldValues.Remove(fm.Key);
                            fieldValues.Add(fm.Key, values.First());
                        }
                    }
                    else
                    {
                        // Several values are allowed only for multi-value fields; otherwise
                        // TooMuchFieldValue is raised.
                        if (!fieldInfo.IsMultiValue)
                            throw new LFCServiceException(CALDADORServiceErrorCode.TooMuchFieldValue, fieldInfo.DisplayName);

                        fieldValues = UpdateFieldValueCollectionForMultipleFields(fieldValues, fm.Key,
                                    values,
                                    groupsInTemplate,
                                    fieldInfo.IsRequired,
                                    fm.Value.AssignFieldValueMode == AssignFieldValueMode.AppendToExistingValues,
                                    keepMultipleFieldValues,
                                    fieldInfo);
                    }
                }
                else
                {
                    // With no configured values, a required field passes only if its DefaultValue
                    // is neither null nor the empty string.
                    if (fieldInfo.IsRequired && IsEmptyValue(fieldInfo.DefaultValue))
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.RequiredFieldNotConfigured, fieldInfo.DisplayName);
                    }
                }
            }

            return fieldValues;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Checks group rules for multi-value mappings and prepares the collection. Every
        /// multi-value field in one template group must use the same assign mode, and existing
        /// values of multi-value fields are removed unless the mapping appends. Example: fields A
        /// and B in group 2 mapped with Replace and Append raise FieldInvalidGroupAssignMode with
        /// "2".
        /// </summary>
        private FieldValueCollection ValidateFieldValueCollection(FieldValueCollection fieldValues, Dictionary<string, int> groupsInTemplate)
        {
            var modeMapping = new Dictionary<int, int>();
            foreach (var pair in _fieldMappings)
            {
                var fieldInfo = OnRetrieveFieldInfo(pair.Key);
                if (fieldInfo.IsMultiValue)
                {
                    // Group id 0 means the field is in no group, so it takes no part in the mode
                    // check.
                    int groupId = GetGroupId(pair.Key, groupsInTemplate);
                    if (groupId != 0)
                    {
                        if (modeMapping.ContainsKey(groupId))
                        {
                            // Modes are compared as integers; the first mapped field of a group
                            // fixes the mode for the rest.
                            if ((int)pair.Value.AssignFieldValueMode != modeMapping[groupId])
                            {
                                throw new LFCServiceException(CALDADORServiceErrorCode.FieldInvalidGroupAssignMode, groupId.ToString());
                            }
                        }
                        else
                        {
                            modeMapping[groupId] = (int)pair.Value.AssignFieldValueMode;
                        }
                    }

                    if (fieldValues.ContainsField(pair.Key) && pair.Value.AssignFieldValueMode != AssignFieldValueMode.AppendToExistingValues)
                    {
                        fieldValues.Remove(pair.Key);
                    }
                }
            }

            // Every template field belonging to a group that has a mapped multi-value field must
            // be mapped too; otherwise FieldGroupInvalidConfigure names the unmapped field.
            if (modeMapping.Count > 0 && groupsInTemplate != null)
            {
                //check that if a field has paired its own group mode with the others
                foreach (var pair in groupsInTemplate)
                {
                    if (modeMapping.ContainsKey(pair.Value) && !_fieldMappings.ContainsKey(pair.Key))
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.FieldGroupInvalidConfigure, pair.Key);
                    }
                }
            }
            return fieldValues;
        }

        /// <summary>
        /// Returns the field's template group id, or 0 when the field is not in groupsInTemplate.
        /// </summary>
        private int GetGroupId(string fieldName, Dictionary<string, int> groupsInTemplate)
        {
            int groupId = 0;
            if (groupsInTemplate.ContainsKey(fieldName))
            {
                groupId = groupsInTemplate[fieldName];
            }
            return groupId;
        }

        /// <summary>
        /// Writes values for a multi-value field. Outside a group the values are appended, with
        /// empty ones dropped unless keepEmptyValues is set. Inside a group each value gets a row
        /// number after the highest row the group already used, and the field's rows are then
        /// stored with SetFieldRowNumbers.
        /// </summary>
        private FieldValueCollection UpdateFieldValueCollectionForMultipleFields(
            FieldValueCollection fieldValues, string fieldName, List<object> values,
            Dictionary<string, int> groupsInTemplate,
            bool isRequired,
            bool isAppend,
            bool keepEmptyValues, // keep emtpy strings in the array
            LFFieldInfo fieldInfo)
        {
            // Group maxima come from the collection as it stands at the first multi-value update
            // and are never raised after writing, so every field of a group starts numbering from
            // the same row and a group's new values share rows.
            if (_fieldGroupRows == null)
            {
                UpdateGroupInfo(fieldValues, groupsInTemplate);
            }

            if (groupsInTemplate.ContainsKey(fieldName))
            {
                // Highest row already used by this field's group; new rows start just after it.
                var maxRowNumber = _fieldGroupRows[groupsInTemplate[fieldName]];

                //group
                var min = 1;
                // Existing row numbers of this field; positive ones are kept so earlier rows stay
                // assigned.
                var rowNumbers = fieldValues.GetFieldRowNumbers(fieldName);
                var rowNumberToSet = new List<int>();
                if (rowNumbers != null)
                {
                    foreach (var rowNumber in rowNumbers)
                    {
                        if (rowNumber > 0)
                        {
                            rowNumberToSet.Add(rowNumber);
                        }
                    }
                    // Moves the start past the group's used rows: with maxRowNumber 3, min goes
                    // from 1 to 4; with maxRowNumber 0 it stays 1.
                    if (min <= maxRowNumber)
                    {
                        min = maxRowNumber + min;
                    }

                    // A single row number 0 marks existing values that have no row yet; they get
                    // fresh rows first, one for a non-empty string or one per element of an array.
                    // Example: maxRowNumber 3 and an existing array of two items take rows 4 and
                    // 5, so new values start at 6.
                    if (rowNumbers.Count == 1 && rowNumbers[0] == 0)
                    {
                        if (fieldValues[fieldName] is string)
                        {
                            string v = (string)fieldValues[fieldName];
                            if (!string.IsNullOrEmpty(v))
                            {
                                rowNumberToSet.Add(min);
                                min++;
                            }
                        }
                        else if (fieldValues[fieldName] is object[])
                        {
                            var v = (object[])fieldValues[fieldName];
                            if (v.Length != 0)
                            {
                                for (int i = 0; i < v.Length; i++)
                                {
                                    rowNumberToSet.Add(min);
                                    min++;
                                }
                            }
                        }
                    }
                }

                // Repeats the adjustment for a field with no row numbers at all; after the first
                // adjustment min already exceeds maxRowNumber, so it changes nothing then.
                if (min <= maxRowNumber)
                {
                    min = maxRowNumber + min;
                }


                // Each new value uses up a row number even when empty, but only non-empty values
                // record their row, so values "x", "" and "y" starting at row 4 record rows 4 and
                // 6. A required field with a null or empty value raises
                // RequiredFieldNotConfigured.
                foreach (var v in values)
                {
                    rowNumberToSet = rowNumberToSet.Where(t => t > 0).ToList();

                    if (isRequired && (v == null || v == ""))
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.RequiredFieldNotConfigured, fieldInfo.DisplayName);
                    }
                    if (v != null && v != "")
                    {
                        rowNumberToSet.Add(min);
                    }
                    min++;
                }

                // Empty values are dropped before writing; if nothing remains the field gets a
                // single empty string, otherwise the values replace the old ones unless the
                // mapping appends.
                values = values.Where(t => !IsEmptyValue(t)).ToList();

                if (values == null || values.Count == 0)
                {
                    fieldValues.Add(fieldName, "");
                }
                else
                {
                    if (!isAppend)
                    {
                        fieldValues.Remove(fieldName);
                    }
                    fieldValues.AppendValues(fieldName, values.ToArray());
                }
                // Row numbers are stored in both cases, including when only an empty string was
                // written.
                fieldValues.SetFieldRowNumbers((fieldName), rowNumberToSet);
            }
            else
            {
                // Ungrouped fields get no row numbers. Existing values were already removed by
                // ValidateFieldValueCollection unless the mapping appends, so AppendValues either
                // adds to the field or refills it; a required field left with no values raises
                // RequiredFieldNotConfigured.
                if (!keepEmptyValues)
                {
                    values.RemoveAll(r => IsEmptyValue(r));
                }
                if (isRequired && values.Count == 0)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.RequiredFieldNotConfigured, fieldInfo.DisplayName);
                }
                if (values == null || values.Count == 0)
                {
                    fieldValues.Add(fieldName, "");
                }
                else
                {
                    fieldValues.AppendValues(fieldName, values.ToArray());
                }
            }
            return fieldValues;
        }
        /// <summary>
        /// Builds _fieldGroupRows from the current collection: each grouped field's row numbers
        /// must be present and distinct, and its highest row raises its group's maximum. Groups
        /// with no field in the collection get 0, so their rows start at 1. Example: group 1 fields
        /// with rows {1, 2} and {3} give 3.
        /// </summary>
        private void UpdateGroupInfo(FieldValueCollection fieldValues, Dictionary<string, int> groupsInTemplate)
        {
            _fieldGroupRows = new Dictionary<int, int>();
            foreach (var f in fieldValues.FieldNames)
            {
                if (groupsInTemplate.ContainsKey(f))
                {
                    var lastId = fieldValues.GetFieldRowNumbers(f);
                    var groupId = groupsInTemplate[f];
                    if (!IsValidRowNumber(lastId))
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.FieldInvalidGroupRow, f);
                    }
                    // Sorted so Last() is the field's highest row.
                    lastId.Sort();
                    var lastIdNumber = lastId.Last();
                    if (_fieldGroupRows.ContainsKey(groupId))
                    {
                        if (_fieldGroupRows[groupId] < lastIdNumber)
                        {
                            _fieldGroupRows[groupId] = lastIdNumber;
                        }
                    }
                    else
                    {
                        _fieldGroupRows[groupId] = lastIdNumber;
                    }
                }
            }

            foreach (var groupId in groupsInTemplate.Values)
            {
                if (!_fieldGroupRows.ContainsKey(groupId))
                {
                    _fieldGroupRows[groupId] = 0;
                }
            }
        }

        /// <summary>
        /// A row list is valid when it exists and repeats no number.
        /// </summary>
        private bool IsValidRowNumber(List<int> rows)
        {
            return rows != null && rows.Distinct().Count() == rows.Count();
        }

        /// <summary>
        /// Set once the mapping table is built and never reset, so the table is built at most once
        /// per instance.
        /// </summary>
        bool _metadataInitialized = false;
        /// <summary>
        /// Builds _fieldMappings from the step definition's elements named LFFieldMapping, reading
        /// field name, value and assign mode from their attributes. A repeated name adds its value
        /// to the same entry, so one field can receive several values, and a later element's mode
        /// replaces the stored one unless it is AppendToExistingValues. Mappings with an empty name
        /// are logged and skipped.
        /// </summary>
        private void InitializeMetadata(LFCStepDef workerDef)
        {
            if (_metadataInitialized)
                return;
            log.Info("initialize the metadata mapping");
            _fieldMappings = new Dictionary<string, LFMetadataMapping>(StringComparer.InvariantCultureIgnoreCase);
            _fieldGroupRows = null;

            foreach (var elDef in workerDef.Elements)
            {
                // Default for each element when the mode attribute is absent or not an integer.
                AssignFieldValueMode mode = AssignFieldValueMode.ReplaceExistingValues;
                if (elDef.Name == BuiltInConstant.LFFieldMapping)
                {

                    string name = null;
                    string value = null;
                    foreach (var a in elDef.Attributes)
                    {
                        if (a.Name == BuiltInConstant.LFFieldName)
                            name = a.Value;
                        else if (a.Name == BuiltInConstant.LFFieldValue)
                            value = a.Value;
                        else if (a.Name == BuiltInConstant.AssignFieldValueMode)
                        {
                            // Any parsed integer is cast to the enum, including values it does not
                            // define.
                            if (int.TryParse(a.Value, out int x))
                                mode = (AssignFieldValueMode)x;
                        }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (_fieldMappings.ContainsKey(name))
                        {
                            _fieldMappings[name].FieldValue.Add(value);
                            if (mode != AssignFieldValueMode.AppendToExistingValues)
                                _fieldMappings[name].AssignFieldValueMode = mode;
                        }
                        else
                        {
                            LFMetadataMapping mapping = new LFMetadataMapping();
                            mapping.FieldName = name;
                            mapping.FieldValue = new List<string>();
                            mapping.FieldValue.Add(value);
                            mapping.AssignFieldValueMode = mode;
                            _fieldMappings.Add(name, mapping);
                        }
                    }
                    else
                        log.InfoFormat("the field name of the mapping is empty");
                }
            }
            log.InfoFormat("there are {0} field mappings", _fieldMappings.Count);
            _metadataInitialized = true;
        }

        /// <summary>
        /// Only null and the empty string count as empty; whitespace and zero are values.
        /// </summary>
        private bool IsEmptyValue(object value)
        {
            return value == null || (value is string && (string)value == "");
        }

        /// <summary>
        /// Returns the index of the first character of source that is not in notAnyOf, or -1 when
        /// every character is in the set, an empty source included.
        /// </summary>
        static int IndexOfNotAny(string source, char[] notAnyOf)
        {
            var allowed = new string(notAnyOf);

            for (int i = 0; i < source.Length; i++)
            {
                if (allowed.IndexOf(source[i]) == -1) return i;
            }
            return -1;
        }

        /// <summary>
        /// Characters that may form a numeric literal in a constraint; a comparison operator
        /// borders each literal.
        /// </summary>
        static char[] DigitalChars = "0123456789+-.".ToCharArray();
        /// <summary>
        /// T, D and R mark the last letters of NOT, AND and OR; each is accepted only as part of
        /// that word.
        /// </summary>
        static char[] TChars = "Tt".ToCharArray();
        static char[] DChars = "Dd".ToCharArray();
        static char[] RChars = "Rr".ToCharArray();

        /// <summary>
        /// Evaluates a constraint without parentheses against number by rewriting it into '@' for
        /// true and '#' for false. First each comparison between a literal and the value becomes
        /// one mark; then NOT and ! invert a mark, AND and &amp; join two, OR and | join two, each
        /// pass left to right, which gives NOT the highest precedence and OR the lowest. An empty
        /// constraint is true; otherwise the result is true only when a single '@' remains.
        /// </summary>
        private static bool ValidateRegexWithoutPTandSpace(string number, string regex)
        {
            regex = regex.Replace(" ", "");

            if (string.IsNullOrEmpty(regex))
                return true;
            // Each pass replaces one literal and its operator with a mark, so the loop ends when
            // no digit, sign or point is left. A literal with its operator after it compares as
            // literal op value, one with the operator before it as value op literal.
            for (int i = regex.IndexOfAny(DigitalChars); i >= 0; i = regex.IndexOfAny(DigitalChars))
            {
                string subexpression = string.Empty;
                string compstr = string.Empty;
                // A literal at the start needs its operator right after it: "5<=" holds when 5 <=
                // number. A constraint that is only a literal has no operator and returns false.
                if (i == 0)
                {
                    int j = IndexOfNotAny(regex, DigitalChars);

                    if (j < 0)
                        return false;

                    string constnum = regex.Substring(0, j);
                    string tmpstr = regex.Substring(j, regex.Length - j);

                    // Substring throws when tmpstr is shorter than needed; the placeholders "a"
                    // and "aa" then match no operator.
                    try
                    {
                        subexpression = tmpstr.Substring(0, 1);
                    }
                    catch
                    {
                        subexpression = "a";
                    }
                    try
                    {
                        compstr = tmpstr.Substring(0, 2);
                    }
                    catch
                    {
                        compstr = "aa";
                    }

                    // Two-character operators are tested before one-character ones, so "<=" is not
                    // read as "<".
                    if (compstr.CompareTo("<=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) <= 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (compstr.CompareTo("<>") == 0)
                    {
                        constnum = CompareNumber(constnum, number) != 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (compstr.CompareTo(">=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) >= 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (subexpression.CompareTo("<") == 0)
                    {
                        constnum = CompareNumber(constnum, number) < 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else if (subexpression.CompareTo("=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) == 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else if (subexpression.CompareTo(">") == 0)
                    {
                        constnum = CompareNumber(constnum, number) > 0 ? "@" : "#";
                        regex = constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else
                        return false;
                }
                else
                {
                    //compare since one before the number
                    string frontstr = regex.Substring(0, i);
                    // frontstr holds the marks and operators already seen; the literal runs to the
                    // next non-numeric character or to the end.
                    string tmpstr = regex.Substring(i, regex.Length - i);
                    string constnum = string.Empty;
                    int j = IndexOfNotAny(tmpstr, DigitalChars);
                    if (j < 0)
                    {
                        constnum = tmpstr;
                        tmpstr = string.Empty;
                    }
                    else
                    {
                        constnum = tmpstr.Substring(0, j);
                        tmpstr = tmpstr.Substring(j, tmpstr.Length - j);
                    }

                    try
                    {
                        subexpression = tmpstr.Substring(0, 1);
                    }
                    catch
                    {
                        subexpression = "a";
                    }
                    try
                    {
                        compstr = tmpstr.Substring(0, 2);
                    }
                    catch
                    {
                        compstr = "aa";
                    }


                    if (compstr.CompareTo("<=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) <= 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (compstr.CompareTo("<>") == 0)
                    {
                        constnum = CompareNumber(constnum, number) != 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (compstr.CompareTo(">=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) >= 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(2, tmpstr.Length - 2);
                    }
                    else if (subexpression.CompareTo("<") == 0)
                    {
                        constnum = CompareNumber(constnum, number) < 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else if (subexpression.CompareTo("=") == 0)
                    {
                        constnum = CompareNumber(constnum, number) == 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else if (subexpression.CompareTo(">") == 0)
                    {
                        constnum = CompareNumber(constnum, number) > 0 ? "@" : "#";
                        regex = frontstr + constnum + tmpstr.Substring(1, tmpstr.Length - 1);
                    }
                    else
                    {
                        //compare since after the number
                        string beforestr = string.Empty;
                        // The operator is taken from just before the literal: two characters when
                        // the one two places back is '<' or '>', as in "<=", ">=" or "<>",
                        // otherwise one. Example ">=0&<=100" with number 50: ">=0" becomes '@',
                        // then "<=100" becomes '@', leaving "@&@".
                        if (i > 1)
                        {
                            if (frontstr[i - 2] == '<' || frontstr[i - 2] == '>')
                            {
                                beforestr = frontstr.Substring(frontstr.Length - 2, 2);
                                frontstr = frontstr.Substring(0, frontstr.Length - 2);
                            }
                            else
                            {
                                beforestr = frontstr.Substring(frontstr.Length - 1, 1);
                                frontstr = frontstr.Substring(0, frontstr.Length - 1);
                            }
                        }
                        else
                        {
                            beforestr = frontstr;
                            frontstr = string.Empty;
                        }

                        try
                        {
                            subexpression = beforestr.Substring(0, 1);
                        }
                        catch
                        {
                            subexpression = "a";
                        }
                        try
                        {
                            compstr = beforestr.Substring(0, 2);
                        }
                        catch
                        {
                            compstr = "aa";
                        }


                        // Here the value is on the left, so CompareNumber(number, constnum) is
                        // used: "<10" holds when number < 10.
                        if (compstr.CompareTo("<=") == 0)
                        {
                            constnum = CompareNumber(number, constnum) <= 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else if (compstr.CompareTo("<>") == 0)
                        {
                            constnum = CompareNumber(number, constnum) != 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else if (compstr.CompareTo(">=") == 0)
                        {
                            constnum = CompareNumber(number, constnum) >= 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else if (subexpression.CompareTo("<") == 0)
                        {
                            constnum = CompareNumber(number, constnum) < 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else if (subexpression.CompareTo("=") == 0)
                        {
                            constnum = CompareNumber(number, constnum) == 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else if (subexpression.CompareTo(">") == 0)
                        {
                            constnum = CompareNumber(number, constnum) > 0 ? "@" : "#";
                            regex = frontstr + constnum + tmpstr;
                        }
                        else
                            return false;
                    }
                }
            }

            // NOT must be followed by a mark and is replaced by its inverse, so "NOT#" becomes
            // "@"; a T that does not end NOT, or a NOT at the end, returns false.
            for (int i = regex.IndexOfAny(TChars); i >= 0; i = regex.IndexOfAny(TChars))
            {
                if ((i - 2 >= 0) && (i != regex.Length - 1) && ((regex[i - 2] == 'N') || (regex[i - 2] == 'n')) && ((regex[i - 1] == 'O') || (regex[i - 1] == 'o')))
                {
                    string goal;
                    switch (regex[i + 1])
                    {
                        case '@':
                            goal = "#";
                            break;
                        case '#':
                            goal = "@";
                            break;
                        default:
                            return false;
                    }

                    regex = regex.Substring(0, i - 2) + goal + regex.Substring(i + 2, regex.Length - i - 2);
                }
                else
                    return false;
            }

            // '!' is the symbolic NOT: "!@" becomes "#", and a '!' at the end or before anything
            // but a mark returns false.
            for (int i = regex.IndexOf('!'); i >= 0; i = regex.IndexOf('!'))
            {
                if (i == regex.Length - 1)
                    return false;

                string goal;
                switch (regex[i + 1])
                {
                    case '@':
                        goal = "#";
                        break;
                    case '#':
                        goal = "@";
                        break;
                    default:
                        return false;
                }

                regex = regex.Substring(0, i) + goal + regex.Substring(i + 2, regex.Length - i - 2);
            }

            // AND needs a mark on both sides and gives '#' if either side is '#': "@AND#" becomes
            // "#". A D outside that pattern returns false.
            for (int i = regex.IndexOfAny(DChars); i >= 0; i = regex.IndexOfAny(DChars))
            {
                if ((i >= 3) && (i != regex.Length - 1) && ((regex[i - 2] == 'A') || (regex[i - 2] == 'a')) && ((regex[i - 1] == 'N') || (regex[i - 1] == 'n')))
                {
                    string goal;
                    switch (regex[i - 3])
                    {
                        case '@':
                            goal = "@";
                            break;
                        case '#':
                            goal = "#";
                            break;
                        default:
                            return false;
                    }
                    switch (regex[i + 1])
                    {
                        case '@':
                            break;
                        case '#':
                            goal = "#";
                            break;
                        default:
                            return false;
                    }
                    regex = regex.Substring(0, i - 3) + goal + regex.Substring(i + 2, regex.Length - i - 2);
                }
                else
                    return false;
            }

            // '&' joins two adjacent marks the same way as AND.
            for (int i = regex.IndexOf('&'); i >= 0; i = regex.IndexOf('&'))
            {
                if (i < 1 || i == regex.Length - 1)
                    return false;
                string goal;
                switch (regex[i - 1])
                {
                    case '@':
                        goal = "@";
                        break;
                    case '#':
                        goal = "#";
                        break;
                    default:
                        return false;
                }
                switch (regex[i + 1])
                {
                    case '@':
                        break;
                    case '#':
                        goal = "#";
                        break;
                    default:
                        return false;
                }
                regex = regex.Substring(0, i - 1) + goal + regex.Substring(i + 2, regex.Length - i - 2);
            }

            // OR needs a mark on both sides and gives '@' if either side is '@': "#OR@" becomes
            // "@". An R outside that pattern returns false.
            for (int i = regex.IndexOfAny(RChars); i >= 0; i = regex.IndexOfAny(RChars))
            {
                if ((i >= 2 && i != regex.Length - 1) && (regex[i - 1] == 'O' || regex[i - 1] == 'o'))
                {
                    string goal;
                    switch (regex[i - 2])
                    {
                        case '@':
                            goal = "@";
                            break;
                        case '#':
                            goal = "#";
                            break;
                        default:
                            return false;
                    }
                    switch (regex[i + 1])
                    {
                        case '@':
                            goal = "@";
                            break;
                        case '#':
                            break;
                        default:
                            return false;
                    }
                    regex = regex.Substring(0, i - 2) + goal + regex.Substring(i + 2, regex.Length - i - 2);
                }
                else
                    return false;
            }

            // '|' joins two adjacent marks the same way as OR.
            for (int i = regex.IndexOf('|'); i >= 0; i = regex.IndexOf('|'))
            {
                if (i < 1 || i == regex.Length - 1)
                    return false;
                string goal;
                switch (regex[i - 1])
                {
                    case '@':
                        goal = "@";
                        break;
                    case '#':
                        goal = "#";
                        break;
                    default:
                        return false;
                }
                switch (regex[i + 1])
                {
                    case '@':
                        goal = "@";
                        break;
                    case '#':
                        break;
                    default:
                        return false;
                }
                regex = regex.Substring(0, i - 1) + goal + regex.Substring(i + 2, regex.Length - i - 2);
            }

            // Anything left besides a single mark, such as an operator without an operand, makes
            // the constraint fail.
            if (regex.Length != 1)
                return false;
            return regex[0] == '@';
        }

        /// <summary>
        /// Resolves parentheses from the inside out: each first ')' found, with the nearest '('
        /// before it, encloses an innermost group, which is evaluated and replaced by its mark.
        /// Example "(&gt;=0&amp;&lt;10)|=100" with value 5 becomes "@|=100", then "@|#", then true.
        /// A ')' with no '(' before it returns false.
        /// </summary>
        private static bool ValidateMaskedNumber(string regex, string value)
        {
            for (int p = regex.IndexOf(')'); p >= 0; p = regex.IndexOf(')'))
            {
                string tmpstr = regex.Substring(0, p);
                string parr2 = regex.Substring(p + 1, regex.Length - p - 1);
                int k = tmpstr.LastIndexOf('(');
                if (k < 0)
                    return false;
                string parr1 = tmpstr.Substring(k + 1, p - k - 1);
                tmpstr = tmpstr.Substring(0, k);
                // The inner text goes through ValidateRegexWithoutPTandSpace in full, so spaces
                // inside parentheses are removed there as well.
                string ret = ValidateRegexWithoutPTandSpace(value, parr1) ? "@" : "#";
                regex = tmpstr + ret + parr2;
            }

            return ValidateRegexWithoutPTandSpace(value, regex);
        }

        /// <summary>
        /// Compares two decimal strings through Number: negative when left is smaller, 0 when
        /// equal, positive when larger. Example: "2.5" against "10" compares integer parts 2 and 10
        /// and gives -1.
        /// </summary>
        private static int CompareNumber(string left, string right)
        {
            var n1 = new Number(left);
            var n2 = new Number(right);
            return n1.CompareTo(n2);
        }
        #endregion
    }
}
