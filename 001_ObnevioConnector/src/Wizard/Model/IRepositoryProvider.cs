/*
 * A repository contract that adds to the search syntax flag. It raises RepositoryChanged, loads
 * general options, reports connection support and repository changes, clears saved credentials,
 * and returns templates, fields and volumes.
 */
namespace Obnevio.Connector.Wizard.Model;

using System;
using System.Collections.Generic;

interface IRepositoryProvider : ISearchSyntaxProvider
{
    event EventHandler<EventArgs> RepositoryChanged;

    bool SupportConnection { get; }

    bool GerneralOptionsLoaded { get; }

    void LoadGerneralOptions();

    bool IsRepositoryChanged();

    void ClearSavedCredentials();

    ICollection<LFTemplateModel> GetAllTemplate();
    ICollection<LFFieldModel> GetAllFields();
    ICollection<LFVolumeModel> GetAllVolumes();

    AuthenticationType AuthType { get; set; }
}
