/*
 * Describes a template by its localized name, its value name and its list of field models.
 * DisplayName falls back to the value name when no localized name is given. NonExisted carries a
 * flag supplied by whoever builds the model.
 */
using System.Collections.Generic;

namespace Obnevio.Connector.Wizard.Model
{
    class LFTemplateModel
    {
        private string _localizedName;
        private string _valueName;
        private List<LFFieldModel> _fields;

        /// <summary>
        /// nonexisted defaults to false. Only this constructor can set NonExisted, because its
        /// setter is private.
        /// </summary>
        public LFTemplateModel(string localizedName, string valueName, List<LFFieldModel> fields, bool nonexisted = false)
        {
            _localizedName = localizedName;
            _valueName = valueName;
            // The list is stored as given, not copied, so later changes the caller makes to it
            // show through Fields.
            _fields = fields;
            NonExisted = nonexisted;
        }
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_localizedName))
                {
                    return _localizedName;
                }
                else
                {
                    return _valueName;
                }
            }
        }

        public string ValueName
        {
            get
            {
                return _valueName;
            }
        }

        public bool NonExisted { get; private set; }

        public List<LFFieldModel> Fields
        {
            get
            {
                return _fields;
            }
        }
    }
}
