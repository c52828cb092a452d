/*
 * Defines how a window's controls are analysed and which property of a control is read. Members
 * with an LFCDescription get a string key; the others have none.
 */
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
namespace Obnevio.Connector.Models
{
    public enum LFCWindowAnalyseMode
    {
        [LFCDescription("WindowAnalyseMode_PreferWeb")]
        JS,// Javascript
        [LFCDescription("WindowAnalyseMode_UIAutomation")]
        UIA,
        [LFCDescription("WindowAnalyseMode_NeedOCR")]
        OCR,
        /// <summary>
        /// WebNative and Accessibility, unlike the three before them, carry no LFCDescription key.
        /// </summary>
        WebNative,
        Accessibility,
    }

    public enum LFCControlProperty
    {
        Default,
        [LFCDescription("CtrlProperty_Label")]
        Label,
        [LFCDescription("CtrlProperty_Text")]
        Text,
        [LFCDescription("CtrlProperty_Value")]
        Value,
        [LFCDescription("CtrlProperty_Toggle")]
        Toggle,
        [LFCDescription("CtrlProperty_Selection")]
        Selection,
        [LFCDescription("CtrlProperty_SelectionItem")]
        SelectionItem,
    }
}
