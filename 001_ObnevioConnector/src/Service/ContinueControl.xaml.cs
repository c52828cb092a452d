/*
 * Shows a small window holding a button that continues or terminates a paused flow. When dragging
 * is enabled, the window can be moved within the bounds of another window whose handle is passed
 * in. Clicks go to ContinueControlViewModel, which holds the flow trigger and the list of waiting
 * items and turns clicks into Trigger or Terminate calls. Dragging depends on three flags:
 * _isMoveChecked, set from the move check box; _isDragging, set while the left button is held; and
 * _isDragged, set once the window has actually moved. Cursor positions and bounds are read in
 * physical pixels and converted to WPF units through the screen DPI ratio.
 */
using Obnevio.Connector.Commands;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Interaction logic for ContinueControl.xaml
    /// </summary>
    public partial class ContinueControl : Window
    {
        private readonly ContinueControlViewModel _viewModel;
        /// <summary>
        /// True from a left press in move mode until the next left release.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Set once a drag has actually moved the window. It blocks the terminate button, so
        /// releasing the mouse after a drag does not count as a click.
        /// </summary>
        private bool _isDragged;
        /// <summary>
        /// Window whose rectangle, read at the start of each drag, bounds where this window may be
        /// dragged.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// The bounding rectangle and the click origin below are all in physical pixels, captured
        /// when the drag starts.
        /// </summary>
        private double _rectLeft;
        private double _rectRight;
        private double _rectTop;
        private double _rectBottom;
        private double _clickLeft;
        private double _clickTop;
        private bool _enableDrag;
        private bool _isMoveChecked;
        /// <summary>
        /// Set once the continue button is used. After that, UpdateWindowStatus no longer shows or
        /// hides the window.
        /// </summary>
        private bool _closing;

        public event EventHandler<MouseButtonEventArgs> DragCompleted;
        public event EventHandler<RoutedEventArgs> ResetButtonPosition;
        public event EventHandler<EventArgs> MoveFinished;

        private POINT _clickPostion = new POINT();
        /// <summary>
        /// How far the cursor must travel, in physical pixels, before a mouse move is treated as a
        /// drag step.
        /// </summary>
        private readonly double MoveDistanceThreshold = 0.5;

        public ContinueControl(int handle)
        {
            InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            _viewModel = new ContinueControlViewModel();
            DataContext = _viewModel;

            _handle = new IntPtr(handle);
            _isDragging = false;
            _isDragged = false;
            _isMoveChecked = false;

            // Registered with handledEventsToo set to true, so these handlers still run when a
            // child control such as the action button has already handled the mouse event. This
            // lets the window be dragged by its button.
            this.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(controlMouseLeftButtonDown), true);
            this.AddHandler(MouseMoveEvent, new MouseEventHandler(controlMouseMove), true);
            this.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(controlMouseLeftButtonUp), true);
        }

        public void SetFlowTrigger(IFlowTrigger trigger)
        {
            _viewModel.SetFlowTrigger(trigger);
        }

        public void UpdateItems(ContinueControlContent content, bool isIdle)
        {
            _viewModel.InitContinueControlItems(content.Items, isIdle, this.Width, this.Height);
        }

        /// <summary>
        /// A null icon restores the built-in play icon. An Image value is a base64 bitmap used as
        /// it is, and an Icon value is base64 icon data from which the best-fitting size is chosen.
        /// Any other type leaves the current icon unchanged.
        /// </summary>
        public void UpdateCustomIcon(LFCCustomIcon customIcon)
        {
            if (customIcon == null)
            {
                _viewModel.UpdateShownIcon(@"LFC;component/Resources/Play.ico");
            }
            else
            {
                if (customIcon.Type.Equals("Image", StringComparison.OrdinalIgnoreCase))
                {

                    _viewModel.UpdateContinueIcon(customIcon.Value);
                }
                else if (customIcon.Type.Equals("Icon", StringComparison.OrdinalIgnoreCase))
                {
                    _viewModel.UpdateShownIcon(customIcon.Value, false);
                }
            }
        }

        /// <summary>
        /// The window is visible only while the flow is idle.
        /// </summary>
        public void UpdateWindowStatus(bool isIdle)
        {
            if (_closing)
                return;
            this.Visibility = isIdle ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The setter also shows or collapses the move, reset and separator entries of the position
        /// menu.
        /// </summary>
        public bool EnableDrag
        {
            get
            {
                return _enableDrag;
            }
            set
            {
                _enableDrag = value;
                MoveCheckBox.Visibility = _enableDrag ? Visibility.Visible : Visibility.Collapsed;
                ResetCheckbox.Visibility = _enableDrag ? Visibility.Visible : Visibility.Collapsed;
                PositionSeparator.Visibility = _enableDrag ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Losing focus drops Topmost and ends move mode, raising MoveFinished. Move mode is kept
        /// while the position menu is open, so using the menu does not end it.
        /// </summary>
        private void AfterLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.Topmost = false;
            if (_isMoveChecked && !positionMenu.IsOpen)
            {
                _isMoveChecked = false;
                this.Cursor = null;
                MoveCheckBox.IsChecked = false;
                if (MoveFinished != null)
                {
                    MoveFinished(sender, new EventArgs());
                }
            }
        }

        private void AfterGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.Topmost = true;
        }

        /// <summary>
        /// Marks the right button press as handled; the matching release decides whether the
        /// position menu opens.
        /// </summary>
        private void actionButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// When dragging is allowed, opens the position menu at the cursor. The cursor is in
        /// physical pixels, so it is divided by the DPI ratio to get WPF offsets: pixel 300 at
        /// ratio 1.5 becomes offset 200.
        /// </summary>
        private void actionButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_enableDrag)
            {
                POINT pt;
                if (Methods.GetPhysicalCursorPos(out pt))
                {
                    positionMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
                    positionMenu.HorizontalOffset = pt.X / ScreenDPIUtil.GetXDpiRatio();
                    positionMenu.VerticalOffset = pt.Y / ScreenDPIUtil.GetYDpiRatio();
                    positionMenu.IsOpen = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ignored in move mode, so clicking to drag does not start the flow. Otherwise the window
        /// hides, marks itself as closing and quick-starts the flow.
        /// </summary>
        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isMoveChecked)
            {
                this.Hide();
                _closing = true;
                _viewModel.QuickStartFlow();
            }
        }

        /// <summary>
        /// Starts a drag only in move mode. It captures the cursor, the bounding rectangle and this
        /// window's position converted to physical pixels. If the rectangle cannot be read, move
        /// mode is switched off completely.
        /// </summary>
        private void controlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragged = false;
            if (_enableDrag && _isMoveChecked)
            {
                _isDragging = true;
                if (Methods.GetPhysicalCursorPos(out _clickPostion))
                {
                    RECT rect = new RECT();
                    if (!Methods.GetWindowRect(_handle, out rect))
                    {
                        _isDragged = false;
                        _isDragging = false;
                        _isMoveChecked = false;
                        MoveCheckBox.IsChecked = false;
                        this.Cursor = null;
                        return;
                    }
                    _rectLeft = rect.Left;
                    _rectRight = rect.Right;
                    _rectTop = rect.Top;
                    _rectBottom = rect.Bottom;
                    // Left and Top are WPF units, and multiplying them by the DPI ratio puts them
                    // in the same physical pixels as the cursor: Left 100 at ratio 1.5 gives 150.
                    _clickLeft = this.Left * ScreenDPIUtil.GetXDpiRatio();
                    _clickTop = this.Top * ScreenDPIUtil.GetYDpiRatio();
                }
            }
        }

        private void controlMouseMove(object sender, MouseEventArgs e)
        {
            if (_enableDrag && _isMoveChecked && _isDragging)
            {
                POINT movePoint;
                if (Methods.GetPhysicalCursorPos(out movePoint))
                {
                    // The new position is the start position plus the cursor's travel. Starting at
                    // 150 with the cursor moving from 400 to 430 gives 180, which is written back
                    // as Left 120 at ratio 1.5.
                    double moveLeft = movePoint.X - _clickPostion.X + _clickLeft;
                    double moveTop = movePoint.Y - _clickPostion.Y + _clickTop;
                    // A step is applied only if the cursor moved more than the threshold and the
                    // whole window, with its size also scaled to pixels, stays inside the bounding
                    // rectangle. Otherwise the window stays where it is for that mouse move.
                    if ((Math.Abs(movePoint.X - _clickPostion.X) > MoveDistanceThreshold || Math.Abs(movePoint.Y - _clickPostion.Y) > MoveDistanceThreshold)
                        && moveLeft >= _rectLeft && moveLeft <= (_rectRight - this.Width * ScreenDPIUtil.GetXDpiRatio())
                        && moveTop >= _rectTop && moveTop <= (_rectBottom - this.Height * ScreenDPIUtil.GetYDpiRatio()))
                    {
                        this.Left = moveLeft / ScreenDPIUtil.GetXDpiRatio();
                        this.Top = moveTop / ScreenDPIUtil.GetYDpiRatio();
                        _isDragged = true;
                    }
                }
            }
        }

        private void controlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press that actually moved the window raises DragCompleted and then clamps the
            // final position back inside the bounding rectangle.
            if (_enableDrag && _isMoveChecked && _isDragging && _isDragged)
            {
                if(DragCompleted != null)
                {
                    DragCompleted(sender, e);
                }
                //check if the position is under the screen range
                float xDPIFloat = ScreenDPIUtil.GetXDpiRatio();
                float yDPIFloat = ScreenDPIUtil.GetYDpiRatio();
                if (this.Left < _rectLeft / xDPIFloat)
                {
                    this.Left = _rectLeft / xDPIFloat;
                }
                else if (this.Left > (_rectRight - this.Width) / xDPIFloat)
                {
                    this.Left = (_rectRight - this.Width) / xDPIFloat;
                }

                if (this.Top < _rectTop / yDPIFloat)
                {
                    this.Top = _rectTop / yDPIFloat; ;
                }
                else if (this.Top > (_rectBottom - this.Height)/ yDPIFloat)
                {
                    this.Top = (_rectBottom - this.Height) / yDPIFloat; ;
                }
            }
            // Cleared on every release. _isDragged is kept until the next press, so
            // terminateButton_Click can still see that a drag happened.
            _isDragging = false;
        }

        /// <summary>
        /// Entering move mode shows the move cursor, and later left presses start drags instead of
        /// clicks.
        /// </summary>
        private void MoveChecked(object sender, RoutedEventArgs e)
        {
            _isMoveChecked = true;
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        private void MoveUnChecked(object sender, RoutedEventArgs e)
        {
            _isMoveChecked = false;
            this.Cursor = null;
        }

        /// <summary>
        /// Only raises ResetButtonPosition; the new position is decided by whoever handles the
        /// event.
        /// </summary>
        private void ResetPosition(object sender, RoutedEventArgs e)
        {
            if (ResetButtonPosition != null)
            {
                ResetButtonPosition(sender, e);
            }
        }

        /// <summary>
        /// Ignored after a drag or while in move mode. Otherwise the window hides and every waiting
        /// item is terminated.
        /// </summary>
        private void terminateButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isDragged && !_isMoveChecked)
            {
                this.Hide();
                _viewModel.TerminateFlow();
            }
        }
    }

    /// <summary>
    /// Holds the waiting items, the flow trigger and the icon that the window binds to. The hints
    /// and the quick start read the first item.
    /// </summary>
    public class ContinueControlViewModel : LFCNotifyPropertyChangedBase
    {
        private IFlowTrigger _trigger;
        private ObservableCollection<OverlayControlItemViewModel> _items;
        private ObservableCollection<OverlayControlItemViewModel> _emptyItems;
        private ActionCommand _actionCommand;
        private ImageSource _shownIcon;
        private double _width;
        private double _height;


        public ContinueControlViewModel()
        {
            _emptyItems = new ObservableCollection<OverlayControlItemViewModel>();
        }

        public ObservableCollection<OverlayControlItemViewModel> Items
        {
            get { return _items; }
        }


        /// <summary>
        /// Reads the first item, so it needs InitContinueControlItems to have loaded at least one
        /// item before the binding evaluates it.
        /// </summary>
        public string ContinueHint
        {
            get
            {
                return string.Format(Resources.STR_TOOLTIP_CONTINUEFLOW, _items[0].Name);
            }
        }

        public string CancelHint
        {
            get
            {
                return string.Format(Resources.STR_TOOLTIP_CANCELFLOW, _items[0].Name);
            }
        }

        /// <summary>
        /// Raises a change notice only when a different image instance is assigned.
        /// </summary>
        public ImageSource ShownIcon
        {
            get
            { return _shownIcon; }
            set
            {
                if (value == _shownIcon) return;
                _shownIcon = value;
                OnPropertyChanged("ShownIcon");
            }
        }

        /// <summary>
        /// Created on first use and then reused. Its parameter is converted to a string and passed
        /// to the trigger as the item id.
        /// </summary>
        public System.Windows.Input.ICommand ActionCommand
        {
            get
            {
                if (_actionCommand == null)
                    _actionCommand = new ActionCommand(parameter => AppAction(parameter));
                return _actionCommand;
            }
        }

        /// <summary>
        /// Does nothing until a trigger has been set through SetFlowTrigger.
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
        /// Replaces the whole collection rather than editing it, then raises change notices for
        /// Items and both hints. The width and height are stored for icon sizing, so this should
        /// run before UpdateShownIcon.
        /// </summary>
        public void InitContinueControlItems(List<ContinueControlItem> items, bool isIdle, double width, double height)
        {
            _width = width;
            _height = height;

            _items = new ObservableCollection<OverlayControlItemViewModel>();
            foreach (ContinueControlItem item in items)
            {
                _items.Add(new OverlayControlItemViewModel(item.Id, item.Name));
            }
            OnPropertyChanged("Items");
            OnPropertyChanged("ContinueHint");
            OnPropertyChanged("CancelHint");
        }

        public void UpdateContinueIcon(string imageString)
        {
            ShownIcon = ImageUtil.Base64StringToBitmapSource(imageString);
        }

        /// <summary>
        /// Continues directly only when a single item is waiting; with several items it returns and
        /// nothing is triggered.
        /// </summary>
        public void QuickStartFlow()
        {
            if (_items == null)
                return;
            if (_items.Count > 1)
                return;

            AppAction(_items[0].Id);
        }

        /// <summary>
        /// path is a pack resource path when useDefaultIcon is true and base64 image data
        /// otherwise. In both cases the icon size closest to the stored width and height is chosen,
        /// and the stream is disposed afterwards.
        /// </summary>
        public void UpdateShownIcon(string path, bool useDefaultIcon = true)
        {
            Stream stream;
            if (useDefaultIcon)
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream;
            }
            else
            {
                byte[] imageBytes = Convert.FromBase64String(path);
                stream = new System.IO.MemoryStream(imageBytes, 0, imageBytes.Length);
                stream.Write(imageBytes, 0, imageBytes.Length);
            }
            using (stream)
            {
                ImageSource shownIcon = ImageUtil.GetMostFitIcon(stream, _width, _height);
                ShownIcon = shownIcon;
            }
        }

        /// <summary>
        /// Sends every item's id in a single Terminate call.
        /// </summary>
        public void TerminateFlow()
        {
            if (_trigger != null)
            {
                var ids = _items.Select(t => t.Id).ToList();
                _trigger.Terminate(ids);
            }
        }
    }
}
