/*
 * Defines data contracts for remote-debugging JSON, plus JSOperation helpers that work with them.
 * FullInfoBasedOnPos builds the expression that Find evaluates. GetJSResult and GetJSResultStr
 * read a Runtime.evaluate reply into one of two parallel type trees: JSResult when the value is an
 * element object, JSResultStr when it is a string. Both readers return an empty instance instead
 * of throwing, so callers must allow for null nested members.
 */
using Obnevio.Connector.Utils;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using WebSocket4Net;
using SuperSocket.ClientEngine;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    /// <summary>
    /// Member names are used as the JSON keys exactly as written, since a DataMember without Name
    /// takes the property name.
    /// </summary>
    [DataContract]
    class ChromeTabInfo
    {
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string devtoolsFrontendUrl { get; set; }
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string thumbnailUrl { get; set; }
        [DataMember]
        public string title { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string webSocketDebuggerUrl { get; set; }
    }

    [DataContract]
    class JSResult
    {
        /// <summary>
        /// The reply nests two result levels: this outer one is the command's result, and
        /// TotalResult.subresult is the evaluated value inside it, as in
        /// {"id":63,"result":{"result":{"type":"object","value":{...}}}}.
        /// </summary>
        [DataMember(Name = "result")]
        public TotalResult totalResult { get; set; }
        [DataMember]
        public int id { get; set; }
    }

    [DataContract]
    class TotalResult
    {
        [DataMember(Name = "result")]
        public SubResult subresult { get; set; }
        [DataMember]
        public bool wasThrown { get; set; }
        /// <summary>
        /// Present when the script threw; EvaluateResult throws this detail's text.
        /// </summary>
        [DataMember(Name = "exceptionDetails")]
        public ChromeExceptionDetail exceptionDetails { get; set; }
    }

    [DataContract]
    class SubResult
    {
        [DataMember]
        public string type { get; set; }
        /// <summary>
        /// Filled only when the evaluated value came back by value as an object with these keys.
        /// </summary>
        [DataMember(Name = "value")]
        public ChromeHTMLBlock value { get; set; }
        [DataMember]
        public string objectId { get; set; }
        [DataMember]
        public string subtype { get; set; }
        [DataMember]
        public string className { get; set; }
        [DataMember]
        public string description { get; set; }
    }

    [DataContract]
    class ChromeExceptionDetail
    {
        [DataMember]
        public string text { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public int line { get; set; }
        [DataMember]
        public int column { get; set; }
        [DataMember]
        public string scriptId { get; set; }
    }

    /// <summary>
    /// Same shape as JSResult, except that the innermost value is a string.
    /// </summary>
    [DataContract]
    class JSResultStr
    {
        [DataMember(Name = "result")]
        public TotalResultStr totalResultstr { get; set; }
        [DataMember]
        public int id { get; set; }
    }

    [DataContract]
    class TotalResultStr
    {
        [DataMember(Name = "result")]
        public SubResultStr subresultstr { get; set; }
        [DataMember]
        public bool wasThrown { get; set; }
        [DataMember(Name = "exceptionDetails")]
        public ChromeExceptionDetail exceptionDetails { get; set; }
    }

    [DataContract]
    class SubResultStr
    {
        [DataMember]
        public string type { get; set; }
        [DataMember(Name = "value")]
        public string value { get; set; }
        [DataMember]
        public string objectId { get; set; }
        [DataMember]
        public string subtype { get; set; }
        [DataMember]
        public string className { get; set; }
        [DataMember]
        public string description { get; set; }
    }

    class JSOperation
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.JSOperation");

        public static string FullInfoBasedOnPos(int x, int y, string funcStr)
        {
            // An empty or null script gives null.
            if (string.IsNullOrEmpty(funcStr))
                return null;
            // Example: x 10, y 20 and script S give (function(){var $=window.jQuery;S return
            // GetAllInfoInString(10,20);})();. The doubled braces are string.Format escapes for
            // literal braces.
            return string.Format("(function(){{var $=window.jQuery;{0} return GetAllInfoInString({1},{2});}})();", funcStr, x.ToString(), y.ToString());
        }

        public static JSResult GetJSResult(string result)
        {
            // This empty instance is what comes back when parsing fails. That includes a null
            // string, because the stream is built inside the try.
            JSResult jsresult = new JSResult();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JSResult));
            try 
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    jsresult = (JSResult)ser.ReadObject(ms);
                }
            }
            catch(Exception e)
            {
                log.Error("Invalid json result. ", e);
            }
            return jsresult;
        }

        /// <summary>
        /// Same as GetJSResult, but reads the string-valued tree.
        /// </summary>
        public static JSResultStr GetJSResultStr(string result)
        {
            JSResultStr jsresult = new JSResultStr();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JSResultStr));
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    jsresult = (JSResultStr)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                log.Error("Invalid json result. ", e);
            }
            return jsresult;
        }
    }
}
