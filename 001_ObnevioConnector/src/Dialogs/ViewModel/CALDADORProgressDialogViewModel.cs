/*
 * A progress model that the import drives through its IProgressDialogProvider calls and that a WPF
 * window binds to. OnInitialize has the flow context create and show the window on the UI thread.
 * Later progress, error and completion calls update properties, and each change raises
 * PropertyChanged on the calling thread and ProgressChanged through the UI thread. A cancel from
 * the window sets IsCancel and is forwarded to CancelImport. The single-file subclass swaps in its
 * own window and sets a final hint when the import completes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Service;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// The progress of an import of several files, shown by CALDADORProgressDialog: the window is
    /// opened on the UI thread without waiting, the import updates this model from its own thread.
    /// </summary>
    public class CALDADORProgressDialogViewModel : INotifyPropertyChanged, IProgressDialogProvider
    {
        private readonly FlowContext _context;
        private int _percent;
        private string _hint;
        private string _summary;

        public CALDADORProgressDialogViewModel(FlowContext context)
        {
            _context = context;
            Title = LFCDialogRes.Title_Import;
            _hint = LFCDialogRes.StageHint_Import;
            Errors = new ObservableCollection<string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on every change of the progress, so the dialog comes to the front.
        /// </summary>
        public event PropertyChangedEventHandler ProgressChanged;

        public event EventHandler<RoutedEventArgs> CancelImport;

        public string Title { get; protected set; }

        public bool IsCancel { get; set; }

        public bool IsCompleted { get; private set; }

        public int Percent
        {
            get { return _percent; }
            private set { _percent = value; Changed(nameof(Percent)); }
        }

        public string Hint
        {
            get { return _hint; }
            protected set { _hint = value; Changed(nameof(Hint)); }
        }

        public string Summary
        {
            get { return _summary; }
            private set { _summary = value; Changed(nameof(Summary)); }
        }

        /// <summary>
        /// One line per failed file: the file, the error text and the cause.
        /// </summary>
        public ObservableCollection<string> Errors { get; private set; }

        public void OnInitialize(IntPtr owner)
        {
            // The window is created in Show, on the UI thread, because WPF windows belong to the
            // thread that creates them.
            _context.InvokeOnUIThread(() => Show(owner), true);
        }

        /// <summary>
        /// Subclasses override this to supply another window. The cancel handler is wired here,
        /// before the window is returned.
        /// </summary>
        protected virtual Window CreateWindow()
        {
            CALDADORProgressDialog dialog = new CALDADORProgressDialog(this);
            dialog.CancelImport += OnCancel;
            return dialog;
        }

        private void Show(IntPtr owner)
        {
            Window window = CreateWindow();
            // The owner is a native handle, so it is attached through the interop helper rather
            // than Window.Owner.
            new WindowInteropHelper(window).Owner = owner;
            window.Title = Title;
            window.Show();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            if (CancelImport != null)
                CancelImport(sender, e);
        }

        public void OnImportErrorOccur(ErrorReportArgs error)
        {
            AddError(LFCDialogRes.ErrorMsg_Import, error);
        }

        public void OnPostProcessErrorOccur(ErrorReportArgs error)
        {
            AddError(LFCDialogRes.ErrorMsg_PostProcess, error);
        }

        protected void AddError(string text, ErrorReportArgs error)
        {
            // Example: Name "a.pdf" with error message "Access denied" gives "a.pdf: " followed by
            // the import error text and "Access denied". A null Error leaves a trailing space.
            string line = string.Format("{0}: {1} {2}", error.Name, text, error.Error == null ? string.Empty : error.Error.Message);
            // Errors is bound to the window, so lines are added through the UI thread.
            _context.InvokeOnUIThread(() => Errors.Add(line), true);
            Changed(nameof(Errors));
        }

        public void OnProgressUpdate(PercentArgs progress)
        {
            // The value is clamped to 0 to 100: 130 shows as 100 and -5 as 0.
            Percent = Math.Max(0, Math.Min(100, progress.Percent));
        }

        public virtual void OnComplete(bool isNormalCompleted, int failedNum, int totalNum)
        {
            IsCompleted = true;
            // An abnormal end keeps the last percent reached.
            Percent = isNormalCompleted ? 100 : Percent;
            // Example: 2 failures out of 10 give the import error text followed by "2/10".
            Summary = failedNum == 0 ? LFCDialogRes.SummaryMsg_Import : string.Format("{0} {1}/{2}", LFCDialogRes.ErrorMsg_Import, failedNum, totalNum);
        }

        protected void Changed(string property)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(property);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
            // PropertyChanged above runs on the caller's thread, while ProgressChanged is sent
            // through the UI thread.
            if (ProgressChanged != null)
                _context.InvokeOnUIThread(() => ProgressChanged(this, e), true);
        }
    }

    /// <summary>
    /// The same for one file, shown by CALDADORSingleProgressDialog.
    /// </summary>
    public class CALDADORSingleProgressDialogViewModel : CALDADORProgressDialogViewModel
    {
        public CALDADORSingleProgressDialogViewModel(FlowContext context)
            : base(context)
        {
            Hint = LFCDialogRes.SingleHint_Import;
        }

        protected override Window CreateWindow()
        {
            CALDADORSingleProgressDialog dialog = new CALDADORSingleProgressDialog(this);
            dialog.CancelImport += OnCancel;
            return dialog;
        }

        public override void OnComplete(bool isNormalCompleted, int failedNum, int totalNum)
        {
            base.OnComplete(isNormalCompleted, failedNum, totalNum);
            // The base call runs first, so Percent and Summary are set before the final hint.
            Hint = failedNum == 0 ? LFCDialogRes.SingleHint_ImportCompleted : LFCDialogRes.SingleHint_ImportError;
        }
    }
}
