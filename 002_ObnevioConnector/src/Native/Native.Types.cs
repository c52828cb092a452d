using System.Windows;

namespace Obnevio.Connector.Native
{
    #region Enums

    /// <summary>
    /// logon type for winapi wrapper
    /// </summary>
    public enum LogonType
    {
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        INTERACTIVE = 2,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        NETWORK = 3,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        BATCH = 4,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        SERVICE = 5,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        UNLOCK = 7,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        NETWORK_CLEARTEXT = 8,
        /// <summary>
        /// ADVAPI32 logon type.
        /// </summary>
        NEW_CREDENTIALS = 9
    }

    /// <summary>
    /// ADVPAI32 logon provider type.
    /// </summary>
    /// <remarks>
    /// for LogonUser native method wrapper
    /// </remarks>
    public enum LogonProvider
    {
        /// <summary>
        /// defualt
        /// </summary>
        DEFAULT = 0,
        /// <summary>
        /// winnt
        /// </summary>
        WINNT35 = 1,
        /// <summary>
        /// winnt
        /// </summary>
        WINNT40 = 2,
        /// <summary>
        /// winnt
        /// </summary>
        WINNT50 = 3
    }

    /// <summary>
    /// GWL wrapper
    /// </summary>
    public enum GWLParameter
    {
        /// <summary>
        /// These negative indices are the native GWL constants. GWL_HINSTANCE, GWL_HWNDPARENT,
        /// GWL_USERDATA and GWL_WNDPROC take pointer-sized values, which need the Ptr variant of
        /// the call in a 64-bit process.
        /// </summary>
        GWL_EXSTYLE = -20,
        GWL_HINSTANCE = -6,
        GWL_HWNDPARENT = -8,
        GWL_ID = -12,
        GWL_STYLE = -16,
        GWL_USERDATA = -21,
        GWL_WNDPROC = -4
    } 

    #endregion
}
