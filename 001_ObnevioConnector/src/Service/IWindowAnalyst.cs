/*
 * Declares analysis modes, window kinds, control-tree skip flags and the analyst contract. Beyond
 * finding a control's rectangle and id from a point or a rectangle, the analyst prepares for a
 * window handle and mode, builds a path from a runtime id and runs JavaScript.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    public enum AnalystMode
    {
        Automation,
        PreferWeb,
        OCR,
        WebChild
    }

    public enum LFCWindowType
    {
        Normal,
        Mozilla,
        IE,
        Winform,
        JavaSwing,
        Chrome
    }

    /// <summary>
    /// SkipMe is 1, SkipChildren 2 and SkipSiblings 4, so SkipMeAndChildren is 3 and SkipAll is 7;
    /// test with a mask or HasFlag, since None is 0.
    /// </summary>
    [Flags]
    internal enum ControlTreeTrackOption
    {
        None = 0,
        SkipMe = 1,
        SkipChildren = 1 << 1,
        SkipSiblings = 1 << 2,
        SkipMeAndChildren = SkipMe | SkipChildren,
        SkipMeAndSiblings = SkipMe | SkipSiblings,
        SkipAll = SkipMe | SkipChildren | SkipSiblings
    }

    internal interface IControlMatchHandler
    {
        void Handle(string xpath, Control control);
    }

    public interface ILookupControlHandler
    {
        bool GetRectFromPoint(int x, int y, out Rect rect, out string rid, bool writableControl = false);
        bool GetFromRect(Rect rect, out string rid);
    }

    public interface IWindowAnalyst : ILookupControlHandler
    {
        LFCWindowAnalyseMode AnalyseMode { get; }
        void Prepare(IntPtr handle, string browserUrl, LFCWindowAnalyseMode mode, object argument);
        ControlEntity GeneratePath(string runtimeId);
        void SaveXmlDocument(string path);
        void ClearConflict();
        void ClearAll();
        string EvaluateJavascriptAsString(string javascript);
        ICollection<LFCWindowTokenItem> GetWindowTokens();
    }
}
