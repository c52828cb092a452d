namespace Obnevio.Connector.Token
{
    /// <summary>
    /// A token offered to the user: the text shown and the token it stands for.
    /// </summary>
    public class LFCTokenItem
    {
        public LFCTokenItem(string displayName, string valueName)
        {
            DisplayName = displayName;
            ValueName = valueName;
        }

        public string DisplayName { get; private set; }

        public string ValueName { get; private set; }
    }
}
