/*
 * Contracts for a progress dialog during import, with error, progress and completion callbacks
 * plus a cancel flag and event, and for asking the user for a PDF password.
 */
using System;
using System.Security;
using System.Windows;

namespace Obnevio.Connector.Service
{
    public interface IProgressDialogProvider
    {
        bool IsCancel { get; set; }
        void OnInitialize(IntPtr owner);
        void OnImportErrorOccur(ErrorReportArgs error);
        void OnPostProcessErrorOccur(ErrorReportArgs error);
        void OnProgressUpdate(PercentArgs progress);
        /// <summary>
        /// failedNum and totalNum arrive together, for example 2 failed of 10.
        /// </summary>
        void OnComplete(bool isNormalCompleted, int failedNum, int totalNum);
        event EventHandler<RoutedEventArgs> CancelImport;
    }

    public interface IPDFPasswordProvider
    {
        bool TryGetPassword(bool ifFailed, out SecureString password, out bool deleteEntry);
    }
}
