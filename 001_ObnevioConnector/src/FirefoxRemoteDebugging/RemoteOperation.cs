/*
 * Builds Firefox remote-debugging requests as data-contract objects, serializes each to JSON
 * behind a byte-length prefix, and sends it through one WSSendRequest that wraps the given
 * connection. Each call returns the raw response string; the callers shown split it with
 * FirefoxProtocolUtils.ParsePackets. RuntimeEvaluate is the only operation that makes two round
 * trips. The request classes map C# property names to the wire keys "to", "type", "text" and so
 * on.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    internal class RemoteOperation
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FFRemoteOperation");

        /// <summary>
        /// Built once from the constructor's connection; every request from this instance goes
        /// through it, and it is the only instance state.
        /// </summary>
        private WSSendRequest _ws;

        public RemoteOperation(IFirefoxConnection ffClient)
        {
            _ws = new WSSendRequest(ffClient);
        }

        /// <summary>
        /// Returns the response that gets the current opened tabs.
        /// </summary>
        /// <returns>the response string</returns>
        public string GetTabList()
        {
            // The root actor is addressed by the fixed name "root", so this request needs no actor
            // from the caller.
            ReqMsgInfo req = ConstructReqInfo("root", "listTabs");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        /// <summary>
        /// Returns the response that checks request types.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>the response string</returns>
        public string RequestTypes(string actor)
        {
            // The text, frameActor and selectedNodeActor members stay null. Because the DataMember
            // attributes keep the default EmitDefaultValue, they are still written as JSON nulls.
            ReqMsgWithParams req = ConstructReqWithParams(actor, "requestTypes");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>the response string</returns>
        public string GetTarget(string actor)
        {
            ReqMsgWithParams req = ConstructReqWithParams(actor, "getTarget");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        /// <summary>
        /// Attaches the specified actor.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>the response string</returns>
        public string AttachAction(string actor)
        {
            ReqMsgInfo req = ConstructReqInfo(actor, "attach");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        /// <summary>
        /// Gets the data properties.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>the response string</returns>
        public string GetDataProperties(string actor)
        {
            ReqMsgInfo req = ConstructReqInfo(actor, "prototypeAndProperties");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        /// <summary>
        /// First asks the target actor which request types it supports, then sends the expression
        /// in the "text" member. It uses evaluateJSAsync when the reply mentions it and evaluateJS
        /// otherwise.
        /// </summary>
        public string RuntimeEvaluate(string toActor, string expression)
        {
            ReqMsgWithParams req = ConstructReqWithParams(toActor, "requestTypes");
            string result = _ws.SendRequest(SerializeToTcpStr(req));
            // This is a plain substring test on the raw reply. A null reply, or one without that
            // word, falls back to evaluateJS.
            if (result != null && result.Contains("evaluateJSAsync"))
            {
                ReqMsgWithParams reqEv = ConstructReqWithParams(toActor, "evaluateJSAsync", expression);
                return _ws.SendRequest(SerializeToTcpStr(reqEv));
            }
            else
            {
                ReqMsgWithParams reqEv = ConstructReqWithParams(toActor, "evaluateJS", expression);
                return _ws.SendRequest(SerializeToTcpStr(reqEv));
            }
        }
        /// <summary>
        /// ResMsgLongString is used here as the outgoing message. Asking for the range 0 to length
        /// fetches the whole string in one request; for example, length 5000 gives start 0 and end
        /// 5000.
        /// </summary>
        public string PullLongStringContent(string toActor, int length)
        {
            ResMsgLongString req = new ResMsgLongString
            {
                end = length,
                start = 0,
                to = toActor,
                type = "substring"
            };

            return _ws.SendRequest(SerializeToTcpStr(req));
        }
        /// <summary>
        /// Returns the response that Details firefox from actor.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>the response string</returns>
        public string DetachAction(string actor)
        {
            ReqMsgInfo req = ConstructReqInfo(actor, "detach");
            return _ws.SendRequest(SerializeToTcpStr(req));
        }

        private ReqMsgInfo ConstructReqInfo(string toActor, string type)
        {
            return new ReqMsgInfo(toActor, type);
        }

        /// <summary>
        /// Asks for a window of at most 64 frames beginning at index 0.
        /// </summary>
        private ReqFramesInfo ConstructReqFrameInfo(string toActor, string type)
        {
            return new ReqFramesInfo(toActor, type, 0, 64);
        }

        /// <summary>
        /// Because expression defaults to null, only evaluate requests carry text. Frame and node
        /// actors are always null when built here.
        /// </summary>
        private ReqMsgWithParams ConstructReqWithParams(string toActor, string type, string expression = null)
        {
            return new ReqMsgWithParams(toActor, type, expression, null, null);
        }

        /// <summary>
        /// Frames a message as "&lt;byte count&gt;:&lt;json&gt;". For example, ReqMsgInfo("root",
        /// "listTabs") becomes {"to":"root","type":"listTabs"}, which is 31 bytes, so the result is
        /// 31:{"to":"root","type":"listTabs"}.
        /// </summary>
        public static string SerializeToTcpStr(object reqMsgInfo)
        {
            try
            {
                // Uses the runtime type because the parameter is object. A null argument throws
                // here, is caught below, and yields null.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(reqMsgInfo.GetType());
                using (MemoryStream ms = new MemoryStream())
                {
                    serializer.WriteObject(ms, reqMsgInfo);
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Encoding.UTF8.GetString(ms.ToArray()));
                    // The prefix is inserted after writing because the length is only known then.
                    // ms.Length counts UTF-8 bytes, not chars, so a character such as é adds 2 to
                    // the prefix.
                    sb.Insert(0, $"{ms.Length}:");
                    return sb.ToString();
                }
            }
            catch (System.Exception exc)
            {
                log.Error("Could not serialize to JSON format. ", exc);
                return null;
            }
        }
    }

    /// <summary>
    /// Represent a base request information
    /// </summary>
    [DataContract]
    internal class ReqMsgInfo
    {
        [DataMember(Name = "to")]
        public string toActor { get; set; }
        [DataMember(Name = "type")]
        public string type { get; set; }

        public ReqMsgInfo(string toActor, string type)
        {
            this.toActor = toActor;
            this.type = type;
        }
    }

    /// <summary>
    /// Frames request body with paging fields start and count.
    /// </summary>
    [DataContract]
    internal class ReqFramesInfo
    {
        [DataMember(Name = "to")]
        public string toActor { get; set; }
        [DataMember(Name = "type")]
        public string type { get; set; }
        [DataMember(Name = "start")]
        public int start { get; set; }
        [DataMember(Name = "count")]
        public int count { get; set; }
        public ReqFramesInfo(string toActor, string type, int start = 0, int count = 64)
        {
            this.toActor = toActor;
            this.type = type;
            this.start = start;
            this.count = count;
        }
    }

    [DataContract]
    internal class ReqMsgWithParams
    {
        [DataMember(Name = "to")]
        public string toActor { get; set; }
        [DataMember(Name = "type")]
        public string type { get; set; }
        /// <summary>
        /// The JavaScript source goes out under the wire key "text".
        /// </summary>
        [DataMember(Name = "text")]
        public string expression { get; set; }
        [DataMember(Name = "frameActor")]
        public string frame { get; set; }
        [DataMember(Name = "selectedNodeActor")]
        public string nodeActor { get; set; }
        public ReqMsgWithParams(string toActor, string type, string expression, string frame = null, string nodeActor = null)
        {
            this.toActor = toActor;
            this.type = type;
            this.expression = expression;
            this.frame = frame;
            this.nodeActor = nodeActor;
        }
    }

    /// <summary>
    /// Represent information for a long string packet.
    /// </summary>
    [DataContract]
    internal class ResMsgLongString
    {
        /// <summary>
        /// Despite the name, this is sent as a request; its "type" is set to substring and
        /// start/end select the character range.
        /// </summary>
        [DataMember(Name = "type")]
        public string type { get; set; }
        [DataMember(Name = "to")]
        public string to { get; set; }
        [DataMember(Name = "start")]
        public int start { get; set; }
        [DataMember(Name = "end")]
        public int end { get; set; }
    }

    /// <summary>
    /// represent a response packet information when connecting with firefox debugger.
    /// </summary>
    [DataContract]
    internal class ResConnectionInfo
    {
        /// <summary>
        /// Gets or sets the actor that is the root. 
        /// </summary>
        /// <value>
        /// The actor.
        /// </value>
        [DataMember(Name = "from")]
        public string fromActor { get; set; }

        /// <summary>
        /// Gets or sets the type of the application.
        /// </summary>
        /// <value>
        /// The type of the application.
        /// </value>
        [DataMember(Name = "applicationType")]
        public string appType { get; set; }
        
    }

}
