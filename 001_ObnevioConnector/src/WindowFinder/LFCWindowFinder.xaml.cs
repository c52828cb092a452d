/*
 * Drag-to-pick control for choosing a window on screen. Pressing the left button captures the
 * mouse, shows a crosshair and hides the finder image. During the drag, each move restarts a 50 ms
 * timer, so a window lookup runs only once the pointer rests. The timer tick asks the window
 * element for a boundary and draws the border overlay around it. Releasing the button collects
 * properties from the element found by the last lookup and re-raises PropertiesCollected to this
 * control's listeners. The element is a plain LFCWindowElement without a context, or an
 * LFCControlElement when WindowFinderContext is set.
 */
namespace Obnevio.Connector.WindowFinder
{
    using Obnevio.Connector.Native;
    using Obnevio.Connector.Utils;
    using System;
    using System.Diagnostics;
    using System.Runtime.ExceptionServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Cursor = System.Windows.Input.Cursor;
    using Cursors = System.Windows.Input.Cursors;
    using MessageBox = System.Windows.MessageBox;

    /// <summary>
    /// Interaction logic for LFCWindowFinder.xaml
    /// </summary>
    public partial class LFCWindowFinder : UserControl
    {
        #region fields

        private static readonly LogWrapper log = LogWrapper.GetLogger("WindowFinder.LFCWindowFinder");

        /// <summary>
        /// Setting a non-null context replaces _windowElement with an LFCControlElement and
        /// subscribes to it. Setting null leaves the current element in place.
        /// </summary>
        public static readonly DependencyProperty WindowFinderContextProperty =
            DependencyProperty.Register(
                "WindowFinderContext",
                typeof(LFCWindowFinderContext),
                typeof(LFCWindowFinder),
                    new PropertyMetadata(null, OnWindowFinderContextChanged));

        private bool _isDragging = false;

        /// <summary>
        /// Loaded from a resource in UserControl_Loaded and shown while dragging.
        /// </summary>
        private Cursor _crossCursor;

        /// <summary>
        /// Cursor saved at press and restored at release.
        /// </summary>
        private Cursor _oldCur;

        private LFCWindowElement _windowElement;

        private DispatcherTimer _watchMouseStopTimer;

        /// <summary>
        /// A single overlay window, reused and shown or hidden for every drag.
        /// </summary>
        private LFCWindowFinderBorder _border = new LFCWindowFinderBorder();

        #endregion fields

        #region events

        public event EventHandler<PropertiesCollectedEventArgs> PropertiesCollected;

        #endregion events

        #region constructors

        public LFCWindowFinder()
        {
            InitializeComponent();

            PreviewMouseLeftButtonDown += LFCWindowFinder_PreviewMouseLeftButtonDown;
            MouseMove += LFCWindowFinder_MouseMove;
            MouseLeftButtonUp += LFCWindowFinder_MouseLeftButtonUp;

            // 50 ms debounce interval. Ticks happen only after the mouse has been still this long,
            // since every move restarts the timer.
            _watchMouseStopTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(50),
            };
            _watchMouseStopTimer.Tick += WatchMouseStopTimer_Tick;
        }

        #endregion constructors

        #region properties

        public LFCWindowFinderContext WindowFinderContext
        {
            get { return (LFCWindowFinderContext)GetValue(WindowFinderContextProperty); }
            set { SetValue(WindowFinderContextProperty, value); }
        }

        /// <summary>
        /// False whenever there is no context.
        /// </summary>
        private bool IsWritableControl
        {
            get
            {
                return WindowFinderContext != null && WindowFinderContext.GetIsWritableControl();
            }
        }

        #endregion properties

        #region methods

        private static void OnWindowFinderContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LFCWindowFinder self = d as LFCWindowFinder;
            LFCWindowFinderContext context = e.NewValue as LFCWindowFinderContext;
            if (self != null && context != null)
            {
                self._windowElement = new LFCControlElement(context);
                self._windowElement.PropertiesCollected += self._windowElement_PropertiesCollected;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Uri resourceLocater = new Uri("LFC;component/Resources/crossCursor.cur", System.UriKind.Relative);
            using (System.IO.Stream resourceStream = Application.GetResourceStream(resourceLocater).Stream)
            {
                _crossCursor = new Cursor(resourceStream);
            }

            // Loaded builds the element again, replacing any element the context callback created
            // earlier.
            if (WindowFinderContext == null)
            {
                _windowElement = new LFCWindowElement();
            }
            else
            {
                _windowElement = new LFCControlElement(WindowFinderContext);
            }

            _windowElement.PropertiesCollected += _windowElement_PropertiesCollected;
        }

        private void LFCWindowFinder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            // The timer is stopped before anything else so a pending tick can't redraw the border
            // after the drag ends.
            _watchMouseStopTimer.Stop();

            _isDragging = false;
            this.Cursor = _oldCur;
            finderImage.Visibility = Visibility.Visible;

            if (_border.IsVisible)
                _border.Hide();

            // Passing true reports the window already outlined by the last tick instead of looking
            // it up again. The cursor position here only goes into the event args.
            _windowElement.CollectProperties(GetCursorPosition(), true, IsWritableControl);
        }

        private static Point GetCursorPosition()
        {
            // The WinForms Control.MousePosition gives the pointer in screen coordinates whether
            // or not the mouse is captured. These are the coordinates the window lookup and
            // DrawBorder work in.
            System.Drawing.Point mousePosition = System.Windows.Forms.Control.MousePosition;
            return new Point(mousePosition.X, mousePosition.Y);
        }

        private void LFCWindowFinder_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
                return;

            // Stop followed by Start restarts the interval, so the tick fires 50 ms after the last
            // move.
            _watchMouseStopTimer.Stop();
            _watchMouseStopTimer.Start();
        }

        private void LFCWindowFinder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
            CaptureMouse();

            _isDragging = true;
            _oldCur = this.Cursor;
            this.Cursor = _crossCursor;
            finderImage.Visibility = Visibility.Hidden;

            // Marking the press handled keeps it from reaching elements inside the control.
            e.Handled = true;
        }

        private void WatchMouseStopTimer_Tick(object sender, EventArgs e)
        {
            log.Debug("mouse timer ticks");

            // Stopped so one rest triggers one lookup, until the next move starts the timer again.
            _watchMouseStopTimer.Stop();

            Point curPos = GetCursorPosition();

            Rect boundary;

            bool result = _windowElement.GetCurrentBoundary(
                                            curPos,
                                            IsWritableControl,
                                            out boundary);

            bool designIt = false;
            // The base element already returns false for empty or tiny rectangles, so this branch
            // only acts when an override reports success with a degenerate boundary. Then a 40×40
            // square centered on the cursor is drawn and marked fake. For example, cursor (500,
            // 300) gives Rect(480, 280, 40, 40).
            if (result && (boundary.IsEmpty || boundary.Height < 0.1 || boundary.Width < 0.1))
            {
                designIt = true;
                boundary = new Rect(curPos.X - 20, curPos.Y - 20, 40, 40);
            }

            DrawBorder(boundary, designIt);
        }

        private void _windowElement_PropertiesCollected(object sender, PropertiesCollectedEventArgs e)
        {
            if (PropertiesCollected != null)
                PropertiesCollected(this, e);
        }

        private void DrawBorder(Rect boundary, bool isFakeBorder)
        {
            _border.IsFakeBorder = isFakeBorder;

            // An empty boundary, meaning no window was found, hides the overlay. A non-empty
            // boundary is drawn even when the lookup returned false.
            if (boundary.IsEmpty)
            {
                if (_border.IsVisible)
                    _border.Hide();
            }
            else
            {
                // Screen pixel coordinates are divided by the DPI ratio to get the overlay's WPF
                // units. At a ratio of 1.5, a left edge of 300 px becomes 200.
                _border.Top = boundary.Top / ScreenDPIUtil.GetYDpiRatio();
                _border.Left = boundary.Left / ScreenDPIUtil.GetXDpiRatio();
                _border.Width = boundary.Width / ScreenDPIUtil.GetXDpiRatio();
                _border.Height = boundary.Height / ScreenDPIUtil.GetYDpiRatio();
                if (!_border.IsVisible)
                    _border.Show();
            }
        }

        #endregion methods
    }
}
