using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// One metadata row of a scanning step: the field and the value (text or tokens) it gets.
    /// </summary>
    public class FieldMappingModel : LFCNotifyPropertyChangedBase
    {
        private string _fieldKey;
        private string _fieldValue;

        public string FieldKey
        {
            get { return _fieldKey; }
            set
            {
                if (value == _fieldKey)
                    return;
                _fieldKey = value;
                OnPropertyChanged(nameof(FieldKey));
            }
        }

        public string FieldValue
        {
            get { return _fieldValue; }
            set
            {
                if (value == _fieldValue)
                    return;
                _fieldValue = value;
                OnPropertyChanged(nameof(FieldValue));
            }
        }
    }
}
