/*
 * View model for an overlay control that holds a list of item view models and an idle or running
 * state, and shows that list only while idle. UI commands and QuickStartFlow send an item id to
 * the IFlowTrigger supplied through SetFlowTrigger, and TerminateFlow sends it the ids of every
 * loaded item. InitOverlayControlItems fills the items and stores the width and height that icon
 * sizing uses later, so it must run before the members that read them. Icons come either from
 * base64 strings or from relative application resource paths.
 */
using Obnevio.Connector.Commands;
using Obnevio.Connector.Wpf;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf.Converter;
using Obnevio.I18n;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obnevio.Connector.Service
{
    public class OverlayControlViewModel : CALDADORNotifyPropertyChangedBase
    {
        private IFlowTrigger _trigger;
        private ObservableCollection<OverlayControlItemViewModel> _items;
        private ObservableCollection<OverlayControlItemViewModel> _emptyItems;
        private ActionCommand _actionCommand;
        private ImageSource _shownIcon = null;
        private bool _isIdle = true;
        private double _width;
        private double _height;
        private double _dotSize;

        public event EventHandler IdleStateChanged;

        /// <summary>
        /// While running, this returns the shared empty collection, so a bound list shows nothing;
        /// IsRunning raises a change for Items so that bindings read it again.
        /// </summary>
        public ObservableCollection<OverlayControlItemViewModel> Items {
            get
            {
                if (_isIdle)
                    return _items;
                else
                    return _emptyItems;
            }
        }


        /// <summary>
        /// The setter returns early on the same reference, so no change notification is raised for
        /// a repeated assignment.
        /// </summary>
        public ImageSource ShownIcon { get => _shownIcon; set {
                if (value == _shownIcon)
                    return;
                _shownIcon = value;
                OnPropertyChanged("ShownIcon");
            } 
        }

        public double DotSize {
            get
            {
                return _dotSize;
            }
            set
            {
                if (value == _dotSize)
                    return;
                _dotSize = value;
                OnPropertyChanged("DotSize");
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                // Created once on first access; each execution passes its command parameter on as
                // an item id through AppAction.
                if (_actionCommand == null)
                    _actionCommand = new ActionCommand(parameter => AppAction(parameter));
                return _actionCommand;
            }
        }

        public bool IsIdle
        {
            get
            {
                return _isIdle;
            }
        }

        public bool IsRunning
        {
            get => !_isIdle;
            set
            {
                // Returns early when the state is unchanged, so the three notifications fire only
                // on a real transition.
                if (value == !_isIdle)
                    return;
                _isIdle = !value;

                OnPropertyChanged("IsRunning");
                OnPropertyChanged("IsIdle");
                OnPropertyChanged("Items");
            }
        }

        public OverlayControlViewModel()
        {
            _emptyItems = new ObservableCollection<OverlayControlItemViewModel>();
        }

        /// <summary>
        /// Does nothing until a trigger has been set; a null parameter becomes an empty string
        /// through Convert.ToString.
        /// </summary>
        private void AppAction(object parameter)
        {
            if (_trigger != null)
            {
                _trigger.Trigger(Convert.ToString(parameter));
            }
        }

        public void SetFlowTrigger(IFlowTrigger trigger)
        {
            _trigger = trigger;
        }
        /// <summary>
        /// Replaces any earlier items with a new collection, and DotSize is a tenth of the height,
        /// so a height of 40 gives 4. IdleStateChanged is raised on every call, even when IsRunning
        /// does not change.
        /// </summary>
        public void InitOverlayControlItems(List<OverlayControlItem> items, bool isIdle, double width, double height)
        {
            _width = width;
            _height = height;
            DotSize = height / 10d;
          
            _items = new ObservableCollection<OverlayControlItemViewModel>();
            foreach (OverlayControlItem item in items)
            {
                _items.Add(new OverlayControlItemViewModel(item));
            }
            OnPropertyChanged("Items");

            IsRunning = !isIdle;
            if (IdleStateChanged != null)
            {
                IdleStateChanged(this, EventArgs.Empty);
            }
        }
        public void UpdateOverlayIcon(string imageString)
        {
            ShownIcon = ImageUtil.Base64StringToBitmapSource(imageString);
        }

        public void UpdateIdleState(bool isIdle)
        {
            IsRunning = !isIdle;
        }

        /// <summary>
        /// Starts a flow only when exactly one item is loaded, using that item's id; zero or
        /// several items do nothing.
        /// </summary>
        public void QuickStartFlow()
        {
            if (_items == null)
                return;
            if (_items.Count != 1)
                return;
            AppAction(_items[0].Id);
        }

        /// <summary>
        /// Does nothing while idle or when no trigger is set.
        /// </summary>
        public void TerminateFlow()
        {
            if (_isIdle)
                return;
            if (this._trigger != null)
            {
                List<string> itemIds = this._items.Select(t => t.Id).ToList();
                _trigger.Terminate(itemIds);
            }
        }

        /// <summary>
        /// With useDefaultIcon true, path is a relative resource URI; otherwise it holds base64
        /// image bytes. The stream is disposed after the icon is chosen.
        /// </summary>
        internal void UpdateShownIcon(string path, bool useDefaultIcon = true)
        {
            Stream stream;
            if (useDefaultIcon)
            {
                stream = Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream;
            }
            else
            {
                var images = Convert.FromBase64String(path);
                stream = new MemoryStream(images, 0, images.Length);
                stream.Write(images, 0, images.Length);
            }

            using (stream)
            {
                var icon = ImageUtil.GetMostFitIcon(stream, _width, _height);
                ShownIcon = icon;
            }
        }
    }
}
