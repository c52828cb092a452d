/*
 * Four logon provider values, 0 to 3, on an explicit int base.
 */
namespace Obnevio.Connector.Native
{
    public enum LogonProvider : int
    {
        DEFAULT = 0,
        WINNT35 = 1,
        WINNT40 = 2,
        WINNT50 = 3,
    }
}
