// Stand-in for the maker's workflow client library: the data classes the program hands around and the workflow server's list and start of workflows.
namespace LFC.Workflow.ClientLib
{
    /// <summary>
    /// An entry that a business process is to start on.
    /// </summary>
    public class WfInstanceEntryData
    {
        public int Id { get; set; }

        public string Repository { get; set; }

        public string Server { get; set; }
    }

    /// <summary>
    /// A business process as listed for choosing; Id 0 or less means it was not found in the repository.
    /// </summary>
    public class WfWorkflowInformation
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Flags { get; set; }

        public int Version { get; set; }

        public string PreviewUrl { get; set; }

        public bool ShowStar { get; set; }

        public bool IsFavorite { get; set; }
    }
}

namespace LFC.Workflow.ClientLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obnevio.RepositoryAccess;

    /// <summary>The workflow server refused the request.</summary>
    public class WfException : Exception
    {
        public WfException(string message) : base(message) { }
    }

    /// <summary>
    /// A connection to the workflow server at a URL, as the Windows user. The stand-in server's
    /// workflows are the business processes of RepositoryStore; a start is recorded there.
    /// </summary>
    public class WorkflowClient : IDisposable
    {
        private readonly Uri url;

        public WorkflowClient(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out this.url))
                throw new WfException("The workflow server was not found: " + url);
        }

        /// <summary>Starts the workflow once per entry, or once without an entry when there is none.</summary>
        public void StartWorkflow(string workflowName, IList<WfInstanceEntryData> entries, IDictionary<string, List<string>> parameters)
        {
            RepositoryStore.Update(d =>
            {
                BusinessProcessInfo process = d.BusinessProcesses.Find(p => StoreData.Same(p.Name, workflowName) && (p.Flags & 3) == 0);
                if (process == null)
                    throw new WfException("The workflow was not found: " + workflowName);
                foreach (WfInstanceEntryData entry in entries.Count == 0 ? new[] { new WfInstanceEntryData() } : entries.ToArray())
                    d.ProcessStarts.Add(new StoreProcessStart
                    {
                        Process = process.Id, Entry = entry.Id, User = Environment.UserName, Time = DateTime.Now,
                        Parameters = parameters.SelectMany(p => p.Value.Select(v => new StoreAttribute { Key = p.Key, Value = v })).ToList()
                    });
                return d.ProcessStarts.Count;
            });
        }

        /// <summary>The workflows that can be started, by name.</summary>
        public List<WfWorkflowInformation> GetWorkflows()
        {
            return RepositoryStore.Load().BusinessProcesses.Where(p => (p.Flags & 3) == 0).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(p => new WfWorkflowInformation { Id = p.Id, Name = p.Name, Flags = p.Flags, Version = p.Version }).ToList();
        }

        public void Dispose() { }
    }
}
