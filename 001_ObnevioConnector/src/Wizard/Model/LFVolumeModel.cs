/*
 * Describes a volume by its localized and value names. DisplayName prefers the localized name and
 * falls back to the value name when it is null or empty. NonExisted records a flag that is fixed
 * at construction.
 */
namespace Obnevio.Connector.Wizard.Model
{
    class LFVolumeModel
    {
        private string _localizedName;
        private string _valueName;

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
        /// <summary>
        /// nonexisted defaults to false, and the private setter keeps NonExisted fixed after this
        /// constructor runs.
        /// </summary>
        public LFVolumeModel(string localizedName, string valueName, bool nonexisted = false)
        {
            _localizedName = localizedName;
            _valueName = valueName;
            NonExisted = nonexisted;
        }
    }
}
