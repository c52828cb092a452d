/*
 * Contract for the object that places overlay and continue controls on a starting window,
 * refreshes their content and flow status, triggers or terminates flows from them and keeps their
 * positions by flow id. It extends IDisposable.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Unknown, value 0, is the default of this type.
    /// </summary>
    public enum StartingWindowState
    {
        Unknown,
        Ready
    }

    public interface IOverlayControlDirector : IDisposable
    {
        OverlayControl CreateOverlayControl(int handle);
        ICollection<OverlayControlContent> GetContent(StartingWindowInfo window);
        ICollection<ContinueControlContent> GetContinueContent(StartingWindowInfo window);
        void UpdateContentAndContinueContent(StartingWindow window, bool waitForComplete);
        void UpdateContent(StartingWindow window);
        void UpdateContinueContent(StartingWindow window);
        void UpdateFlowStatusInfo(StartingWindow w, string flowId);
        void ApplyProperties(StartingWindow window);
        void TriggerFlow(string id, StartingWindow window);
        /// <summary>
        /// TerminateFlow takes several flow ids in one call and answers with a single bool.
        /// </summary>
        bool TerminateFlow(StartingWindow window, ICollection<string> ids);
        void Close(StartingWindow window);
        void ShowLoadingMark(StartingWindow window);
        void HideLoadingMark(StartingWindow window);
        string UpdateLoadingMark(StartingWindow window, string loadingText);
        void ShowOverlayIcon(StartingWindow window);
        void HideOverlayIcon(StartingWindow window);
        void DisableTerminateStatus(StartingWindow window);
        /// <summary>
        /// Both position callbacks report one Rect for a whole list of flow ids.
        /// </summary>
        void OnPositionChanged(Rect position, List<string> flowIds);
        void OnContinueCtrlPosChanged(Rect position, List<string> flowIds);
        Rect GetPosition(string flowId);
        void ShowExtendWindow(IframeWindowResource window, string url, string flowIdWithUrl);
    }
}
