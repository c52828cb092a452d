using System;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// A value could not be put into a control; the error code is one of CALDADORServiceErrorCode's.
    /// </summary>
    internal class PushDataException : Exception
    {
        public const int Error_Code_CanNotFindThePath_20069 = CALDADORServiceErrorCode.ControlToPushNotFound;
        public const int Error_Code_PatternNotFound_20070 = CALDADORServiceErrorCode.PatternToPushNotFound;
        public const int Error_Code_ControlNotEnabled_20071 = CALDADORServiceErrorCode.ControlToPushNotEnabled;
        public const int Error_Code_InvalidValue_20072 = CALDADORServiceErrorCode.InvalidValueToPush;

        public PushDataException(int errorCode)
            : base(string.Format("push data error {0}", errorCode))
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
