namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The members of FlowContext whose types are declared with the window analysis and the
    /// starting-window code.
    /// </summary>
    public sealed partial class FlowContext
    {
        public LFCWindowType WorkingWindowType { get; set; }

        public IStartingWindowStateProvider WindowStateProvider { get; set; }
    }
}
