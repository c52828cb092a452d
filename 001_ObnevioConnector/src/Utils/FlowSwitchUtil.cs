namespace Obnevio.Connector.Utils
{
    using Obnevio.Connector.Models;
    using System.IO;

    /// <summary>
    /// Stores one serialized LFCFlowSwitch per flow, named by publicFlowId, in a hidden Switches
    /// folder.
    /// </summary>
    internal static class FlowSwitchUtil
    {
        private const string SwitchFolderName = "Switches";

        /// <summary>
        /// Returns null when the file is missing or reading or deserializing throws.
        /// </summary>
        public static LFCFlowSwitch Read(string publicFlowId)
        {
            try
            {
                string filepath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), SwitchFolderName, publicFlowId);

                if (File.Exists(filepath))
                {
                    LFCFlowSwitch hotkey = (LFCFlowSwitch)LFCSerializer.Deserialize(filepath, typeof(LFCFlowSwitch));
                    return hotkey;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Unlike Read and Delete, exceptions from folder creation or serialization reach the
        /// caller.
        /// </summary>
        public static void Write(string publicFlowId, LFCFlowSwitch hotkey)
        {
            // check if directory exists if not create one
            string dirPath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), SwitchFolderName);
            if (!Directory.Exists(dirPath))
            {
                // create the directory and set its hidden attribute
                DirectoryInfo dirInfo = Directory.CreateDirectory(dirPath);
                dirInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            string filepath = Path.Combine(dirPath, publicFlowId);
            LFCSerializer.Serialize(hotkey, filepath);
        }

        /// <summary>
        /// Failures are ignored, and a missing file is not an error.
        /// </summary>
        public static void Delete(string publicFlowId)
        {
            try
            {
                string filepath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), SwitchFolderName, publicFlowId);
                if (File.Exists(filepath))
                    File.Delete(filepath);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Turns a loaded profile on or off for the current user. A shared profile (all users or
        /// custom folder) gets the flow switch of its first flow, which the profile loading reads;
        /// any other profile is written back to its file with its disabled attribute.
        /// </summary>
        public static void Switch(CALDADORProfile profile, bool on)
        {
            CALDADORAppDef appDef = profile.ApplicationDefs[0];
            if (appDef.Scope == CALDADORAppScope.AllUsers || appDef.Scope == CALDADORAppScope.Custom)
            {
                Write(appDef.Flows[0].Id, new LFCFlowSwitch { On = on });
            }
            else
            {
                profile.Disabled = !on;
                CALDADORSerializer.Serialize(profile, appDef.Path);
            }
        }

        /// <summary>
        /// Checks existence only; Read can still return null for an unreadable file.
        /// </summary>
        public static bool Contains(string publicFlowId)
        {
            string filepath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), SwitchFolderName, publicFlowId);
            return File.Exists(filepath);
        }
    }
}
