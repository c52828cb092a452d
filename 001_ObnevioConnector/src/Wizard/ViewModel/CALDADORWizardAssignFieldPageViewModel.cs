using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The field values assigned: those of the template and individual fields.
    /// </summary>
    internal class CALDADORWizardAssignFieldPageViewModel : WizardPageViewModel<FieldAssigningModel>
    {
        public CALDADORWizardAssignFieldPageViewModel(FieldAssigningModel model, bool isMetadata)
            : base(model, "AssignField")
        {
        }

        /// <summary>
        /// How a field's value meets the values it has, with their texts.
        /// </summary>
        public IEnumerable<KeyValuePair<AssignFieldMode, string>> AssignFieldModes { get; } = new[] { nameof(AssignFieldMode.ReplaceExistingValues), nameof(AssignFieldMode.AppendToExistingValues), nameof(AssignFieldMode.ClearAllValues) }
            .Select(n => new KeyValuePair<AssignFieldMode, string>((AssignFieldMode)Enum.Parse(typeof(AssignFieldMode), n), DescriptionUtil.GetDescription(typeof(AssignFieldMode), n)))
            .ToList();
    }
}
