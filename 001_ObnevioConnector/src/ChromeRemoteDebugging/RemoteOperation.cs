/*
 * Turns named protocol commands into RequestMsgInfo messages and sends each one through a single
 * WSSendRequest, which waits for the matching reply. Each method uses a fixed id: every
 * Runtime.evaluate goes out as id 63, and SendReq waits for the reply carrying 63. The reply JSON
 * is returned as a string, which is empty on failure.
 */
using System;
using Obnevio.Connector.Utils;
using WebSocket4Net;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    internal class RemoteOperation
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.RemoteOperation");

        protected WebSocket websocket { get; set; }

        protected WSSendRequest ws = new WSSendRequest();

        public RemoteOperation(WebSocket sk)
        {
            websocket = sk;
            // Subscribes the sender's handlers to this socket. Only messages received after this
            // call can be matched as replies.
            ws.Initialize(sk);
        }

        public string ConsoleClearMessages()
        {
            return ws.SendReq(websocket, CmdStr(11, "Console.clearMessages"));
        }

        public string ConsoleDisable()
        {
            return ws.SendReq(websocket, CmdStr(12, "Console.disable"));
        }

        public string ConsoleEnable()
        {
            return ws.SendReq(websocket, CmdStr(13, "Console.enable"));
        }

        public string RuntimeEnable()
        {
            return ws.SendReq(websocket, CmdStr(62, "Runtime.enable"));
        }

        public string RuntimeEvaluate(ReqMsgParams reqParams)
        {
            return ws.SendReq(websocket, CmdStr(63, "Runtime.evaluate", reqParams));
        }

        public string DomGetDocument()
        {
            return ws.SendReq(websocket, CmdStr(72, "DOM.getDocument"));
        }

        public string DomRequestNode(ReqMsgParams reqParams)
        {
            return ws.SendReq(websocket, CmdStr(713, "DOM.requestNode", reqParams));
        }

        protected RequestMsgInfo CmdStr(int num, string method, ReqMsgParams reqParams = null)
        {
            return new RequestMsgInfo(num, method, reqParams);
        }
    }
}
