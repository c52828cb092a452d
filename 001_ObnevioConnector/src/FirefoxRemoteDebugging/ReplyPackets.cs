using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    /// <summary>
    /// Reply of listTabs.
    /// </summary>
    [DataContract]
    internal class ResTabListInfo
    {
        [DataMember]
        public List<FirefoxTabInfo> tabs { get; set; }
    }

    /// <summary>
    /// Reply of getTarget: the target of a tab, with the actors of its frame and console.
    /// </summary>
    [DataContract]
    internal class ResGetTarget
    {
        [DataMember]
        public TargetInfo frame { get; set; }
    }

    [DataContract]
    internal class TargetInfo
    {
        [DataMember]
        public string actor { get; set; }
        [DataMember]
        public string consoleActor { get; set; }
    }

    /// <summary>
    /// Result of an evaluation: a plain value, or a grip object (an object or a long string).
    /// </summary>
    [DataContract]
    internal class ResEvaluateInfo
    {
        [DataMember]
        public object result { get; set; }
        [DataMember]
        public string exceptionMessage { get; set; }
    }

    /// <summary>
    /// Result of an evaluation read as the grip of a long string.
    /// </summary>
    [DataContract]
    internal class ResEvaluateInfoResultObject
    {
        [DataMember]
        public LongStringGrip result { get; set; }
    }

    [DataContract]
    internal class LongStringGrip
    {
        [DataMember]
        public string actor { get; set; }
        [DataMember]
        public int length { get; set; }
    }

    /// <summary>
    /// Reply of substring on a long string actor.
    /// </summary>
    [DataContract]
    internal class ResResultSubstring
    {
        [DataMember]
        public string substring { get; set; }
    }

    /// <summary>
    /// Result of an evaluation read as the grip of an element.
    /// </summary>
    [DataContract]
    internal class ResControlInfo
    {
        [DataMember]
        public FirefoxEvaluateResult result { get; set; }
        [DataMember]
        public string exceptionMessage { get; set; }
    }

    /// <summary>
    /// Reply of prototypeAndProperties: the own properties of a grip.
    /// </summary>
    [DataContract]
    internal class ResDataPropertiesInfo
    {
        [DataMember(Name = "ownProperties")]
        public FirefoxHTMLBlock properties { get; set; }
    }

    [DataContract]
    internal class ResDetachInfo
    {
        [DataMember]
        public string type { get; set; }
    }
}
