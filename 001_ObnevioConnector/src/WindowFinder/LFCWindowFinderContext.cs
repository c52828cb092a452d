/*
 * Holds the automation element, lookup handler and writable-control flag that LFCWindowFinder
 * hands to LFCControlElement. The constructor is internal and no setters exist, so the values are
 * fixed from construction.
 */
namespace Obnevio.Connector.WindowFinder
{
    using Obnevio.Connector.Service;
    using System.Windows.Automation;

    public class LFCWindowFinderContext
    {
        private AutomationElement _windowElement;

        private ILookupControlHandler _lookupControl;

        /// <summary>
        /// Defaults to false when the constructor argument is omitted.
        /// </summary>
        private bool _isWritableControl;

        internal LFCWindowFinderContext(AutomationElement windowElement, ILookupControlHandler lookupControl, bool writableControl = false)
        {
            _windowElement = windowElement;
            _lookupControl = lookupControl;
            _isWritableControl = writableControl;
        }

        public AutomationElement GetWindowElement()
        {
            return _windowElement;
        }

        public ILookupControlHandler GetLookupControlHandler()
        {
            return _lookupControl;
        }

        public bool GetIsWritableControl()
        {
            return _isWritableControl;
        }
    }
}
