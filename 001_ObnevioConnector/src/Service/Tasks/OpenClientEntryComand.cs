/*
 * Command asking for one repository entry to be opened; OpenClientSearchTaskWork turns IsFolder
 * into opening a folder or a document. For id 42 the display text is "open entry 42".
 */
namespace Obnevio.Connector.Service.Tasks
{
    class OpenClientEntryComand : ITaskCommand
    {
        public OpenClientEntryComand(int entryId, bool isFolder)
        {
            EntryIdToOpen = entryId;
            IsFolder = isFolder;
        }
        public bool IsFolder { get; private set; }

        public int EntryIdToOpen { get; private set; }

        public string GetDisplayText()
        {
            return string.Format("open entry {0}", EntryIdToOpen);
        }
    }
}
