using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// A field to assign, the value (text or tokens) it gets and how that value meets the values
    /// the field already has.
    /// </summary>
    public class LFFieldValueMappingModel : LFCNotifyPropertyChangedBase
    {
        private string _fieldValue;
        private AssignFieldMode _assignFieldMode;

        public string FieldName { get; set; }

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

        public AssignFieldMode AssignFieldMode
        {
            get { return _assignFieldMode; }
            set
            {
                if (value == _assignFieldMode)
                    return;
                _assignFieldMode = value;
                OnPropertyChanged(nameof(AssignFieldMode));
            }
        }
    }
}
