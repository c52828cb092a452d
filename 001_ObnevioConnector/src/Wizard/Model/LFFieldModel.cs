/*
 * Holds one field's definition as values fixed by a constructor, plus a settable LocalizedName
 * that DisplayName prefers over Name. The two constructors fill different subsets of the fields,
 * so callers choose between recording whether the field is required and recording its formatting
 * details.
 */
namespace Obnevio.Connector.Wizard.Model
{
    class LFFieldModel
    {
        private string _name;
        private string _defaultValue;
        /// <summary>
        /// Kept as a plain number. Nothing in this class gives meaning to its values.
        /// </summary>
        private int _type;
        private bool _isMulti;
        private int _format;
        private string _formatPattern;
        private string _currency;
        private bool _isRequired;

        /// <summary>
        /// With this constructor, Format stays 0 and FormatPattern and Currency stay null.
        /// </summary>
        public LFFieldModel(string name, string defaultValue, int type, bool isMulti, bool isRequired)
        {
            _name = name;
            _defaultValue = defaultValue;
            _type = type;
            _isMulti = isMulti;
            _isRequired = isRequired;
        }
        /// <summary>
        /// IsRequired is never set by this constructor, so fields built this way always report
        /// false.
        /// </summary>
        public LFFieldModel(string name, string defaultValue, int type, bool isMulti, int format, string formatPattern, string currency)
        {
            _name = name;
            _defaultValue = defaultValue;
            _type = type;
            _isMulti = isMulti;
            _format = format;
            _formatPattern = formatPattern;
            _currency = currency;
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
        }

        /// <summary>
        /// Set after construction rather than through a constructor, so it may still be null when
        /// DisplayName is read.
        /// </summary>
        public string LocalizedName { get; set; }

        public int Type
        {
            get
            {
                return _type;
            }
        }

        public bool IsMulti
        {
            get
            {
                return _isMulti;
            }
        }

        public int Format
        {
            get
            {
                return _format;
            }
        }

        public string FormatPattern
        {
            get
            {
                return _formatPattern;
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
        }

        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }
        }

        public string DisplayName
        {
            get
            {
                // An empty LocalizedName counts as missing. A field with LocalizedName "" and Name
                // "Amount" displays "Amount".
                if (!string.IsNullOrEmpty(LocalizedName))
                {
                    return LocalizedName;
                }
                else
                {
                    return Name;
                }
            }
        }
    }
}
