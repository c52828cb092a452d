using System.Collections.Generic;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// The dialog that picks an application's window with the window finder, shows how the window
    /// is recognised (URL or title, which may be edited with the pattern helpers) and analyses it.
    /// </summary>
    public class CALDADORReadCtrlDialogViewModel : LFCNotifyPropertyChangedBase
    {
        private string _generatedInstructions;

        public CALDADORReadCtrlDialogViewModel(ApplicationModel model)
        {
            Model = model;
        }

        public ApplicationModel Model { get; }

        /// <summary>
        /// The application comes from a saved profile: picking another window changes it.
        /// </summary>
        public bool EditApplicationInProfile { get; set; }

        /// <summary>
        /// The URL criterion; an edited one is saved as entered (a pattern).
        /// </summary>
        public string Url
        {
            get { return Model.URL; }
            set
            {
                Model.URL = value;
                Model.AppCriteriaType = CriteriaType.Specific;
            }
        }

        /// <summary>
        /// The title criterion; an edited one is saved as entered (a pattern).
        /// </summary>
        public string WindowTitle
        {
            get { return Model.WindowTitle; }
            set
            {
                Model.WindowTitle = value;
                Model.AppCriteriaType = CriteriaType.Specific;
            }
        }

        public ICollection<CALDADORRegPattern> RegPatterns
        {
            get { return CALDADORRegPattern.GetRegPatternHelpers(); }
        }

        /// <summary>
        /// A window has been picked, so it can be analysed.
        /// </summary>
        public bool CanAnalyze
        {
            get { return Model.AppWindowHandle != 0; }
        }

        /// <summary>
        /// Shows the criteria of the window just picked.
        /// </summary>
        public void UpdateLayout()
        {
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(Url));
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(CanAnalyze));
        }

        /// <summary>
        /// The instruction shown while a flow waits for this window follows the picked window,
        /// unless the user wrote one.
        /// </summary>
        public void UpdateInstructions()
        {
            if (string.IsNullOrEmpty(Model.Instructions) || Model.Instructions == _generatedInstructions)
            {
                _generatedInstructions = Model.GetContinueInstruction();
                Model.Instructions = _generatedInstructions;
            }
        }
    }
}
