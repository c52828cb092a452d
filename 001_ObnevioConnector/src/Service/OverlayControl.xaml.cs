/*
 * A WPF window that places an action button over the window whose handle is passed to the
 * constructor, and tells single presses from multiple presses on that button. One press opens the
 * flow menu when idle; several presses within the system double-click time quick-start a flow.
 * While a flow runs, three dots cycle as a busy animation. When drag is enabled and the Move box
 * is checked, the window can be dragged within the target window's rectangle. The drag fields are
 * set on button down, read on mouse move, and used again on button up and by the click timer. The
 * owner receives DragCompleted, ResetButtonPosition, MoveFinished and SplitProfiles events.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.UIAutomation;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Workflow;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Interaction logic for OverlayControl.xaml
    /// </summary>
    public partial class OverlayControl : Window
    {
        /// <summary>
        /// Holds items, icons and the idle state; it is the DataContext, and its IdleStateChanged
        /// event drives the dot animation.
        /// </summary>
        private readonly OverlayControlViewModel _viewModel;
        /// <summary>
        /// Non-null only while the dot animation runs; HideDot uses null to mean nothing is
        /// running.
        /// </summary>
        private DispatcherTimer _watchDotTimer;
        /// <summary>
        /// Created on the first press of a click sequence and set back to null in ClickTimerTick,
        /// so a non-null value means a sequence is being counted.
        /// </summary>
        private DispatcherTimer _clickTimer;
        /// <summary>
        /// Animation stage from 0 to 3, advanced by WatchDotTimerTick; ShowDot does not reset it,
        /// so a restarted animation resumes mid-cycle.
        /// </summary>
        private int _stageCount;
        /// <summary>
        /// Window whose screen rectangle, read at each drag start, bounds where the overlay may be
        /// dragged.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// _isDragging is true from a move-mode button press to its release; _isDragged becomes
        /// true only once the window has actually moved during that press.
        /// </summary>
        private bool _isDragging = false;
        private bool _isDragged = false;
        /// <summary>
        /// Target window bounds in physical pixels, captured at button down.
        /// </summary>
        private double _rectLeft;
        private double _rectRight;
        private double _rectTop;
        private double _rectBottom;
        /// <summary>
        /// Cursor position in physical pixels at button down; _clickLeft and _clickTop hold the
        /// overlay's position at that moment, also in physical pixels.
        /// </summary>
        private POINT _clickPostion = new POINT();
        private double _clickLeft;
        private double _clickTop;
        /// <summary>
        /// Mirrors the Move check box and is also cleared directly when a drag cannot start or
        /// focus is lost.
        /// </summary>
        private bool _isMoveChecked = false;
        private bool _enableDrag = false;
        private bool _enableSplit = false;
        private bool _enableDots = false;
        /// <summary>
        /// Presses are counted only while _enableCountClickTimes is true; ClickTimerTick turns it
        /// off while it decides, and ClearClickCount turns it back on.
        /// </summary>
        private int _clickCount;
        private bool _enableCountClickTimes;
        /// <summary>
        /// Compared with cursor deltas in whole physical pixels, so any movement of one pixel or
        /// more passes.
        /// </summary>
        private readonly double MoveDistanceThreshold = 0.5;
        /// <summary>
        /// Setting this shows or collapses the Move, Reset and separator items together.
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
        /// Read by UpdateFlowStatus and OnIdleStateChanged; setting it alone neither starts nor
        /// stops the animation.
        /// </summary>
        public bool EnableDots
        {
            get
            {
                return _enableDots;
            }
            set
            {
                _enableDots = value;
            }
        }
        public bool EnableSplit
        {
            get
            {
                return _enableSplit;
            }
            set
            {
                _enableSplit = value;
                if (_enableSplit)
                {
                    SplitCheckBox.Visibility = Visibility.Visible;
                }
                else
                {
                    SplitCheckBox.Visibility = Visibility.Collapsed;   
                }
            }
        }
        /// <summary>
        /// Raised when dragging is completed, which means user releases left mouse button
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> DragCompleted;
        /// <summary>
        /// Raised when user Chooses to reset button position by right clicking
        /// </summary>
        public event EventHandler<RoutedEventArgs> ResetButtonPosition;
        /// <summary>
        /// Raised when user Finishes the click the move button
        /// </summary>
        public event EventHandler<EventArgs> MoveFinished;
        /// <summary>
        /// Raised when user Finishes the click the split profiles button
        /// </summary>
        public event EventHandler<EventArgs> SplitProfiles;
        /// <summary>
        /// The int handle is wrapped as an IntPtr for GetWindowRect. Mouse handlers are added with
        /// handledEventsToo set to true, so drag tracking still sees presses that child controls
        /// such as the button mark as handled. ClearClickCount arms click counting before the first
        /// press.
        /// </summary>
        public OverlayControl(int handle)
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            _stageCount = 0;

            _viewModel = new OverlayControlViewModel();
            _viewModel.IdleStateChanged += this.OnIdleStateChanged;
            this.DataContext = _viewModel;

            _handle = new IntPtr(handle);

            this.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.controlMouseLeftButtonDown), true);
            this.AddHandler(MouseMoveEvent, new System.Windows.Input.MouseEventHandler(this.controlMouseMove), true);
            this.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.controlMouseLeftButtonUp), true);

            ClearClickCount();
        }

        public void SetFlowTrigger(IFlowTrigger trigger)
        {
            _viewModel.SetFlowTrigger(trigger);
        }

        public void UpdateItems(OverlayControlContent content, bool isIdle)
        {
            // Passes the window's current Width and Height to the view model along with the items.
            _viewModel.InitOverlayControlItems(content.Items, isIdle, this.Width, this.Height);
        }

        public void UpdateShownIcon(string iconPath)
        {
            _viewModel.UpdateShownIcon(iconPath, true);
        }

        public void UpdateCustomIcon(LFCCustomIcon customIcon)
        {
            // A null icon falls back to the built-in idle icon. Type is matched case-insensitively
            // against Image and Icon, and any other type leaves the icon unchanged.
            if (customIcon == null)
            {
                UpdateShownIcon("LFC;component/Resources/idle.ico");
            } 
            else
            {
                if(customIcon.Type.Equals("Image", StringComparison.OrdinalIgnoreCase))
                {
                    _viewModel.UpdateOverlayIcon(customIcon.Value);
                }
                else if (customIcon.Type.Equals("Icon", StringComparison.OrdinalIgnoreCase))
                {
                    _viewModel.UpdateShownIcon(customIcon.Value, false);
                }
            }
        }

        /// <summary>
        /// Does nothing when no animation timer exists. In that case the dots keep whatever
        /// visibility they had.
        /// </summary>
        public void HideDot()
        {
            if (_watchDotTimer != null)
            {
                _watchDotTimer.Stop();
                _watchDotTimer = null;

                leftDot.Visibility = Visibility.Hidden;
                midDot.Visibility = Visibility.Hidden;
                rightDot.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Any running timer is stopped and replaced, so only one timer ticks. At 500 ms per stage,
        /// the four-stage cycle takes two seconds.
        /// </summary>
        public void ShowDot()
        {
            if (_watchDotTimer != null)
            {
                _watchDotTimer.Stop();
            }
            _watchDotTimer = new DispatcherTimer();
            _watchDotTimer.Interval = TimeSpan.FromMilliseconds(500);
            _watchDotTimer.Tick += WatchDotTimerTick;
            _watchDotTimer.Start();
        }

        public void UpdateFlowStatus(bool isIdle)
        {
            _viewModel.UpdateIdleState(isIdle);
            // Dots run only when a flow is busy and dots are enabled; every other case stops them.
            if(!isIdle && EnableDots)
            {
                ShowDot();
            }
            else
            {
                HideDot();
            }
        }

        /// <summary>
        /// Do something after moving completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AfterLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Ends move mode and raises MoveFinished when focus is lost, but not while the
            // position menu is open, so the user can still choose from it.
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

        private void AfterGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Marked handled; whether the position menu appears is decided on button up.
        /// </summary>
        private void actionButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void actionButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The position menu is offered only when drag or split is enabled and no flow is
            // running; otherwise the release is marked handled instead.
            if ((_enableDrag || _enableSplit) && _viewModel.IsIdle)
            {
                if (Methods.GetPhysicalCursorPos(out POINT point))
                {
                    positionMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
                    // The cursor is in physical pixels and the menu offset is in WPF units, so it
                    // is divided by the DPI ratio; with a ratio of 1.5, cursor X 300 gives offset
                    // 200.
                    positionMenu.HorizontalOffset = point.X / ScreenDPIUtil.GetXDpiRatio();
                    positionMenu.VerticalOffset = point.Y/ ScreenDPIUtil.GetYDpiRatio();
                    positionMenu.IsOpen = true;
                }

            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The first press starts a one-shot timer at the system double-click interval, and each
        /// press before it fires adds to the count. This also runs for presses that begin a drag,
        /// so ShowFlowMenu and QuickStartFlow check the move state.
        /// </summary>
        private void actionButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_enableCountClickTimes)
            {
                if (_clickTimer == null)
                {
                    _clickTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, SystemInformation.DoubleClickTime), DispatcherPriority.Background, new EventHandler(ClickTimerTick), Dispatcher.CurrentDispatcher);
                    _clickTimer.Start();
                }
                IncreaseClickCount();
            }
        }

        /// <summary>
        /// When the interval ends, one press opens the flow menu and two or more quick-start a
        /// flow; three quick presses also quick-start. Counting is then cleared and re-armed for
        /// the next sequence.
        /// </summary>
        private void ClickTimerTick(object sender, EventArgs e)
        {
            if (_clickTimer != null)
            {
                _enableCountClickTimes = false;
                _clickTimer.Stop();
                _clickTimer = null;
                if (_clickCount <= 1)
                {
                    ShowFlowMenu();
                }
                else
                {
                    QuickStartFlow();
                }
                ClearClickCount();
            }
        }

        private void IncreaseClickCount()
        {
            _clickCount += 1;
        }

        private void ClearClickCount()
        {
            _clickCount = 0;
            _enableCountClickTimes = true;
        }
        private void ShowFlowMenu()
        {
            // The timer fires after release, and _isDragged is still set from that press, so a
            // press that moved the window does not also open the menu.
            if (!_isDragged && !_isMoveChecked)
            {
                _isDragging = false;
                if (_viewModel.IsIdle)
                {
                    // Opens below the action button, and only when no flow is running.
                    flowMenus.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    flowMenus.PlacementTarget = actionButton;
                    flowMenus.IsOpen = true;
                }
            }
        }

        private void QuickStartFlow()
        {
            // Not run in move mode, so repeated presses meant for dragging do not start a flow.
            if (!_isMoveChecked)
            {
                _viewModel.QuickStartFlow();
            }
        }

        /// <summary>
        /// Control dragging of overlay control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared on every press so that _isDragged describes only the current press.
            _isDragged = false;

            if (_enableDrag && _isMoveChecked)
            {
                _isDragging = true;
                if (Methods.GetPhysicalCursorPos(out _clickPostion))
                {
                    RECT appArea = new RECT();
                    // If the target rectangle cannot be read, move mode is abandoned fully,
                    // including the check box and cursor, instead of dragging without bounds.
                    if (!Methods.GetWindowRect(_handle, out appArea))
                    {
                        _isDragged = false;
                        _isDragging = false;
                        _isMoveChecked = false;
                        MoveCheckBox.IsChecked = false;
                        this.Cursor = null;
                        return;
                    }

                    _rectLeft = appArea.Left;
                    _rectRight = appArea.Right;
                    _rectTop = appArea.Top;
                    _rectBottom = appArea.Bottom;

                    // The overlay's DIP position is scaled to physical pixels, so all drag
                    // arithmetic uses one unit.
                    _clickLeft = this.Left * ScreenDPIUtil.GetXDpiRatio();
                    _clickTop = this.Top * ScreenDPIUtil.GetYDpiRatio();
                }
            }
        }

        /// <summary>
        /// Control dragging of overlay control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controlMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_enableDrag && _isMoveChecked && _isDragging)
            {
                if (Methods.GetPhysicalCursorPos(out POINT point))
                {
                    // The new position is the start position plus the cursor delta; with a press
                    // at (500,300), the overlay at (400,250) and the cursor at (520,310), the
                    // result is (420,260).
                    double left = point.X - _clickPostion.X + _clickLeft;
                    double top = point.Y - _clickPostion.Y + _clickTop;

                    // A step is applied only when it keeps the whole overlay, sized in physical
                    // pixels, inside the target rectangle. For a right edge of 1920, width 100 and
                    // ratio 1.5, left may reach at most 1770; beyond that the overlay stays at its
                    // last accepted position.
                    if ((Math.Abs(point.X - _clickPostion.X) > MoveDistanceThreshold || Math.Abs(point.Y - _clickPostion.Y) > MoveDistanceThreshold)
                        && left >= _rectLeft && left <= _rectRight - this.Width * ScreenDPIUtil.GetXDpiRatio()
                       && top >= _rectTop && top <= _rectBottom - this.Height * ScreenDPIUtil.GetYDpiRatio())
                    {
                        // Converted back to DIPs for Left and Top.
                        this.Left =  left / ScreenDPIUtil.GetXDpiRatio();
                        this.Top = top / ScreenDPIUtil.GetYDpiRatio();
                        _isDragged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Control dragging of overlay control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void controlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_enableDrag && _isMoveChecked && _isDragging && _isDragged)
            {
                // DragCompleted is raised before the final clamping below, so handlers read the
                // position before any adjustment.
                DragCompleted?.Invoke(sender, e);
                float xRatio = ScreenDPIUtil.GetXDpiRatio();
                float yRatio = ScreenDPIUtil.GetYDpiRatio();

                // Left and Top are compared with the target bounds divided by the DPI ratios and
                // pulled back inside if past an edge.
                if (this.Left < _rectLeft / xRatio)
                {
                    this.Left = _rectLeft / xRatio;
                }
                else if (this.Left > (_rectRight - this.Width) / xRatio)
                {
                    this.Left = (_rectRight - this.Width) / xRatio;
                }

                if (this.Top < _rectTop / yRatio)
                {
                    this.Top = _rectTop / yRatio;
                }
                else if (this.Top > (_rectBottom - this.Height) / yRatio)
                {
                    this.Top = (_rectBottom - this.Height) / yRatio;
                }
            }
            // Cleared on every release. _isDragged is kept until the next press, because the click
            // timer reads it after release.
            _isDragging = false;
        }

        private void MoveChecked(object sender, RoutedEventArgs e)
        {
            // Enters move mode and shows the move cursor; dragging itself still requires
            // EnableDrag.
            _isMoveChecked = true;
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        private void MoveUnChecked(object sender, RoutedEventArgs e)
        {
            _isMoveChecked = false;
            this.Cursor = null;
        }

        private void ResetPosition(object sender, RoutedEventArgs e)
        {
            // Only raises the event; any repositioning is done by the subscriber.
            if (ResetButtonPosition != null)
            {
                ResetButtonPosition(sender, e);
            }
        }

        private void WatchDotTimerTick(object sender, EventArgs e)
        {
            // Stage 0 shows the left dot, stage 1 the left and middle dots, stage 2 all three, and
            // stage 3 none.
            switch (_stageCount)
            {
                case 0:
                    leftDot.Visibility = Visibility.Visible;
                    midDot.Visibility = Visibility.Hidden;
                    rightDot.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    leftDot.Visibility = Visibility.Visible;
                    midDot.Visibility = Visibility.Visible;
                    rightDot.Visibility = Visibility.Hidden;
                    break;
                case 2:
                    leftDot.Visibility = Visibility.Visible;
                    midDot.Visibility = Visibility.Visible;
                    rightDot.Visibility = Visibility.Visible;
                    break;
                case 3:
                    leftDot.Visibility = Visibility.Hidden;
                    midDot.Visibility = Visibility.Hidden;
                    rightDot.Visibility = Visibility.Hidden;
                    break;
            }
            _stageCount++;
            // Wraps back to 0 after stage 3, so the cycle repeats.
            _stageCount = _stageCount < 0 || _stageCount > 3 ? 0 : _stageCount;
        }

        private void OnIdleStateChanged(object sender, EventArgs e)
        {
            // Follows only EnableDots, not the new idle value, so enabled dots restart on every
            // idle change.
            if (EnableDots)
            {
                ShowDot();
            }
            else
            {
                HideDot();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops the animation timer so it no longer ticks against the closing window.
            if (_watchDotTimer != null)
            {
                _watchDotTimer.Stop();
                _watchDotTimer = null;
            }

            base.OnClosing(e);
        }

        private void SplitCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SplitProfiles != null)
            {
                // Forwards the check box as sender, with empty event args.
                SplitProfiles(sender, new EventArgs());
            }
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left button on this canvas asks the view model to terminate the
            // current flow.
            _viewModel.TerminateFlow();
        }
    }
}
