namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Public is first and therefore the default value.
    /// </summary>
    internal enum RegistryValueLevel
    {
        /// <summary>
        ///  All users' setting value on this machine, in HKLM or HKCU/Software/Policies
        /// </summary>
        Public,
        /// <summary>
        /// Current User setting value
        /// </summary>
        Private,
    }
}
