using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Interop;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.Wpf;
using System.Windows;

namespace Obnevio.Connector.Wizard
{
    public interface IParentWindowProvider
    {
        Window GetParentWindow();
        /// <summary>
        /// Returns the same parent as a native handle, for interop callers.
        /// </summary>
        System.IntPtr GetParentWindowHandle();
    }

    public enum WizardPageStatus
    {
        NotCompleted,
        Completed,
        Current,
    }

    public interface IWizardPageViewTypeProvider
    {
        System.Type WizardPageViewType { get; }
    }

    /// <summary>
    /// Drives the wizard window: the pages of an action model in order, back and next through the
    /// pages' own checks, and on finish the action saved as a profile.
    /// </summary>
    internal class WizardSystemViewModel : LFCNotifyPropertyChangedBase, IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.Wizard");

        private readonly ActionModel _actionModel;
        private readonly WizardContext _context;
        private readonly string _profilePath;
        private readonly CALDADORProfile _profile;
        private readonly Dictionary<LFCWizardPageViewModelBase, FrameworkElement> _views = new Dictionary<LFCWizardPageViewModelBase, FrameworkElement>();
        private List<WizardStep> _steps = new List<WizardStep>();
        private WizardStep _current;
        // The action pages follow the action type: a new type builds them again on the next move.
        private bool _stepsOutdated;
        private bool _finishing;

        /// <summary>
        /// Without a profile the wizard builds a new action; with one it edits the profile's first
        /// flow and saves back to profilePath. An unknown profile structure throws.
        /// </summary>
        public WizardSystemViewModel(ActionModel actionModel, Window owner, CALDADORProfile profile = null, string profilePath = null)
        {
            _actionModel = actionModel;
            _context = new WizardContext { Owner = owner };
            _profilePath = profilePath;
            _profile = profile;
            IsEdit = profile != null;
            SetSteps(actionModel.InitializeWizardSteps(profile));
            actionModel.PropertyChanged += OnActionModelChanged;
            BackCommand = new WizardCommand(MoveBack, () => _current != null && _current.ViewModel.CanMoveBack && FindStep(IndexOfCurrent - 1, -1) >= 0);
            NextCommand = new WizardCommand(() => MoveNext(false), () => _current != null && _current.ViewModel.CanMoveForward && FindStep(IndexOfCurrent + 1, 1) >= 0);
            FinishCommand = new WizardCommand(() => MoveNext(true), () => _current != null && _current.ViewModel.CanMoveForward && FindStep(IndexOfCurrent + 1, 1) < 0);
            ShowStep(FindStep(0, 1));
        }

        /// <summary>
        /// Raised once the profile is saved.
        /// </summary>
        public event EventHandler Finished;

        public bool IsEdit { get; private set; }

        public string Title => IsEdit ? LFCDialogRes.wizard_edit_window_Title : LFCDialogRes.wizard_window_Title;

        /// <summary>
        /// The pages the step list shows.
        /// </summary>
        public IEnumerable<LFCWizardPageViewModelBase> Pages => _steps.Select(s => s.ViewModel).Where(p => p.IsVisible).ToList();

        public LFCWizardPageViewModelBase CurrentPage => _current?.ViewModel;

        public FrameworkElement CurrentView { get; private set; }

        public ICommand BackCommand { get; private set; }

        public ICommand NextCommand { get; private set; }

        public ICommand FinishCommand { get; private set; }

        private int IndexOfCurrent => _steps.IndexOf(_current);

        private void OnActionModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ActionModel.ActionType))
            {
                _stepsOutdated = true;
            }
        }

        private void SetSteps(List<WizardStep> steps)
        {
            foreach (WizardStep step in _steps)
            {
                step.ViewModel.MoveNextPrepared -= OnMoveNextPrepared;
            }
            _steps = steps;
            foreach (WizardStep step in _steps)
            {
                step.ViewModel.Context = _context;
                step.ViewModel.MoveNextPrepared += OnMoveNextPrepared;
            }
        }

        /// <summary>
        /// The first index from start on, in the given direction, of a page that is shown and not
        /// skipped; -1 when there is none.
        /// </summary>
        private int FindStep(int start, int direction)
        {
            for (int i = start; i >= 0 && i < _steps.Count; i += direction)
            {
                LFCWizardPageViewModelBase page = _steps[i].ViewModel;
                if (page.IsVisible && !page.ShouldSkip)
                {
                    return i;
                }
            }
            return -1;
        }

        private void ShowStep(int index)
        {
            if (index < 0)
            {
                return;
            }
            WizardStep step = _steps[index];
            for (int i = 0; i < _steps.Count; i++)
            {
                if (i != index)
                {
                    _steps[i].ViewModel.Status = i < index ? WizardPageStatus.Completed : WizardPageStatus.NotCompleted;
                }
            }
            _current = step;
            // The page takes its saved values before its view first binds to them.
            step.ViewModel.Status = WizardPageStatus.Current;
            if (!_views.TryGetValue(step.ViewModel, out FrameworkElement view))
            {
                view = (FrameworkElement)Activator.CreateInstance(step.ViewType);
                view.DataContext = step.ViewModel;
                _views.Add(step.ViewModel, view);
            }
            CurrentView = view;
            OnPropertyChanged(nameof(Pages));
            OnPropertyChanged(nameof(CurrentPage));
            OnPropertyChanged(nameof(CurrentView));
            CommandManager.InvalidateRequerySuggested();
        }

        private void MoveBack()
        {
            _current.ViewModel.PrepareMoveBack();
            ShowStep(FindStep(IndexOfCurrent - 1, -1));
        }

        /// <summary>
        /// The page checks itself and answers through MoveNextPrepared, at once or after its own
        /// work (a sign-in, a load); a page that refuses stays.
        /// </summary>
        private void MoveNext(bool finish)
        {
            _finishing = finish;
            _current.ViewModel.MoveNext();
        }

        private void OnMoveNextPrepared(object sender, EventArgs e)
        {
            if (_current == null || sender != _current.ViewModel)
            {
                return;
            }
            if (_finishing)
            {
                Save();
                return;
            }
            if (_stepsOutdated)
            {
                _stepsOutdated = false;
                SetSteps(_actionModel.GetWizardSteps());
            }
            ShowStep(FindStep(IndexOfCurrent + 1, 1));
        }

        private void Save()
        {
            try
            {
                // An edited profile keeps its schema version and whether it is switched off.
                CALDADORProfile profile = new CALDADORProfile();
                if (_profile != null)
                {
                    profile.SchemaVersion = _profile.SchemaVersion;
                    profile.DisabledText = _profile.DisabledText;
                }
                profile.ApplicationDefs.AddRange(_actionModel.ToCALDADORAppDefs());
                string path = string.IsNullOrEmpty(_profilePath) ? _actionModel.GetProfilePath() : _profilePath;
                CALDADORSerializer.Serialize(profile, path);
            }
            catch (Exception ex)
            {
                log.Error("Saving the profile failed.", ex);
                MessageBoxUtil.ShowException(new WindowInteropHelper(_context.Owner).Handle, ex);
                return;
            }
            Finished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _actionModel.PropertyChanged -= OnActionModelChanged;
            SetSteps(new List<WizardStep>());
            _actionModel.Dispose();
        }
    }
}
