/*
 * A contract for editing a template's field mappings: an observable collection with a selected
 * item, add and remove actions, and flags for selection, editability and validity.
 */
namespace Obnevio.Connector.Wizard.Model;

using System.Collections.ObjectModel;

interface IMetadata
{
    string TemplateName { get; set; }

    ObservableCollection<FieldMappingModel> FieldMappings { get; }

    FieldMappingModel? SelectedFieldMapping { get; set; }

    void AddFieldMapping();

    void RemoveFieldMapping();

    bool HasSelectedFieldMapping { get; }

    bool CanAddRemoveFieldMapping { get; }

    bool IsMetadataValid { get; }
}
