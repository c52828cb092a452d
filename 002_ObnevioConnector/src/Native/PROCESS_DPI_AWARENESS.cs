/*
 * Windows DPI awareness levels, stored as uint for native calls.
 */
namespace Obnevio.Connector.Native
{
    public enum PROCESS_DPI_AWARENESS : uint
    {
        Process_DPI_Unaware = 0,
        Process_System_DPI_Aware = 1,
        Process_Per_Monitor_DPI_Aware = 2
    }
}
