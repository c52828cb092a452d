/*
 * Uses UI Automation to classify top-level windows and to find the part of a browser window that
 * shows page content. GetWindowType maps the framework id and window class to a window type. The
 * three browser helpers share one flow. They read the root element and reject windows that are
 * closing, blocked by a modal dialog, or still unresponsive after a wait. Then they walk the
 * element tree breadth-first until an element matching that browser's content pane is found. The
 * IE and Chrome helpers return a native handle, the Firefox helper returns a screen rectangle, and
 * each throws LFCServiceException with its own code when nothing matches.
 */
using Obnevio.Connector.Utils;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Collections.Generic;

namespace Obnevio.Connector.Service
{
    class WindowHelpers
    {
        /// <summary>
        ///  Get current window type.
        /// </summary>
        /// <param name="rootHandle"></param>
        /// <returns></returns>
        public static LFCWindowType GetWindowType(IntPtr rootHandle)
        {
            string windowClassName = null;
            string frameworkId = null;
            try
            {
                // A handle that yields no element is handled like any other lookup failure: it is
                // reported as WindowNotSpecified with the original exception attached.
                AutomationElement element = AutomationUIUtil.FromHandle(rootHandle);
                if (element == null) throw new InvalidOperationException();
                windowClassName = element.Current.ClassName;
                frameworkId = element.Current.FrameworkId;
            }
            catch (Exception ex)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }
            // The framework check comes first, so a WinForm window is classified as Winform
            // whatever its class name. Comparisons ignore case, and a null name never equals a
            // literal, so it falls through to Normal.
            if (string.Compare(frameworkId, "WinForm", true) == 0)
                return LFCWindowType.Winform;
            else if (string.Compare(windowClassName, "MozillaWindowClass", true) == 0)
                return LFCWindowType.Mozilla;
            else if (string.Compare(windowClassName, "IEFrame", true) == 0)
                return LFCWindowType.IE;
            else if (string.Compare(windowClassName, "SunAwtFrame", true) == 0 || string.Compare(windowClassName, "SunAwtDialog", true) == 0)
                return LFCWindowType.JavaSwing;
            else if (string.Compare(windowClassName, "Chrome_WidgetWin_1", true) == 0)
                return LFCWindowType.Chrome;
            else
                return LFCWindowType.Normal;
        }

        /// <summary>
        /// Returns the native handle of the Internet Explorer_Server element inside an IEFrame
        /// window. A window of any other class skips the search and throws FailGetIETab.
        /// </summary>
        public static IntPtr GetIEPaneFromWindow(IntPtr hwnd)
        {
            string windowClassName = null;
            string frameworkId = null;
            AutomationElement rootElement = null;
            // Defaults to ready, so a window without a WindowPattern is treated as interactive.
            WindowInteractionState interactionState = WindowInteractionState.ReadyForUserInteraction;
            try
            {
                rootElement = AutomationUIUtil.FromHandle(hwnd);
                if (rootElement == null) throw new InvalidOperationException();
                windowClassName = rootElement.Current.ClassName;
                frameworkId = rootElement.Current.FrameworkId;
                WindowPattern windowPattern = AutomationUIUtil.SafeGetPattern(rootElement, WindowPattern.Pattern) as WindowPattern;
                if (windowPattern != null)
                    interactionState = windowPattern.Current.WindowInteractionState;
            }
            catch (Exception ex)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }
            if (interactionState == WindowInteractionState.Closing)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
            }
            if (interactionState == WindowInteractionState.BlockedByModalWindow)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
            }
            // A non-responding window gets one wait. The state returned by WaitForWindowResponding
            // is checked again, and only a window that is still unresponsive fails with
            // WindowNoResponding.
            if (interactionState == WindowInteractionState.NotResponding)
            {
                interactionState = AutomationUIUtil.WaitForWindowResponding(rootElement);
                if (interactionState == WindowInteractionState.Closing)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
                }
                if (interactionState == WindowInteractionState.BlockedByModalWindow)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
                }
                if (interactionState == WindowInteractionState.NotResponding)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowNoResponding);
                }
            }
            if (string.Compare(windowClassName, "IEFrame", true) == 0)
            {
                // Breadth-first search over the element tree, so the matching element closest to
                // the root is returned.
                Queue<AutomationElement> elementQueue = new Queue<AutomationElement>();
                elementQueue.Enqueue(rootElement);
                while (true)
                {
                    if (elementQueue.Count == 0)
                    {
                        break;
                    }
                    AutomationElement currentElement = elementQueue.Dequeue();
                    string elementClassName = "";
                    int windowHandle = 0;
                    // An element that vanishes during the walk keeps an empty class name and
                    // handle 0. It cannot match, and the walk still asks for its children through
                    // the Safe helpers.
                    try
                    {
                        elementClassName = currentElement.Current.ClassName;
                        windowHandle = currentElement.Current.NativeWindowHandle;
                    }
                    catch (ElementNotAvailableException)
                    {
                    }
                    if (string.Compare(elementClassName, "Internet Explorer_Server", true) == 0)
                    {
                        // NativeWindowHandle is an int and is widened into an IntPtr.
                        return new IntPtr(windowHandle);
                    }
                    for (var child = AutomationUIUtil.SafeFirstChild(currentElement); child != null; child = AutomationUIUtil.SafeNextSibling(child))
                    {
                        elementQueue.Enqueue(child);
                    }
                }
            }
            throw new LFCServiceException(CALDADORServiceErrorCode.FailGetIETab);
        }

        /// <summary>
        /// Unlike the IE and Chrome helpers, this returns the bounding rectangle of the matched
        /// element's parent rather than a handle, and it searches only MozillaWindowClass windows.
        /// </summary>
        public static Rect GetFirefoxPaneFromWindow(IntPtr hwnd)
        {
            string windowClassName = null;
            string frameworkId = null;
            AutomationElement rootElement = null;
            WindowInteractionState interactionState = WindowInteractionState.ReadyForUserInteraction;
            try
            {
                rootElement = AutomationUIUtil.FromHandle(hwnd);
                if (rootElement == null) throw new InvalidOperationException();
                windowClassName = rootElement.Current.ClassName;
                frameworkId = rootElement.Current.FrameworkId;
                WindowPattern windowPattern = AutomationUIUtil.SafeGetPattern(rootElement, WindowPattern.Pattern) as WindowPattern;
                if (windowPattern != null)
                    interactionState = windowPattern.Current.WindowInteractionState;
            }
            catch (Exception ex)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }
            if (interactionState == WindowInteractionState.Closing)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
            }
            if (interactionState == WindowInteractionState.BlockedByModalWindow)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
            }
            if (interactionState == WindowInteractionState.NotResponding)
            {
                interactionState = AutomationUIUtil.WaitForWindowResponding(rootElement);
                if (interactionState == WindowInteractionState.Closing)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
                }
                if (interactionState == WindowInteractionState.BlockedByModalWindow)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
                }
                if (interactionState == WindowInteractionState.NotResponding)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowNoResponding);
                }
            }
            if (string.Compare(windowClassName, "MozillaWindowClass", true) == 0)
            {
                Queue<AutomationElement> elementQueue = new Queue<AutomationElement>();
                elementQueue.Enqueue(rootElement);
                while (true)
                {
                    if (elementQueue.Count == 0)
                    {
                        break;
                    }
                    AutomationElement currentElement = elementQueue.Dequeue();
                    try
                    {
                        Rect elementRect = currentElement.Current.BoundingRectangle;
                        int type = currentElement.Current.ControlType.Id;
                        string strValue = "";
                        // window
                        if (type == ControlType.Window.Id && !elementRect.IsEmpty && elementRect.Width > 0.1 && elementRect.Height > 0.1)
                        {
                            bool isValuePatternAvailable = (bool)currentElement.GetCurrentPropertyValue(AutomationElement.IsValuePatternAvailableProperty);
                            if (isValuePatternAvailable)
                            {
                                strValue = (string)currentElement.GetCurrentPropertyValue(ValuePatternIdentifiers.ValueProperty);
                                AutomationElement rootElement2 = AutomationUIUtil.FromHandle(hwnd);
                                string addressValue = AutomationUIUtil.GetFirefoxUrl(rootElement2);
                                if (string.Compare(strValue, addressValue) == 0)
                                {
                                    var parent = AutomationUIUtil.SafeGetParent(currentElement);
                                    if (parent != null)
                                    {
                                        return parent.Current.BoundingRectangle;
                                    }
                                }
                            }
                        }
                        // document or pane
                        if ((type == ControlType.Document.Id || type == ControlType.Pane.Id)
                            && !elementRect.IsEmpty && elementRect.Width > 0.1 && elementRect.Height > 0.1)
                        {
                            bool isValuePatternAvailable = (bool)currentElement.GetCurrentPropertyValue(AutomationElement.IsValuePatternAvailableProperty);
                            if (isValuePatternAvailable)
                            {
                                strValue = (string)currentElement.GetCurrentPropertyValue(ValuePatternIdentifiers.ValueProperty);
                            }
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                Uri url;
                                if (Uri.TryCreate(strValue, UriKind.Absolute, out url) && url.Scheme == "chrome")
                                {
                                    // This continue also skips queuing the element's children, so
                                    // nothing under a chrome-scheme document or pane is searched.
                                    continue;
                                }
                            }
                            // A matching Document or Pane without a parent does not end the
                            // search; its children are queued like any other element's.
                            var parent = AutomationUIUtil.SafeGetParent(currentElement);
                            if (parent != null)
                            {
                                return parent.Current.BoundingRectangle;
                            }
                        }
                    }
                    catch (ElementNotAvailableException)
                    {
                    }
                    for (var child = AutomationUIUtil.SafeFirstChild(currentElement); child != null; child = AutomationUIUtil.SafeNextSibling(child))
                    {
                        elementQueue.Enqueue(child);
                    }
                }
            }

            throw new LFCServiceException(CALDADORServiceErrorCode.FailGetFirefoxTab);
        }

        /// <summary>
        /// Follows the same flow as the IE helper but looks for Chrome_RenderWidgetHostHWND inside
        /// a Chrome_WidgetWin_1 window. A window of another class throws FailGetChromeTab without
        /// searching.
        /// </summary>
        public static IntPtr GetChromePaneFromWindow(IntPtr hwnd)
        {
            string windowClassName = null;
            string frameworkId = null;
            AutomationElement rootElement = null;
            WindowInteractionState interactionState = WindowInteractionState.ReadyForUserInteraction;
            try
            {
                rootElement = AutomationUIUtil.FromHandle(hwnd);
                if (rootElement == null) throw new InvalidOperationException();
                windowClassName = rootElement.Current.ClassName;
                frameworkId = rootElement.Current.FrameworkId;
                WindowPattern windowPattern = AutomationUIUtil.SafeGetPattern(rootElement, WindowPattern.Pattern) as WindowPattern;
                if (windowPattern != null)
                    interactionState = windowPattern.Current.WindowInteractionState;
            }
            catch (Exception ex)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }
            if (interactionState == WindowInteractionState.Closing)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
            }
            if (interactionState == WindowInteractionState.BlockedByModalWindow)
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
            }
            if (interactionState == WindowInteractionState.NotResponding)
            {
                interactionState = AutomationUIUtil.WaitForWindowResponding(rootElement);
                if (interactionState == WindowInteractionState.Closing)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowIsClosing);
                }
                if (interactionState == WindowInteractionState.BlockedByModalWindow)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
                }
                if (interactionState == WindowInteractionState.NotResponding)
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.WindowNoResponding);
                }
            }
            if (string.Compare(windowClassName, "Chrome_WidgetWin_1", true) == 0)
            {
                Queue<AutomationElement> elementQueue = new Queue<AutomationElement>();
                elementQueue.Enqueue(rootElement);
                while (true)
                {
                    if (elementQueue.Count == 0)
                    {
                        break;
                    }
                    AutomationElement currentElement = elementQueue.Dequeue();
                    string elementClassName = "";
                    int windowHandle = 0;
                    try
                    {
                        elementClassName = currentElement.Current.ClassName;
                        windowHandle = currentElement.Current.NativeWindowHandle;
                    }
                    catch (ElementNotAvailableException)
                    {
                    }
                    if (string.Compare(elementClassName, "Chrome_RenderWidgetHostHWND", true) == 0)
                    {
                        return new IntPtr(windowHandle);
                    }
                    for (var child = AutomationUIUtil.SafeFirstChild(currentElement); child != null; child = AutomationUIUtil.SafeNextSibling(child))
                    {
                        elementQueue.Enqueue(child);
                    }
                }
            }
            throw new LFCServiceException(CALDADORServiceErrorCode.FailGetChromeTab);
        }
    }
}
