// Stand-in for the maker's workflow client library: the data classes the program hands around.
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
