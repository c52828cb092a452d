using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    /// <summary>
    /// Create connection with Firefox to send and retrieve data.
    /// </summary>
    internal class Firefox : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Firefox"/> class.
        /// </summary>
        public Firefox() : this("localhost", 6000)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Firefox"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public Firefox(string host, int port) : this(null, host, port)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Firefox"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public Firefox(IFirefoxConnection connection) : this(connection, "localhost", 6000)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Firefox"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <exception cref="System.Exception">invalid response from firefox</exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        private Firefox(IFirefoxConnection connection, string host, int port)
        {
            // When no connection is given, a TCP connection is created to the host and port. A
            // connection passed in is used as it stands.
            if (connection == null)
            {
                FirefoxConnectionFactory ffFactory = new FirefoxConnectionFactory();
                _ffConnection = ffFactory.CreateFirefoxConnection(host, port);
            }
            else
            {
                _ffConnection = connection;
            }

            // The server sends a greeting as soon as the socket opens, so it is read before any
            // request is sent.
            string connectionInfo = _ffConnection.Connect();
            List<string> connections = FirefoxProtocolUtils.ParsePackets(connectionInfo);
            // Only the first packet of the greeting is checked. It must come from the root actor
            // and report a browser application, or construction fails.
            ResConnectionInfo res = DeserializeConnInfo(connections[0]);
            if (res.fromActor != "root" || res.appType != "browser")
            {
                throw new Exception("invalid response from firefox");
            }

            // All later requests go through this one RemoteOperation over the same connection.
            _remoteOp = new RemoteOperation(_ffConnection);
        }
        /// <summary>
        /// Gets the debuggers.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>the debugger</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        public List<FirefoxDebugger> GetDebuggers(string url)
        {
            // Each debugger created here shares this instance's connection and RemoteOperation.
            // Disposing this Firefox closes the connection they use.
            List<FirefoxDebugger> list = new List<FirefoxDebugger>();
            // Fetching the tab list is outside the try, so its errors reach the caller. Only
            // errors while matching tabs are logged and swallowed.
            List<FirefoxTabInfo> listTabs = GetAllTabs();
            try
            {
                // If one tab throws, the loop ends and the debuggers found so far are returned. A
                // URL that matches nothing gives an empty list.
                foreach (FirefoxTabInfo t in listTabs)
                {
                    if (DoesUrlMatch(t.url, url))
                    {
                        // The console actor from the tab list may be empty. In that case the
                        // FirefoxDebugger constructor asks the tab for it.
                        list.Add(new FirefoxDebugger(_ffConnection, _remoteOp, t.tabActor, t.consoleActor));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occurs when getting firefox debuggers.", ex);
            }

            return list;
        }
        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        public void Dispose()
        {
            // A second call does nothing, because the field is cleared after the connection is
            // closed.
            if (_ffConnection != null)
            {
                    _ffConnection.Close();
                    _ffConnection = null;
            }
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger($"Svc.{nameof(Firefox)}");

        private List<FirefoxTabInfo> GetAllTabs()
        {
            List<FirefoxTabInfo> listTabs;
            string tabList = _remoteOp.GetTabList();
            List<string> tabPackets = FirefoxProtocolUtils.ParsePackets(tabList);
            // Only the first packet of the listTabs reply is read.
            ResTabListInfo resTabList = Deserialize(tabPackets[0]);
            listTabs = resTabList.tabs;
            return listTabs;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        private ResTabListInfo Deserialize(string response)
        {
            ResTabListInfo result = null;
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(ResTabListInfo));

            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(response)))
                {
                    result = (ResTabListInfo)deserializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Invalid json result. ", ex);
                result = null;
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        private ResConnectionInfo DeserializeConnInfo(string response)
        {
            ResConnectionInfo result = null;
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(ResConnectionInfo));

            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(response)))
                {
                    result = (ResConnectionInfo)deserializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Invalid json result. ", ex);
                result = null;
            }

            return result;
        }

        private bool DoesUrlMatch(string url1, string url2)
        {
            url1 = Uri.UnescapeDataString(url1);
            url2 = Uri.UnescapeDataString(url2);
            return string.Compare(url1.TrimEnd('/'), url2.TrimEnd('/'), true) == 0;
        }

        private IFirefoxConnection _ffConnection;
        private RemoteOperation _remoteOp;
    }

    /// <summary>
    /// Represent a creator that builds a connection with firefox debugger client.
    /// </summary>
    internal class FirefoxConnectionFactory
    {
        /// <summary>
        /// Creates the firefox connection.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <returns>new connection with firefox remote debugging client</returns>
        public IFirefoxConnection CreateFirefoxConnection(string host, int port = 6000)
        {
            return new TcpClientConnection(host, port);
        }
    }

    /// <summary>
    /// Represent a Firefox debugger.
    /// </summary>
    internal class FirefoxDebugger: IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FirefoxDebugger"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="op">The op.</param>
        /// <param name="ffTabActor">The ff tab.</param>
        /// <param name="consoleActor">The console.</param>
        public FirefoxDebugger(IFirefoxConnection client, RemoteOperation op, string ffTabActor, string consoleActor)

        {
            // These fields are shared with the Firefox that created this debugger. This class
            // never closes the connection.
            _ffClient = client;
            _remoteOp = op;
            _ffTabActor = ffTabActor;
            _consoleActor = consoleActor;
            // Without a console actor no script can be run, so the constructor makes network
            // requests to find one.
            if (string.IsNullOrEmpty(_consoleActor))
            {
                PrepareActors();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FirefoxDebugger"/> is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if available; otherwise, <c>false</c>.
        /// </value>
        public bool IsAvailable
        {
            // Both the tab actor and the console actor are needed for evaluation and for Find.
            get { return !string.IsNullOrEmpty(_ffTabActor) && !string.IsNullOrEmpty(_consoleActor); }
        }

        /// <summary>
        /// Prepares the actors that used to communicate between server and client.
        /// </summary>
        public void PrepareActors()
        {
            string actors = _remoteOp.RequestTypes(_ffTabActor);
            // The requestTypes reply is checked by substring. getTarget is sent only if the tab
            // lists it.
            if (actors.Contains("getTarget"))
            {
                string targetStr = _remoteOp.GetTarget(_ffTabActor);
                if(!string.IsNullOrEmpty(targetStr))
                {
                    List<string> targetPackets = FirefoxProtocolUtils.ParsePackets(targetStr);
                    ResGetTarget resGetTarget = null;
                    // Every packet is read, and the last one that carries a frame decides the
                    // console and frame actors.
                    foreach (var packet in targetPackets)
                    {
                        resGetTarget = JSOperation.Deserialize<ResGetTarget>(packet);
                        if (resGetTarget != null && resGetTarget.frame != null)
                        {
                            _consoleActor = resGetTarget.frame.consoleActor;
                            _frameActor = resGetTarget.frame.actor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches to tab.
        /// </summary>
        public void AttachToTab()
        {
            // The tab is attached first and then the frame. Each step is skipped when its actor is
            // empty.
            if (!string.IsNullOrEmpty(_ffTabActor))
            {
                _remoteOp.AttachAction(_ffTabActor);
            }

            if (!string.IsNullOrEmpty(_frameActor))
            {
                _remoteOp.AttachAction(_frameActor);
            }
        }
        /// <summary>
        /// Finds the specified X.
        /// </summary>
        /// <param name="x">The X.</param>
        /// <param name="y">The y.</param>
        /// <returns>a HTMLBlock of current mouse point</returns>
        public HTMLBlock Find(int x, int y)
        {
            // Returns null when the script finds no element or the properties cannot be read.
            string gripActor = SendJSToFindControl(x, y);
            if (!string.IsNullOrEmpty(gripActor))
            {
                return GetDetailControlInfo(gripActor);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Evaluates the result.
        /// </summary>
        /// <param name="jsStr">The js string.</param>
        /// <returns>the string value</returns>
        public string EvaluateResult(string jsStr)
        {
            // Return rules: null means no usable reply or no result packet. An empty string means
            // the script gave null or undefined, or nothing readable. A reply that carries an
            // exceptionMessage throws.
            string result = RuntimeEvaluateResult(_consoleActor, jsStr);
            if (!string.IsNullOrEmpty(result))
            {
                List<string> list = FirefoxProtocolUtils.ParsePackets(result);
                ResEvaluateInfo resC = null;
                string jsResult = null;
                // The first packet with a non-null result is used. If none has one, resC holds the
                // last packet parsed and jsResult stays null.
                foreach (string s in list)
                {
                    resC = JSOperation.Deserialize<ResEvaluateInfo>(s);
                    if (resC != null && resC.result != null)
                    {
                        jsResult = s;
                        break;
                    }
                }

                if (resC != null)
                {
                    string exceptionMessage = resC.exceptionMessage;
                    if (string.IsNullOrEmpty(exceptionMessage))
                    {

                        // A result whose runtime type is anything but plain object is returned as
                        // text. A plain object is read again below as a grip that may refer to a
                        // long string.
                        if (resC.result != null && resC.result.GetType() != typeof(object))
                        {
                            string value = Convert.ToString(resC.result);
                            return  value;
                        }
                        ResEvaluateInfoResultObject resultObject = JSOperation.Deserialize<ResEvaluateInfoResultObject>(jsResult);
                        if (resultObject != null && resultObject.result != null)
                        {
                            if (!string.IsNullOrEmpty(resultObject.result.actor))
                            {
                                // The whole long string is fetched in one substring request, from
                                // 0 to the length the grip reports.
                                string actorResult = _remoteOp.PullLongStringContent(resultObject.result.actor, resultObject.result.length);
                                List<string> resultPackets = FirefoxProtocolUtils.ParsePackets(actorResult);
                                foreach (string p in resultPackets)
                                {
                                    ResResultSubstring resSubstringResult = JSOperation.Deserialize<ResResultSubstring>(p);
                                    if (resSubstringResult != null)
                                    {
                                        return resSubstringResult.substring;
                                    }
                                }
                            }
                        }

                        log.Info("The return value is null or undefined in js.");
                        return string.Empty;
                    }
                    else
                    {
                        log.ErrorFormat("Exception returned: {0}", result);
                        throw new Exception(exceptionMessage);
                    }
                }
                else
                {
                    log.Error("No evaluation result packet found.");
                    return null;
                }
            }
            else
            {
                log.Error("Empty or null result was returned");
                return null;
            }
        }
        /// <summary>
        /// Runs the evaluate and returns the result.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <param name="jsStr">The js string.</param>
        /// <returns>the result in string</returns>
        public string RuntimeEvaluateResult(string actor, string jsStr)
        {
            return _remoteOp.RuntimeEvaluate(actor, jsStr);
        }
        /// <summary>
        /// Sends the js to find control.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>the grip actor</returns>
        private string SendJSToFindControl(int x, int y)
        {
            // The script from the resource is wrapped so it runs with the given point and returns
            // a grip for the element found.
            string expr = ConstructFindElementJS(x, y, GlobalResource.FindElementForFFJs);
            string result = RuntimeEvaluateResult(_consoleActor, expr);
            if (!string.IsNullOrEmpty(result))
            {
                List<string> stringPackets = FirefoxProtocolUtils.ParsePackets(result);
                ResControlInfo resC = null;
                foreach (var packet in stringPackets)
                {
                    resC = JSOperation.Deserialize<ResControlInfo>(packet);
                    // The first packet carrying a result is used. The element is taken only from
                    // the grip actor of that result.
                    if (resC != null && resC.result != null)
                    {
                        break;
                    }
                }
                if (resC != null)
                {
                    string exceptionMessage = resC.exceptionMessage;
                    if (string.IsNullOrEmpty(exceptionMessage))
                    {
                        FirefoxEvaluateResult res = resC.result;
                        if (res != null && res.gripActor != null)
                        {
                            log.InfoFormat("Find element at x: {0}, y: {1}", x, y);
                            return res.gripActor;
                        }
                        else
                        {
                            log.ErrorFormat("Returned result is not expected: at location x: {0}, y: {1}", x, y);
                            return null;
                        }

                    }
                    else
                    {
                        log.ErrorFormat("Exception returns");
                        return null;
                    }
                }
                else
                {
                    log.Error("No control packet found.");
                    return null;
                }
            }
            else
            {
                log.Error("Empty or null result was returned");
                return null;
            }
        }

        /// <summary>
        /// Constructs the find element js.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="funcStr">The function string.</param>
        /// <returns>the composed js to run</returns>
        private string ConstructFindElementJS(int x, int y, string funcStr)
        {
            // The doubled braces are literal braces in the interpolated string. funcStr must
            // define GetAllInfoInString. For x=10, y=20 the script ends with "return
            // GetAllInfoInString(10,20);})();". An empty funcStr gives null.
            return string.IsNullOrEmpty(funcStr) ? null : $"(function(){{var $=window.jQuery;{funcStr} return GetAllInfoInString({x},{y});}})();";
        }
        /// <summary>
        /// Gets the detail control information.
        /// </summary>
        /// <param name="gripActor">The grip actor.</param>
        /// <returns>a object contains element detail information</returns>
        private HTMLBlock GetDetailControlInfo(string gripActor)
        {
            // Asks the grip actor for its own properties. These are expected to hold the fields of
            // FirefoxHTMLBlock.
            string result = _remoteOp.GetDataProperties(gripActor);

            if (!string.IsNullOrEmpty(result))
            {
                List<string> listPacket = FirefoxProtocolUtils.ParsePackets(result);
                ResDataPropertiesInfo resPpt = null;
                // The first packet that carries properties is used.
                foreach (var packet in listPacket)
                {
                    resPpt = JSOperation.Deserialize<ResDataPropertiesInfo>(packet);
                    if (resPpt != null && resPpt.properties != null)
                    {
                        break;
                    }
                }
                if (resPpt != null)
                {
                    FirefoxHTMLBlock propertyHtmlBlock = resPpt.properties;
                    if (propertyHtmlBlock == null)
                    {
                        return null;
                    }
                    else
                    {
                        return ConvertFormat(propertyHtmlBlock);
                    }
                }
                else
                {
                    log.Error("No data packet found.");
                    return null;
                }
            }
            else
            {
                log.Error("Empty or null result was returned");
                return null;
            }
        }
        /// <summary>
        /// Converts the format.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <returns>a data type of HTML block</returns>
        private HTMLBlock ConvertFormat(FirefoxHTMLBlock block)
        {
            if (block == null)
            {
                return null;
            }
            else
            {
                HTMLBlock htmlBlock = new HTMLBlock();
                // A field is copied only when present and not a plain object. Numbers that are
                // missing stay 0, and strings that are missing stay null.
                if (block.X != null && block.X.value != null && block.X.value.GetType() != typeof(object))
                    htmlBlock.X = Convert.ToDouble(block.X.value);

                if (block.Y != null && block.Y.value != null && block.Y.value.GetType() != typeof(object))
                    htmlBlock.Y = Convert.ToDouble(block.Y.value);

                if (block.right != null && block.right.value != null && block.right.value.GetType() != typeof(object))
                    htmlBlock.Right = Convert.ToDouble(block.right.value);

                if (block.bottom != null && block.bottom.value != null && block.bottom.value.GetType() != typeof(object))
                    htmlBlock.Bottom = Convert.ToDouble(block.bottom.value);

                if (block.width != null && block.width.value != null && block.width.value.GetType() != typeof(object))
                    htmlBlock.Width = Convert.ToDouble(block.width.value);

                if (block.height != null && block.height.value != null && block.height.value.GetType() != typeof(object))
                    htmlBlock.Height = Convert.ToDouble(block.height.value);

                if (block.cssPath != null && block.cssPath.value != null && block.cssPath.value.GetType() != typeof(object))
                    htmlBlock.CssPath = Convert.ToString(block.cssPath.value);

                if (block.tagName != null && block.tagName.value != null && block.tagName.value.GetType() != typeof(object))
                    htmlBlock.TagName = Convert.ToString(block.tagName.value);

                if (block.text != null && block.text.value != null && block.text.value.GetType() != typeof(object))
                    htmlBlock.Text = Convert.ToString(block.text.value);

                if (block.selectionValue != null && block.selectionValue.value != null && block.selectionValue.value.GetType() != typeof(object))
                    htmlBlock.SelectionValue = Convert.ToString(block.selectionValue.value);

                if (block.value != null && block.value.value != null && block.value.value.GetType() != typeof(object))
                    htmlBlock.Value = Convert.ToString(block.value.value);

                if (block.name != null && block.name.value != null && block.name.value.GetType() != typeof(object))
                    htmlBlock.Name = Convert.ToString(block.name.value);
                return htmlBlock;
            }
        }

        private bool DetachTab()
        {
            // The first packet that parses decides the outcome. Only a reply of type "detached"
            // counts as success.
            string result = _remoteOp.DetachAction(_ffTabActor);

            if (!string.IsNullOrEmpty(result))
            {
                List<string> list = FirefoxProtocolUtils.ParsePackets(result);
                ResDetachInfo resD = null;
                foreach (var packet in list)
                {
                    resD = JSOperation.Deserialize<ResDetachInfo>(packet);
                    if (resD != null)
                    {
                        break;
                    }
                }
                if (resD != null)
                {
                    if (string.Equals(resD.type, "detached", StringComparison.Ordinal))
                    {
                        log.Info("Detached from current tab.");
                        return true;
                    }
                    else
                    {
                        log.Error("Not ready to detach from current tab.");
                        return false;
                    }
                }
                else
                {
                    log.Error("No detach packet found.");
                    return false;
                }
            }
            else
            {
                log.Error("Empty or null result was returned.");
                return false;
            }
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Avoid any unhandle exception.")]
        public void Dispose()
        {
            // Disposing only detaches from the tab. Errors are logged so that Dispose never
            // throws.
            try
            {
                DetachTab();
            }
            catch (Exception ex)
            {
                log.Error("Error occured when detaching from tab.", ex);
            }
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger($"Svc.{nameof(FirefoxDebugger)}");
        private IFirefoxConnection _ffClient;
        private RemoteOperation _remoteOp;
        private string _ffTabActor;
        private string _consoleActor;
        private string _frameActor;
    }


    /// <summary>
    /// A data represents a HTML block
    /// </summary>
    internal class HTMLBlock
    {
        /// <summary>
        /// Gets or sets the X.
        /// </summary>
        /// <value>
        /// The X.
        /// </value>
        public double X { get; set; }
        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>
        /// The y.
        /// </value>
        public double Y { get; set; }
        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>
        /// The right.
        /// </value>
        public double Right { get; set; }
        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
        public double Bottom { get; set; }
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width { get; set; }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height { get; set; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the css path.
        /// </summary>
        /// <value>
        /// The css path.
        /// </value>
        public string CssPath { get; set; }
        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        /// <value>
        /// The name of the tag.
        /// </value>
        public string TagName { get; set; }    

        /// <summary>
        /// Gets or sets the selection value.
        /// </summary>
        /// <value>
        /// The selection value.
        /// </value>
        public string SelectionValue { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
    }
}
