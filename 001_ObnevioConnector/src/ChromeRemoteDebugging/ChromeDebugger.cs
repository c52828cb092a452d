/*
 * Wraps one page's remote-debugging WebSocket. Initialize opens the socket, blocks until it opens
 * or errors, then hands it to a RemoteOperation that sends protocol commands. Find and
 * EvaluateResult build or take a JavaScript expression, run it through RuntimeEvaluateResult, and
 * parse the JSON reply with JSOperation into an element block or a string. Each entry point first
 * reopens a closed socket and waits on the shared open event. Initialize must run before any other
 * member, because it creates both the socket and the RemoteOperation; Dispose closes the socket
 * and waits briefly for the closed event.
 */
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using WebSocket4Net;
using Obnevio.Connector.Utils.Serialization;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    internal class ChromeDebugger : IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ChromeDebugger");

        private WebSocket _websocket { get; set; }

        private RemoteOperation _remoteoper { get; set; }

        private string _websocketUrl;

        private string _webSocketId;

        /// <summary>
        /// Signalled by both the Opened and the Error handler, so a wait on it ends on success or
        /// on failure. Being an AutoResetEvent, each Set releases a single wait.
        /// </summary>
        private AutoResetEvent m_OpenEvent = new AutoResetEvent(false);

        /// <summary>
        /// Signalled by the Closed handler; only Dispose waits on it.
        /// </summary>
        private AutoResetEvent m_CloseEvent = new AutoResetEvent(false);

        public ChromeDebugger(string websocketId, string websocketUrl)
        {
            _webSocketId = websocketId;
            _websocketUrl = websocketUrl;
        }

        /// <summary>
        /// True whenever a URL was given; it does not look at the socket's state.
        /// </summary>
        public bool IsAvailable
        {
            get 
            {
                return !String.IsNullOrEmpty(_websocketUrl);
            }
        }

        public void Initialize()
        {
            log.DebugFormat("Try to initialize ChromeDebugger, with the id: {0}", _webSocketId);
            // The null lists are cast so the call binds to the constructor overload that takes
            // list arguments.
            _websocket = new WebSocket(_websocketUrl, "", (List<KeyValuePair<string, string>>)null, (List<KeyValuePair<string, string>>)null, "", "localhost", WebSocketVersion.None);
            // Handlers are attached before Open so that neither the opened event nor the error
            // event can be missed.
            _websocket.Error += ws_error;
            _websocket.Opened += ws_open;
            _websocket.Closed += ws_close;
            log.Debug("Start to open websocket when initializing.");
            _websocket.Open();

            // lack of opened event result to this step holding here.
            if (!m_OpenEvent.WaitOne(120000)) log.Error("Could not open the websocket in 2 minute", new Exception("Time out error."));

            // Created after the wait even when it timed out. The RemoteOperation subscribes to
            // incoming messages only from this point on.
            _remoteoper = new RemoteOperation(_websocket);
        }

        private void ws_open(object sender, EventArgs e)
        {
            log.Debug("Websocket opened.");
            m_OpenEvent.Set();
        }

        private void ws_close(object sender, EventArgs e)
        {
            log.Debug("Websocket closed.");
            m_CloseEvent.Set();
        }

        private void ws_error(object sender, EventArgs e)
        {
            // An error also ends a pending open wait, so a failed connection returns at once
            // instead of after 120000 ms (two minutes). The following evaluation then finds a
            // socket that is not Open.
            m_OpenEvent.Set();
        }

        public ChromeHTMLBlock Find(int x, int y)
        {
            try
            {
                log.DebugFormat("Websocket state before Find, {0}", _websocket.State);
                // A closed socket is reopened here and checked again in RuntimeEvaluateResult,
                // which skips its own reopen when this one succeeded.
                if (_websocket.State == WebSocketState.Closed)
                {
                    _websocket.Open();
                    if (!m_OpenEvent.WaitOne(120000))
                        log.Error("Could not reopen the websocket in 2 minute", new Exception("Time out error."));
                }
                string funcStr = JSOperation.FullInfoBasedOnPos(x, y, GlobalResource.FindElementJs);
                string result = RuntimeEvaluateResult(funcStr);

                if (!String.IsNullOrEmpty(result))
                {
                    log.InfoFormat("Find element at x: {0}, y: {1}", x, y);
                    // If the reply does not parse, totalResult is null; the exception thrown on
                    // this line is caught below, so Find returns null.
                    TotalResult totalResult = JSOperation.GetJSResult(result).totalResult;
                    var res = totalResult.subresult.value;
                    // A null block is logged but still returned, so the caller gets null for a
                    // reply without a value.
                    if (res == null)
                    {
                        log.ErrorFormat("Returned result is not expected: {0} at location x: {1}, y: {2}", result, x, y);
                    }
                    return res;
                }
                else
                {
                    log.Error("Empty or null result was returned");
                    return null;
                }
            }
            catch(Exception ex)
            {
                log.Error("Could not find the element. ", ex);
                return null;
            }
        }

        public string RuntimeEvaluateResult(string jscript)
        {
            log.DebugFormat("Websocket state before RuntimeEvaluateResult, {0}", _websocket.State);
            if (_websocket.State == WebSocketState.Closed)
            {
                _websocket.Open();
                if (!m_OpenEvent.WaitOne(120000))
                    log.Error("Could not reopen the websocket in 2 minute", new Exception("Time out error."));
            }
            // Evaluation runs only on an open socket. In any other state, such as still connecting
            // after a timed-out reopen, it returns an empty string, which Find and EvaluateResult
            // both treat as no result.
            if (_websocket.State == WebSocketState.Open)
            {
                // returnByValue is true, so the reply carries the JSON value itself rather than a
                // remote object reference.
                return _remoteoper.RuntimeEvaluate(new ReqMsgParams(jscript, true));
            }
            else
            {
                return string.Empty;
            }
        }

        public string EvaluateResult(string jsstr)
        {
            log.DebugFormat("Websocket state before EvaluateResult, {0}", _websocket.State);
            if (_websocket.State == WebSocketState.Closed)
            {
                _websocket.Open();
                if (!m_OpenEvent.WaitOne(120000))
                    log.Error("Could not reopen the websocket in 2 minute", new Exception("Time out error."));
            }
            string result = RuntimeEvaluateResult(jsstr);
            if (!string.IsNullOrEmpty(result))
            {
                TotalResultStr totalstrresult = JSOperation.GetJSResultStr(result).totalResultstr;
                var strresult = totalstrresult.subresultstr.value;
                if(strresult == null)
                {
                    log.ErrorFormat("Null value is returned: {0}", result);
                    // A script exception leaves value null. Its text is thrown to the caller,
                    // since this method has no catch.
                    if(totalstrresult.exceptionDetails != null && !string.IsNullOrEmpty(totalstrresult.exceptionDetails.text))
                    {
                        throw new Exception(totalstrresult.exceptionDetails.text);
                    }
                    return null;
                }
                return strresult;
            }
            else
            {
                log.Error("Empty or null result was returned for string value");
                return null;
            }
        }
        public void Dispose()
        {
            if (_websocket != null)
            {
                try
                {
                    _websocket.Close();
                    log.Debug("Closing websocket. ");
                    // Waits at most 2000 ms. The reference is cleared whether the close completed,
                    // timed out or threw.
                    if (!m_CloseEvent.WaitOne(2000)) log.Error("Could not close the websocket in 2 second. ");
                }
                catch (Exception e)
                {
                    log.Error("Could not dispose the websoket, exception occurred.", e);
                }
                _websocket = null;
            }
        }
    }
}
