using Obnevio.Connector.Models;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// An action category with the text a combo box shows for it.
    /// </summary>
    public class ActionCategoryEnumMember
    {
        public CALDADORActionCategory Value { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// An action type with the text a combo box shows for it.
    /// </summary>
    public class ActionTypeEnumMember
    {
        public CALDADORActionType Value { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// A window analysis mode with the text a combo box shows for it.
    /// </summary>
    public class WindowAnalyseModeEnumMember
    {
        public LFCWindowAnalyseMode Value { get; set; }

        public string Description { get; set; }
    }
}
