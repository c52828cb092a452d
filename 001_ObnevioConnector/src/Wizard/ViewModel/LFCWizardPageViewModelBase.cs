/*
 * Base for wizard page view models. Navigation flags default to allowing forward and back without
 * skipping, and a page loads its content each time its Status becomes Current. MoveNext raises
 * MoveNextPrepared only when the derived page reports its preparation succeeded. LoadingVisibility
 * drives ContentVisibility so that content and loading indicator show alternately.
 */
using System;
using System.Windows;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    public abstract class LFCWizardPageViewModelBase : LFCNotifyPropertyChangedBase
    {
        private WizardPageStatus _status;

        private Visibility _loadingVisibility;

        private string _loadingTitle;

        public event EventHandler MoveNextPrepared;

        public virtual bool CanMoveForward
        {
            get { return true; }
        }

        public virtual bool CanMoveBack
        {
            get { return true; }
        }

        public virtual bool ShouldSkip
        {
            get { return false; }
        }

        public WizardPageStatus Status
        {
            get { return _status; }
            set
            {
                if (value == _status)
                {
                    return;
                }

                _status = value;
                OnPropertyChanged("Status");
                // Loads each time the page becomes current, after the Status notification has gone
                // out.
                if (_status == WizardPageStatus.Current)
                {
                    LoadCurrentPage();
                }
            }
        }

        public virtual bool IsVisible
        {
            get { return true;}
            // Nothing is stored; the setter only asks bindings to re-read the getter, which a
            // derived class may override.
            set { OnPropertyChanged("IsVisible"); }
        }


        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set
            {
                if (value == _loadingVisibility)
                    return;
                _loadingVisibility = value;
                OnPropertyChanged("LoadingVisibility");
                OnPropertyChanged("ContentVisibility");
            }
        }

        public Visibility ContentVisibility
        {
            get
            {
                // Inverse of the loading indicator: Hidden gives Visible, Visible gives Hidden,
                // and Collapsed gives Collapsed.
                switch (_loadingVisibility)
                {
                    case Visibility.Hidden:
                        return Visibility.Visible;
                    case Visibility.Visible:
                        return Visibility.Hidden;
                    default:
                        return Visibility.Collapsed;
                }
            }
        }

        public string LoadingTitle
        {
            get { return _loadingTitle; }
            set
            {
                if (value == _loadingTitle)
                    return;
                _loadingTitle = value;
                OnPropertyChanged("LoadingTitle");
            }
        }

        public WizardContext Context { get; set; }

        protected LFCWizardPageViewModelBase()
        {
            // Starts with the loading indicator hidden, so content is visible.
            _loadingVisibility = Visibility.Hidden;
            _status = WizardPageStatus.NotCompleted;
        }

        protected abstract void LoadCurrentPage();

        protected virtual void OnMoveNextPrepared()
        {
            MoveNextPrepared?.Invoke(this, EventArgs.Empty);
        }

        public abstract string DisplayName { get; }
        public abstract string DescriptiveText { get; }

        protected abstract bool MoveNextPrepareSucceeded { get; }

        /// <summary>
        /// Derived pages may override this to prepare first; the event fires only if
        /// MoveNextPrepareSucceeded is true afterwards.
        /// </summary>
        protected virtual void MoveNextInternal()
        {
            if (MoveNextPrepareSucceeded)
                OnMoveNextPrepared();
        }

        public void MoveNext()
        {
            MoveNextInternal();
        }

        public virtual void PrepareMoveBack()
        {

        }
    }
}
