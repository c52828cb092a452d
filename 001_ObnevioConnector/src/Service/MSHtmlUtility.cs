/*
 * Gets the HTML document object behind a window handle by sending the window the registered
 * WM_HTML_GETOBJECT message and turning the reply into an mshtml.IHTMLDocument2. The one static
 * method returns null when the handle is zero, when the send fails or times out, when the reply is
 * zero, or when the conversion throws. Each failure is logged, so callers only need a null check.
 */
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using System;
using System.Runtime.InteropServices;

namespace Obnevio.Connector.Service
{
    internal class MSHtmlUtility
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.MSHtmlUtility");

        /// <summary>
        /// Get IHTMLDocument using possible window handle
        /// </summary>
        /// <param name="htmlWindow">intptr refer to the window</param>
        /// <returns></returns>
        public static mshtml.IHTMLDocument2 GetHTMLContent(IntPtr htmlWindow)
        {
            Methods.UUID IID_IHTMLDocument2 = new Methods.UUID();

            if (htmlWindow != IntPtr.Zero)
            {
                // RegisterWindowMessage returns the same id in every process for the same name, so
                // the target window can tell this message apart.
                uint WM_HTML_GETOBJECT = Methods.RegisterWindowMessage("WM_HTML_GETOBJECT");
                UIntPtr res;
                // The send waits at most 1000 ms and, through SMTO_ABORTIFHUNG, gives up at once
                // on a hung window. A zero return means the send failed; otherwise res holds the
                // window's reply.
                if (Methods.SendMessageTimeout(htmlWindow, WM_HTML_GETOBJECT, IntPtr.Zero, IntPtr.Zero, Methods.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out res).ToInt32() != 0)
                {
                    if (res != UIntPtr.Zero)
                    {
                        IID_IHTMLDocument2.Data1 = 0x626FC520L;
                        IID_IHTMLDocument2.Data2 = 0xA41E;
                        IID_IHTMLDocument2.Data3 = 0x11CF;
                        IID_IHTMLDocument2.Data4 = new byte[8];
                        IID_IHTMLDocument2.Data4[0] = 0xA7;
                        IID_IHTMLDocument2.Data4[1] = 0x31;
                        IID_IHTMLDocument2.Data4[2] = 0x00;
                        IID_IHTMLDocument2.Data4[3] = 0xA0;
                        IID_IHTMLDocument2.Data4[4] = 0xC9;
                        IID_IHTMLDocument2.Data4[5] = 0x08;
                        IID_IHTMLDocument2.Data4[6] = 0x26;
                        IID_IHTMLDocument2.Data4[7] = 0x37;
                        try
                        {
                            // The reply value is converted into the document interface named by
                            // typeof(mshtml.IHTMLDocument2).GUID. A failure is caught and logged,
                            // and the method then falls through to null.
                            return (mshtml.IHTMLDocument2)Methods.ObjectFromLresult(res, typeof(mshtml.IHTMLDocument2).GUID, IntPtr.Zero);
                        }
                        catch (Exception ex)
                        {
                            log.Error("there is an error to get IHTMLDocument", ex);
                            //Cannot get IHTMLDocument using ObjectFromLresult
                        }
                    }
                    else
                    {
                        //There is no response from window. Unable to get HTML.
                        log.Error("there is an error to get handle");
                    }
                }
                else
                {
                    //There is an error with SendMessageTimeout. Unable to get HTML.
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    log.ErrorFormat("there is an error to send message. code {0}", lastWin32Error);
                }
            }
            return null;
        }
    }
}
