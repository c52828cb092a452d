namespace Obnevio.Connector.Service
{
    internal static class Constants
    {
        /// <summary>
        /// A structure hierarchy entry made of this tag and a number picks a child by its position.
        /// </summary>
        public const string ORDINAL_INDEX_TAG = Control.CALDADORPrefix;
    }
}
