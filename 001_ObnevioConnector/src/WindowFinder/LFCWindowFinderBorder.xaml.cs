/*
 * Borderless overlay window that outlines the window under the cursor, in red by default. Its
 * private view model exposes the brush and two opposite flags, IsFakeBorder and IsRealBorder, for
 * the XAML to bind to. Once loaded, it adds the tool-window and transparent extended styles to its
 * own handle. This keeps it off the taskbar and Alt+Tab list and makes it transparent to mouse hit
 * testing, so it doesn't sit between the pointer and the window being picked.
 */
namespace Obnevio.Connector.WindowFinder
{
    using Obnevio.Connector.Native;
    using Obnevio.Connector.Wpf;
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for LFCWindowFinderBorder.xaml
    /// </summary>
    public partial class LFCWindowFinderBorder : Window
    {
        #region constants

        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_TRANSPARENT = 0x00000020;

        #endregion constants

        #region fields

        private readonly ViewModel _model;

        #endregion fields

        #region constructors

        public LFCWindowFinderBorder()
            : this(Brushes.Red)
        { }

        public LFCWindowFinderBorder(Brush brush)
        {
            InitializeComponent();
            _model = new ViewModel(brush);
            DataContext = _model;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Set before each draw. True means the outline is a placeholder square, not a real
        /// window's bounds.
        /// </summary>
        public bool IsFakeBorder
        {
            get
            {
                return _model.IsFakeBorder;
            }
            set
            {
                _model.IsFakeBorder = value;
            }
        }

        #endregion properties

        #region event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var wndHelper = new WindowInteropHelper(this);
            int exStyle = Methods.GetWindowLong(wndHelper.Handle, GWLParameter.GWL_EXSTYLE);
            // OR-ing the two bits in keeps every extended style the window already had.
            exStyle |= WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT;
            Methods.SetWindowLong(wndHelper.Handle, GWLParameter.GWL_EXSTYLE, (System.IntPtr)exStyle);
        }

        #endregion event handlers

        private class ViewModel : LFCNotifyPropertyChangedBase
        {
            private bool _isFakeBorder;

            private Brush _brush;

            public ViewModel(Brush brush)
            {
                _brush = brush;
            }

            public bool IsFakeBorder
            {
                get
                {
                    return _isFakeBorder;
                }
                set
                {
                    // Setting the same value raises no notifications.
                    if (value == _isFakeBorder) return;
                    _isFakeBorder = value;

                    OnPropertyChanged("IsFakeBorder");
                    // IsRealBorder is derived from the same field, so bindings on it must be told
                    // it changed too.
                    OnPropertyChanged("IsRealBorder");
                }
            }

            public Brush RealBorderBrush
            {
                get
                {
                    return _brush;
                }
            }

            public bool IsRealBorder
            {
                get
                {
                    return !_isFakeBorder;
                }
            }
        }
    }
}
