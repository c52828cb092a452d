/*
 * A contract for loading business process data from a repository. LoadBusinessProcessInfo reports
 * success as a bool, and the properties expose the processes and their parameter mappings keyed by
 * string.
 */
namespace Obnevio.Connector.Wizard.Model;

using LFC.Workflow.ClientLib;
using System.Collections.Generic;

interface IBusinessProcessProvider
{
    string? Repository { get; }

    bool RepositoryAuthenticated { get; }

    List<WfWorkflowInformation> AllBusinessProcesses { get; }

    Dictionary<string, List<WfParameterMappingModel>> BusinessProcessParameterDict { get; }

    bool LoadBusinessProcessInfo();
}
