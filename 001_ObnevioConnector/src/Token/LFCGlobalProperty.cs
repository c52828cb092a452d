using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Token
{
    /// <summary>
    /// Global property known by Obnevio Connector
    /// </summary>
    public enum LFCGlobalProperty
    {
        /// <summary>
        /// Unknown is first, so an unset property reads as Unknown.
        /// </summary>
        Unknown,
        User,
    }
}
