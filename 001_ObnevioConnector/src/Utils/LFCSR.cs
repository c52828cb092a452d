/*
 * Keeps one lazily created instance that holds a ResourceManager for the
 * "Obnevio.Connector.Properties.Resources" resources in this class's assembly. The instance is
 * built on the first use of Instance. GetString falls back to the key itself when the lookup
 * returns null or an empty string, so callers such as CALDADORDescriptionAttribute show the key
 * rather than nothing.
 */
using System.Resources;

namespace Obnevio.Connector.Utils
{
    internal sealed class LFCSR
    {
        private const string ResourceClass = "Obnevio.Connector.Properties.Resources";
        static LFCSR Ins;
        ResourceManager _resources;
        static LFCSR Instance
        {
            get
            {
                if (Ins == null)
                    Ins = new LFCSR();
                return Ins;
            }
        }

        public static ResourceManager Resources
        {
            get
            {
                return Instance._resources;
            }
        }

        private LFCSR()
        {
            _resources = new ResourceManager(ResourceClass, this.GetType().Assembly);
        }

        public static object GetObject(string name)
        {
            if (Instance == null)
                return null;

            return Instance._resources.GetObject(name);
        }

        /// <summary>
        /// Returns the message key entry when the message is not found in the resource file.
        /// </summary>
        public static string GetString(string name)
        {
            if (Instance == null)
                return null;

            string message = Instance._resources.GetString(name);
            if (string.IsNullOrEmpty(message))
                return name;
            else
                return message;
        }
    }
}
