/*
 * Criteria kinds, Specific 0 and Whole 1, and a contract exposing an observable field list.
 */
using System.Collections.ObjectModel;

namespace Obnevio.Connector.Wizard.Model
{
    public enum CriteriaType
    {
        Specific,
        Whole
    }

    internal interface IAllFieldsProvider
    {
        ObservableCollection<LFFieldModel> Fields { get; }
    }
}
