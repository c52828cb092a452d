/*
 * Describes outgoing protocol commands and an id-only view of replies. It also holds
 * WSSendRequest, which sends a command and blocks until the reply with the same id arrives. The
 * socket's receive handler stores each message that has an id in m_ServerMessage and sets an
 * event. SendReq, on the calling thread, waits on that event, compares ids and loops. Initialize
 * must subscribe the handlers before SendReq is used, and the stored message is a single slot
 * shared by every call.
 */
using Obnevio.Connector.Utils;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using System.Threading;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    [DataContract]
    class RequestMsgInfo
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "method")]
        public string method { get; set; }
        /// <summary>
        /// Left out of the JSON when null, so a command without parameters serializes as
        /// {"id":72,"method":"DOM.getDocument"}.
        /// </summary>
        [DataMember(Name = "params", IsRequired = false, EmitDefaultValue = false)]
        public ReqMsgParams paramsformsg = null;

        public RequestMsgInfo(int num, string mtd, ReqMsgParams par = null)
        {
            id = num;
            method = mtd;
            paramsformsg = par;
        }
    }

    /// <summary>
    /// Only the id is read. A message with no id, or one that fails to parse, gives 0.
    /// </summary>
    [DataContract]
    class ResponseMsgInfo
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
    }

    [DataContract]
    class ReqMsgParams
    {
        /// <summary>
        /// expression and returnByValue are always written, even at their defaults; the other three
        /// members are omitted at their defaults. Example: new ReqMsgParams("1+1", true) serializes
        /// as {"expression":"1+1","returnByValue":true}.
        /// </summary>
        [DataMember(Name = "expression")]
        public string expression = null;
        [DataMember(Name = "objectGroup", IsRequired = false, EmitDefaultValue = false)]
        public string objectGroup = null;
        [DataMember(Name = "contextId", IsRequired = false, EmitDefaultValue = false)]
        public int contextId = 0;
        [DataMember(Name = "returnByValue")]
        public bool returnByValue = false;
        [DataMember(Name = "objectId", IsRequired = false, EmitDefaultValue = false)]
        public string objId = null;

        public ReqMsgParams(string exp, bool rebyval, string objGroup = null, int conId = 0, string objid = null)
        {
            expression = exp;
            returnByValue = rebyval;
            objectGroup = objGroup;
            contextId = conId;
            objId = objid;
        }
    }

    class WSSendRequest
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.WSSendRequest");

        /// <summary>
        /// Set by the receive handler; each Set releases one wait in SendReq.
        /// </summary>
        protected AutoResetEvent m_MessageReceiveEvent = new AutoResetEvent(false);

        /// <summary>
        /// Written on the socket's receive thread and read by SendReq on the caller's thread.
        /// </summary>
        protected string m_ServerMessage { get; set; }

        public void Initialize(WebSocket websocket)
        {
            websocket.Error += ws_error;
            websocket.MessageReceived += ws_msgReceived;
        }

        public string SendReq(WebSocket4Net.WebSocket websocket, RequestMsgInfo msg)
        {
            string result = string.Empty;
            try
            {
                string sendstr = SerializeToJson(msg);
                log.DebugFormat("SendReq current websocket state: {0}", websocket.State.ToString());
                websocket.Send(sendstr);
                // wait until the matched response return
                bool matched = false;
                // The loop ends only on a message whose id equals the request's. Events and other
                // replies are skipped, and a timeout logs and waits again while the socket stays open.
                do
                {
                    // lack of event result to this step holding here
                    if (!m_MessageReceiveEvent.WaitOne(1000))
                    {
                        log.Error("Could not get the echo message in 1 seconds.", new Exception("Time out error."));
                        // Only a closed or failed socket ends the loop on timeout. The thrown
                        // exception is caught below, so the caller gets an empty string.
                        if (websocket.State != WebSocketState.Open) throw new InvalidOperationException("WebSocket is no longer open.");
                    }
                    // After a timeout this still parses whatever is stored. After Reset that is an
                    // empty string, which parses to id 0 and cannot match.
                    ResponseMsgInfo resmsg = Deserialize(m_ServerMessage);
                    matched = (resmsg.id == msg.id);
                } while (!matched);

                result = m_ServerMessage;
                // Ids are fixed per command. Without this clear, a timed-out repeat of the same
                // command would match the stored reply from the previous call.
                Reset();
            }
            catch (Exception ex)
            {
                log.Error("Error occurred when sending request to WebSocket url. ", ex);
                // Cleared on failure as well, so a stale reply cannot satisfy the next call.
                Reset();
            }
            return result;
        }

        protected void ws_error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            log.Error("Error when trying to connect to WebSocket server. ", e.Exception);
        }

        protected void ws_msgReceived(object sender, MessageReceivedEventArgs e)
        {
            log.Debug("Websocket message received.");
            // Messages without an id (protocol events) are not stored, so they cannot replace a reply.
            if (Deserialize(e.Message).id == 0) return;
            // A message that cannot be parsed also gives id 0 and is dropped, so a request id must
            // be nonzero to ever be matched.
            m_ServerMessage = e.Message;
            m_MessageReceiveEvent.Set();
        }

        public void Reset()
        {
            m_ServerMessage = String.Empty;
        }

        /// <summary>
        /// Returns null when serialization fails.
        /// </summary>
        public static string SerializeToJson(RequestMsgInfo reqMsgInfo)
        {
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RequestMsgInfo));
                using (MemoryStream ms = new MemoryStream())
                {
                    ser.WriteObject(ms, reqMsgInfo);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not serialize to JSON format. ", ex);
                return null;
            }
        }

        /// <summary>
        /// Never throws: on bad or null input it returns an instance whose id is 0.
        /// </summary>
        public static ResponseMsgInfo Deserialize(string result)
        {
            ResponseMsgInfo resmsg = new ResponseMsgInfo();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ResponseMsgInfo));
            try 
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    resmsg = (ResponseMsgInfo)ser.ReadObject(ms);
                }
            }
            catch(Exception e)
            {
                log.Error("Invalid json result. ", e);
            }
            return resmsg;
        }
    }
}
