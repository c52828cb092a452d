namespace Obnevio.Connector.Utils
{
    internal static class ResourceUtil
    {
        /// <summary>
        /// The text of a key of the program's resources, in the current UI culture; null for an unknown key.
        /// </summary>
        public static string GetString(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key);
        }
    }
}
