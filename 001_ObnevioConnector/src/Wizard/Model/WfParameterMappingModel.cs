using System;
using System.Collections.ObjectModel;
using System.Linq;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// One parameter of a workflow or business process and the value it starts with: one text for
    /// a single-value parameter, a list for a multi-value one. Values may hold tokens, offered by
    /// the provider of the page model built last.
    /// </summary>
    internal class WfParameterMappingModel : LFCNotifyPropertyChangedBase
    {
        private string _paraValue;

        public static ITokenProvider TokenProvider { get; set; }

        public string DisplayName { get; set; }

        public string ParaName { get; set; }

        public bool IsMultiValue { get; set; }

        public string ParaValue
        {
            get { return _paraValue; }
            set
            {
                if (value == _paraValue)
                    return;
                _paraValue = value;
                OnPropertyChanged(nameof(ParaValue));
            }
        }

        public ObservableCollection<WfParameterValueModel> ParaValueList { get; set; } = new ObservableCollection<WfParameterValueModel>();

        /// <summary>
        /// The value as the page edits it: ParaValue, or the values of a multi-value parameter one a line.
        /// </summary>
        public string ParaValueText
        {
            get { return IsMultiValue ? string.Join(Environment.NewLine, ParaValueList.Select(v => v.Value)) : ParaValue; }
            set
            {
                if (!IsMultiValue)
                {
                    ParaValue = value;
                    return;
                }
                ParaValueList.Clear();
                foreach (string line in string.IsNullOrEmpty(value) ? new string[0] : value.Split('\n'))
                    ParaValueList.Add(new WfParameterValueModel { Value = line.TrimEnd('\r') });
            }
        }
    }

    /// <summary>
    /// One value of a multi-value parameter.
    /// </summary>
    internal class WfParameterValueModel : LFCNotifyPropertyChangedBase
    {
        private string _value;

        public static ITokenProvider TokenProvider { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
