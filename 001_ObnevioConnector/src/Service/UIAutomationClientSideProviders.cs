/*
 * Registers UI Automation client-side providers for two Java Swing window classes and builds one
 * root provider per window handle on first request, caching it in a static dictionary. The Java
 * Access Bridge is started once, under the same lock that guards that cache. ShutdownProvider
 * disposes and forgets every cached root.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using Obnevio.Connector.JABProxy;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Makes Java Swing windows readable through UI Automation: a client-side provider over the Java Access Bridge
    /// serves the windows of the Java frame and dialog classes.
    /// </summary>
    internal static class UIAutomationClientSideProviders
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.UIAutomationClientSideProviders");
        /// <summary>
        /// Holds each window's root from its first request until ShutdownProvider; access goes
        /// through a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<IntPtr, JavaSwingRootProvider> _roots = new Dictionary<IntPtr, JavaSwingRootProvider>();
        private static bool _bridgeStarted;

        public static void InitializeProvider()
        {
            ClientSettings.RegisterClientSideProviders(new[]
            {
                new ClientSideProviderDescription(CreateJavaProvider, Control.Class_JSwing_Window),
                new ClientSideProviderDescription(CreateJavaProvider, Control.Class_JSwing_Window_Alt)
            });
        }

        public static void ShutdownProvider()
        {
            lock (_roots)
            {
                foreach (JavaSwingRootProvider root in _roots.Values)
                    root.Dispose();
                _roots.Clear();
            }
        }

        /// <summary>
        /// Starts the bridge once and tells whether the window is served by it; false when no bridge is installed.
        /// </summary>
        public static bool InitializeJavaWindow(IntPtr hwnd)
        {
            try
            {
                lock (_roots)
                {
                    if (!_bridgeStarted)
                    {
                        // If this throws, the flag stays false, so the next call tries to start
                        // the bridge again.
                        JABAPI.Windows_run();
                        _bridgeStarted = true;
                    }
                }
                // Called after the lock is released, once the bridge is known to be started.
                return JABAPI.isJavaWindow(hwnd);
            }
            catch (Exception ex)
            {
                log.Error("could not start the Java Access Bridge", ex);
                return false;
            }
        }

        private static IRawElementProviderSimple CreateJavaProvider(IntPtr hwnd, int idChild, int idObject)
        {
            lock (_roots)
            {
                JavaSwingRootProvider root;
                if (_roots.TryGetValue(hwnd, out root))
                    return root;
                int vmId;
                IntPtr ac;
                AccessibleContextInfo info;
                // InitializeJavaWindow locks _roots again while this method already holds it; C#
                // locks are reentrant, so this does not block. Null gives no provider for the
                // window.
                if (!InitializeJavaWindow(hwnd) || !JABAPI.getAccessibleContextFromHWND(hwnd, out vmId, out ac)
                    || !JABHelper.GetAccessibleContextInfo(vmId, ac, out info))
                    return null;
                AccessBridgeVersionInfo version;
                // Needs the version read and a VM version string beginning "1.6", e.g. "1.6.0_45".
                bool isJre6 = JABAPI.getVersionInfo(vmId, out version) && version.VMversion != null && version.VMversion.StartsWith("1.6");
                root = new JavaSwingRootProvider(hwnd, vmId, ac, info, isJre6);
                _roots[hwnd] = root;
                return root;
            }
        }
    }
}
