/*
 * Attaches to one browser tab through the Chromium remote debugging endpoint and maps screen
 * points to elements on the page. The constructor walks the automation tree of the browser window
 * to find the page render host window. If no URL was given, it reads the tab URL from the window,
 * then connects to the single debugger target whose URL matches. GetRectFromPoint converts screen
 * coordinates into page coordinates, asks the debugger for the element there and stores it under a
 * fresh GUID. GeneratePath later turns that GUID into a ControlEntity. The script helpers pass
 * strings straight to the debugger, and Dispose clears the stored elements and releases the
 * debugger.
 */
using Obnevio.Connector.ChromeRemoteDebugging;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;

namespace Obnevio.Connector.Service
{
  internal class ChromeDebuggerWrapper : IDisposable
  {
    /// <summary>
    /// Debugger for the one matched tab; every script evaluation and hit test goes through it.
    /// </summary>
    private ChromeDebugger _debugger;
    /// <summary>
    /// Native handle of the render host window found in the constructor; it stays IntPtr.Zero when
    /// the search finds none. Its screen rectangle is the origin for page coordinates.
    /// </summary>
    private IntPtr _containerHwnd;

    /// <summary>
    /// Elements hit by GetRectFromPoint, keyed by the GUID string returned to the caller, so that
    /// GeneratePath can resolve them later. Entries are removed only by Dispose.
    /// </summary>
    private Dictionary<string, ChromeHTMLBlock> _selectedBlocks;
    /// <summary>
    /// Script that evaluates to true when window.jQuery is absent, so a true result means jQuery
    /// must be injected.
    /// </summary>
    private const string CHROME_CHECK_JQUEY_LOADED = "!window.jQuery";

    /// <summary>
    /// Constructs the ChromeDebuggerWrapper objects.
    /// </summary>
    /// <param name="chromeWindow"></param>
    /// <param name="url"></param>
    /// <param name="chromeClient"></param>
    /// <exception cref="LFCServiceException"></exception>
    public ChromeDebuggerWrapper(AutomationElement chromeWindow, string url, LFCChromeClients chromeClient)
    {
      // Breadth-first search over the automation subtree: children are queued through first child
      // and next sibling, and the loop stops at the first element whose class name matches
      // case-insensitively.
      Queue<AutomationElement> queue = new Queue<AutomationElement>();
      queue.Enqueue(chromeWindow);

      string targetUrl = url;
      while (queue.Count > 0)
      {
        AutomationElement item = queue.Dequeue();
        if (string.Compare(item.Current.ClassName, "Chrome_RenderWidgetHostHWND", true) == 0)
        {
          _containerHwnd = new IntPtr(item.Current.NativeWindowHandle);
          // The URL is read from the window only when the caller passed none and a render host was
          // found; otherwise an empty URL reaches the check below and throws.
          if (string.IsNullOrEmpty(targetUrl))
            targetUrl = AutomationUIUtil.GetChromeUrl(chromeWindow);
          break;
        }

        AutomationElement child = AutomationUIUtil.SafeFirstChild(item);
        while (child != null)
        {
          queue.Enqueue(child);
          child = AutomationUIUtil.SafeNextSibling(child);
        }
      }

      if (string.IsNullOrEmpty(targetUrl))
        throw new LFCServiceException(CALDADORServiceErrorCode.FailReadChromePageUrl);

      string chromeRemoteServer = string.Empty;
      // Edge Chromium and Chrome use separate configured remote servers; every other client value
      // uses the Chrome setting.
      if (chromeClient == LFCChromeClients.EdgeChromium)
      {
        chromeRemoteServer = Settings.Default.EdgeChromiumRemoteServer;
      }
      else
      {
        chromeRemoteServer = Settings.Default.ChromeRemoteServer;
      }
      if (string.IsNullOrEmpty(chromeRemoteServer))
        throw new LFCServiceException(CALDADORServiceErrorCode.ChromeRemoteDebuggerNotConfigured);

      Chrome chrome = new Chrome(chromeRemoteServer);
      List<ChromeDebugger> debuggers = new List<ChromeDebugger>();
      // Any failure reaching the remote endpoint is reported as a browser configuration error that
      // carries the matching help page URL, not as the raw exception.
      try
      {
        debuggers = chrome.GetDebuggers(targetUrl);
      }
      catch
      {
        if (chromeClient == LFCChromeClients.EdgeChromium)
        {
          throw new LFCServiceException(CALDADORServiceErrorCode.EdgeChromiumNotConfigured, new string[] { OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.EdgeChromiumPreConfiguration) });
        }
        throw new LFCServiceException(CALDADORServiceErrorCode.ChromeNotConfigured, new string[] { OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.ChromePreConfiguration) });
      }
      // Exactly one tab must match the URL; zero matches and more than one match raise different
      // errors.
      if (debuggers.Count == 0)
        throw new LFCServiceException(CALDADORServiceErrorCode.NoChromeTabWithURL);
      if (debuggers.Count > 1)
        throw new LFCServiceException(CALDADORServiceErrorCode.MultiChromeTabWithSameURL);

      _debugger = debuggers[0];
      if (!_debugger.IsAvailable)
        throw new LFCServiceException(CALDADORServiceErrorCode.FailConnectChromeRemoteDebugger);
      // Initialize runs before the jQuery probe below, which is the first evaluation sent to the
      // tab.
      _debugger.Initialize();

      try
      {
        // The probe's value itself is ignored; only a null result or an exception matters, and
        // either one becomes the same configuration error as a failed connection.
        string jqueryString = _debugger.EvaluateResult(CHROME_CHECK_JQUEY_LOADED);
        if (jqueryString == null)
        {
          throw new Exception();
        }
      }
      catch (Exception)
      {
        if (chromeClient == LFCChromeClients.EdgeChromium)
        {
          throw new LFCServiceException(CALDADORServiceErrorCode.EdgeChromiumNotConfigured, new string[] { OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.EdgeChromiumPreConfiguration) });
        }
        throw new LFCServiceException(CALDADORServiceErrorCode.ChromeNotConfigured, new string[] { OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.ChromePreConfiguration) });
      }

      // Created last; Dispose checks it for null.
      _selectedBlocks = new Dictionary<string, ChromeHTMLBlock>();
    }

    /// <summary>
    /// Load the jQuery if it is NOT loaded.
    /// </summary>
    public void CheckJquery()
    {
      // EvaluateJavascriptAsBool also returns true when evaluation throws, so a failed probe also
      // leads to injecting the bundled jQuery text.
      bool jqueryLoaded = EvaluateJavascriptAsBool(CHROME_CHECK_JQUEY_LOADED);
      if (jqueryLoaded)
      {
        RunJavascript(GlobalResource.JQuery);
      }
    }

    /// <summary>
    /// Run a Javascript and return the result as boolean.
    /// </summary>
    /// <param name="javascript"></param>
    /// <returns></returns>
    public bool EvaluateJavascriptAsBool(string javascript)
    {
      try
      {
        string res = _debugger.EvaluateResult(javascript);
        // Matches "true" in any case or exactly "1"; any other text, including null, yields false.
        // Errors yield true instead, which CheckJquery reads as jQuery missing.
        return string.Compare(res, "true", true) == 0 || res == "1";
      }
      catch (Exception)
      {
        return true;
      }
    }

    /// <summary>
    /// Evaluates the Javascript and returns the result as a string.
    /// </summary>
    /// <param name="javascript"></param>
    /// <returns></returns>
    public string EvaluateJavascriptAsString(string javascript)
    {
      return _debugger.EvaluateResult(javascript);
    }

    /// <summary>
    /// Evaluates the Javascript.
    /// </summary>
    /// <param name="javascript"></param>
    public void RunJavascript(string javascript)
    {
      _debugger.EvaluateResult(javascript);
    }

    /// <summary>
    /// Retrieves the target chrome web page element from screen coordinates.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="rect"></param>
    /// <param name="rid"></param>
    /// <returns></returns>
    public bool GetRectFromPoint(int x, int y, out Rect rect, out string rid)
    {
      // The style bits are read from GWL_STYLE; if WS_VISIBLE is missing, the call fails before
      // any geometry or debugger work.
      if (_containerHwnd != IntPtr.Zero)
      {
        // Skip the Chrome in other tabs
        WS_STYLES windowStyle = (WS_STYLES)Methods.GetWindowLong(_containerHwnd, GWLParameter.GWL_STYLE);
        if ((windowStyle & WS_STYLES.WS_VISIBLE) != WS_STYLES.WS_VISIBLE)
        {
          rect = Rect.Empty;
          rid = null;
          return false;
        }
      }

      Rect windowRect = Methods.GetWindowRect(_containerHwnd);
      // A collapsed window rectangle, under 0.1 in either dimension, cannot contain the point, so
      // the call fails.
      if (windowRect.Width < 0.1 || windowRect.Height < 0.1)
      {
        rect = Rect.Empty;
        rid = null;
        return false;
      }

      int left = Convert.ToInt32(windowRect.Left);
      int top = Convert.ToInt32(windowRect.Top);
      // The screen point is shifted into page coordinates relative to the render host's top-left
      // corner, and points left of or above it fail. Example: a host at (100, 50) and a point at
      // (130, 80) give (30, 30).
      int testX = x - left;
      int testY = y - top;
      if (testX < 0 || testY < 0)
      {
        rect = Rect.Empty;
        rid = null;
        return false;
      }

      // The debugger returns null when no element lies at the page point.
      ChromeHTMLBlock block = _debugger.Find(testX, testY);
      if (block == null)
      {
        rect = Rect.Empty;
        rid = null;
        return false;
      }

      // Each hit gets a new GUID even when the same element is hit again, so repeated calls add
      // more entries. The returned rectangle is shifted back to screen coordinates: a block at
      // (20, 25) sized 40x10 in the host above becomes (120, 75, 40, 10).
      rid = Guid.NewGuid().ToString();
      _selectedBlocks[rid] = block;
      rect = new Rect(block.X + left, block.Y + top, block.Width, block.Height);
      return true;
    }

    /// <summary>
    /// Generates the control entity for the element from generated id.
    /// </summary>
    /// <param name="runtimeId"></param>
    /// <returns></returns>
    public ControlEntity GeneratePath(string runtimeId)
    {
      // Unknown ids return null instead of throwing. The entity always gets the fixed condition
      // /Root[1], the element tag as control type and its CSS path as selector. Text, value and
      // selection are added only when non-null, the label only when non-empty, and data is pushed
      // through JavaScript.
      if (!_selectedBlocks.ContainsKey(runtimeId)) return null;
      ChromeHTMLBlock block = _selectedBlocks[runtimeId];
      ControlEntity entity = new ControlEntity();
      entity.Condition = "/Root[1]";
      entity.ControlType = block.TagName;
      entity.CssSelector = block.CssPath;
      if (block.Text != null) entity.Properties.Add(new Tuple<LFCControlProperty, string>(LFCControlProperty.Text, block.Text));
      if (block.Value != null) entity.Properties.Add(new Tuple<LFCControlProperty, string>(LFCControlProperty.Value, block.Value));
      if (block.SelectionValue != null) entity.Properties.Add(new Tuple<LFCControlProperty, string>(LFCControlProperty.Selection, block.SelectionValue));
      if (!string.IsNullOrEmpty(block.Name)) entity.Properties.Add(new Tuple<LFCControlProperty, string>(LFCControlProperty.Label, block.Name));
      entity.PatternToPushData = PushDataPattern.Javascript;
      return entity;
    }

    /// <summary>
    /// Releases the wrapper object.
    /// </summary>
    public void Dispose()
    {
      // Clearing drops the stored elements, so later GeneratePath calls return null for every id.
      if (_selectedBlocks != null)
        _selectedBlocks.Clear();
      if (_debugger != null)
        _debugger.Dispose();
    }
  }
}
