/*
 * Holds the wizard settings for a floating button: its position type, offsets, size, zoom and
 * icon. Size is a base (22x22 by default, or scaled to a custom image's aspect ratio) times
 * ZoomPercentage/100, and PercentShow's text is rebuilt whenever size or zoom is recomputed.
 * Custom offsets, drag, the overlay choice and the custom icon take effect only when PositionType
 * is CustomizePos; otherwise defaults are reported. CalculatePercentage and LoadCustomIcon restore
 * saved state. GetWindowOffset and GetCustomIcon produce the values written out, the latter as an
 * encoded icon or image.
 */
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Obnevio.Connector.Wizard.Model
{
    public class ButtonPropertyModel : LFCNotifyPropertyChangedBase
    {
        #region Events

        // This event is raised when zoom percentage is changed on UI.
        public event EventHandler PercentChanged;
        /// <summary>
        /// Raised by DisposeControls with null event args.
        /// </summary>
        public event EventHandler DisposingControls;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts at the default position with a 22x22 button at 100 percent and the built-in idle
        /// icon. Custom icon is off, so the base stays at the default.
        /// </summary>
        public ButtonPropertyModel(IApplicationOptionProvider appOptionProvider)
        {
            _appOptionProvider = appOptionProvider;

            _positionType = PositionSetType.DefaultPos;
            _showOverlayIcon = true;
            _zoomPercentage = DefaultPercent;
            _enableButtonDrag = false;

            _widthBase = DefaultWidth;
            _heightBase = DefaultHeight;

            _width = DefaultWidth;
            _height = DefaultHeight;

            // Default icon information
            _useCustomIcon = false;
            _customIconFilePath = string.Empty;
            _iconFilePath = "LFC;component/Resources/idle.ico";

            _percentShow = string.Format(LFCDialogRes.SizeAndPercentageDisplay, DefaultWidth, DefaultHeight, DefaultPercent);
        }

        #endregion

        #region Public properties
        /// <summary>
        /// The handle comes from the option provider only for CustomizePos; any other position type
        /// yields 0.
        /// </summary>
        public int AppWindowHandle
        {
            get
            {
                if (PositionType == PositionSetType.CustomizePos)
                {
                    return _appOptionProvider.AppWindowHandle;
                }

                return 0;
            }
        }

        public bool PositionSetterEnabled
        {
            // True only for a positive handle, so it is also false whenever the position type is
            // not CustomizePos.
            get { return AppWindowHandle > 0; }
        }

        public PositionSetType PositionType
        {
            get
            {
                return _positionType;
            }

            set
            {
                if (value == _positionType)
                    return;

                _positionType = value;
                OnPropertyChanged("PositionType");
                // Both dependents derive from PositionType, so bindings must re-read them.
                OnPropertyChanged("AppWindowHandle");
                OnPropertyChanged("PositionSetterEnabled");
            }
        }

        public bool ShowOverlayIcon
        {
            get
            {
                return _showOverlayIcon;
            }

            set
            {
                if (value == _showOverlayIcon)
                {
                    return;
                }

                _showOverlayIcon = value;
                OnPropertyChanged("ShowOverlayIcon");
            }
        }

        public string PercentShow
        {
            get
            {
                return _percentShow;
            }

            set
            {
                if (value == _percentShow)
                    return;

                _percentShow = value;
                OnPropertyChanged("PercentShow");
            }
        }

        public int ZoomPercentage
        {
            get
            {
                return _zoomPercentage;
            }

            set
            {
                if (value == _zoomPercentage)
                    return;

                _zoomPercentage = value;
                OnPropertyChanged("ZoomPercentage");

                // Runs before PercentChanged so handlers see the resized Width and Height.
                UpdateSizeAndDisplayText();

                if (PercentChanged != null)
                {
                    // The event args are null, not EventArgs.Empty.
                    PercentChanged(this, null);
                }
            }
        }

        public int XOffset
        {
            get
            {
                return _xOffset;
            }

            set
            {
                if (value == _xOffset)
                    return;

                _xOffset = value;
                OnPropertyChanged("XOffset");
            }
        }

        public int YOffset
        {
            get
            {
                return _yOffset;
            }

            set
            {
                if (value == _yOffset)
                    return;

                _yOffset = value;
                OnPropertyChanged("YOffset");
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                if (value == _width)
                    return;

                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }

            set
            {
                if (value == _height)
                    return;

                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public bool EnableButtonDrag
        {
            get
            {
                return _enableButtonDrag;
            }

            set
            {
                if (value == _enableButtonDrag)
                    return;

                _enableButtonDrag = value;
                OnPropertyChanged("EnableButtonDrag");
            }
        }

        public bool UseCustomIcon
        {
            get
            {
                return _useCustomIcon;

            }

            set
            {
                if (value == _useCustomIcon)
                {
                    return;
                }

                _useCustomIcon = value;
                OnPropertyChanged("UseCustomIcon");
            }
        }

        public string CustomIconFilePath
        {
            get
            {
                return _customIconFilePath;
            }

            set
            {
                if (value == _customIconFilePath)
                {
                    return;
                }

                _customIconFilePath = value;
                OnPropertyChanged("CustomIconFilePath");

                // Turns the custom icon on before IconFilePath is set, so UpdateWidthAndHeighBase
                // measures the new image instead of resetting to the default base.
                UseCustomIcon = true;
                IconFilePath = _customIconFilePath;
            }
        }

        public string IconFilePath
        {
            get
            {
                return _iconFilePath;
            }
            set
            {
                if (value == _iconFilePath)
                {
                    return;
                }
                _iconFilePath = value;
                // Base first, then size, so the button keeps the current zoom but takes the new
                // image's aspect ratio. The Bitmap constructor used there throws for a file it
                // cannot open.
                UpdateWidthAndHeighBase();
                UpdateSizeAndDisplayText();
                OnPropertyChanged("IconFilePath");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set offset info of Button.
        /// Those information will be send to Background.
        /// </summary>
        public void SetOffsetInfo(int xOffset, int yOffset)
        {
            XOffset = xOffset;
            YOffset = yOffset;
        }

        /// <summary>
        /// Non-custom positions always show the overlay icon; only CustomizePos honours
        /// ShowOverlayIcon.
        /// </summary>
        public bool IsOverlayIconShown()
        {
            if (PositionType == PositionSetType.CustomizePos)
            {
                return _showOverlayIcon;
            }
            else
            {
                return true;
            }
        }

        public bool IsDragEnabled()
        {
            // Drag is possible only in CustomizePos.
            return PositionType == PositionSetType.CustomizePos ? EnableButtonDrag : false;
        }

        /// <summary>
        /// Returns an encoded icon only for CustomizePos with a custom icon and a path. Ico files
        /// are read as icons, known image files as images, and anything else goes through
        /// RetrieveStringFromAbnormalImage. Any exception falls back to that same routine, which
        /// returns null if neither reader succeeds.
        /// </summary>
        public LFCCustomIcon GetCustomIcon()
        {

            if (PositionType == PositionSetType.CustomizePos && UseCustomIcon && !string.IsNullOrEmpty(IconFilePath))
            {
                try
                {
                    if (ImageUtil.IsIcoFile(IconFilePath))
                    {
                        return RetrieveStringFromIcoFile(IconFilePath);
                    }
                    else if (ImageUtil.IsImageFile(IconFilePath))
                    {
                        return RetrieveStringFromImageFile(IconFilePath);
                    }
                    else
                    {
                        return RetrieveStringFromAbnormalImage(IconFilePath);
                    }
                }
                catch (Exception) //if we couldn't parse the file into an icon then we'll let user export anyway
                {
                    return RetrieveStringFromAbnormalImage(IconFilePath);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns "x,y,width,height". In CustomizePos a stored zero offset counts as unset: it is
        /// replaced by its default and written back into XOffset or YOffset. For example, XOffset
        /// 0, YOffset 15 and 30x30 give "-180,15,30,30", or "-300,15,30,30" for background. Other
        /// positions ignore the stored values and give "-180,0,22,22" or "-300,0,22,22".
        /// </summary>
        public string GetWindowOffset(bool isBackground)
        {
            if (PositionType == PositionSetType.CustomizePos)
            {
                if (XOffset == 0)
                {
                    XOffset = isBackground ? DefaultBackgroundXOffset : DefaultXOffset;
                }
                if (YOffset == 0)
                {
                    YOffset = DefaultYOffset;
                }

                return string.Format("{0},{1},{2},{3}", XOffset, YOffset, Width, Height);
            }

            if (isBackground)
            {
                return string.Format("{0},{1},{2},{3}", DefaultBackgroundXOffset, DefaultYOffset, DefaultWidth, DefaultHeight);
            }

            return string.Format("{0},{1},{2},{3}", DefaultXOffset, DefaultYOffset, DefaultWidth, DefaultHeight);
        }

        /// <summary>
        /// Initialize Button options' value accroding to the un-zoomed button position and size
        /// </summary>
        public void CalculatePercentage(int xoffset, int yOffset, int width, int height)
        {
            XOffset = xoffset;
            YOffset = yOffset;
            Width = width;
            Height = height;

            // The shorter side gets the default 22 and the other is scaled in integer arithmetic,
            // with width and height used as divisors, so both are expected to be positive.
            // Example: 44x22 gives base 44x22 and zoom 100*44/44 = 100; 33x33 gives base 22x22 and
            // zoom 3300/22 = 150.
            if (Width > Height)
            {
                _heightBase = DefaultHeight;
                _widthBase = DefaultHeight * Width / Height;
            }
            else if (Width < Height)
            {
                _widthBase = DefaultWidth;
                _heightBase = DefaultWidth * Height / Width;
            }
            else //( Width == Height )
            {
                _widthBase = DefaultWidth;
                _heightBase = DefaultHeight;
            }

            // Written to the field, not the property, so no PercentChanged is raised and
            // UpdateSizeAndDisplayText does not rescale the restored Width and Height.
            _zoomPercentage = (DefaultPercent * Width) / _widthBase;
            PercentShow = String.Format(LFCDialogRes.SizeAndPercentageDisplay, _width, _height, _zoomPercentage);
        }

        /// <summary>
        /// Reload custom icon from profile
        /// </summary>
        /// <param name="customIcon"></param>
        /// <returns>Icon full path after loading</returns>
        public string LoadCustomIcon(LFCCustomIcon customIcon)
        {
            if (customIcon != null)
            {
                // Decodes the saved base64 into a new temp file named by a GUID, so each call
                // creates a fresh file.
                string newIconFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("D"));
                ImageUtil.Base64StringToFile(customIcon.Value, newIconFilePath);
                // Set on the field, skipping the setter, so the restored base, size and zoom stay
                // as they are and no IconFilePath change is raised.
                _iconFilePath = newIconFilePath;
                UseCustomIcon = true;
                return newIconFilePath;
            }
            return null;
        }
        #endregion

        #region Private Methods

        private void UpdateSizeAndDisplayText()
        {
            // Integer division truncates: base 22 at zoom 150 gives 3300/100 = 33, and at 33
            // percent gives 726/100 = 7.
            Width = Convert.ToInt32((_widthBase * _zoomPercentage) / DefaultPercent);
            Height = Convert.ToInt32((_heightBase * _zoomPercentage) / DefaultPercent);

            PercentShow = String.Format(LFCDialogRes.SizeAndPercentageDisplay, _width, _height, _zoomPercentage);
        }

        /// <summary>
        /// The base stays 22x22 unless a custom icon is on. With one, the image's width/height
        /// ratio sets the base: 64x32 (ratio 2) gives 44x22, and 32x64 (ratio 0.5) gives 22x44.
        /// Convert.ToInt32 rounds the float result to the nearest integer.
        /// </summary>
        private void UpdateWidthAndHeighBase()
        {
            if (!_useCustomIcon)
            {
                _widthBase = DefaultWidth;
                _heightBase = DefaultHeight;
                return;
            }

            float ratio;
            // The using block releases the image file once it has been measured.
            using (Bitmap imageBitmap = new Bitmap(_iconFilePath))
            {
                ratio = Convert.ToSingle(imageBitmap.Width) / imageBitmap.Height;
            }

            if (ratio == 1)
            {
                _widthBase = DefaultWidth;
                _heightBase = DefaultHeight;
            }
            else if (ratio < 1)
            {
                _widthBase = DefaultWidth;
                _heightBase = Convert.ToInt32(_widthBase / ratio);
            }
            else
            {
                _heightBase = DefaultHeight;
                _widthBase = Convert.ToInt32(_heightBase * ratio);
            }
        }

        /// <summary>
        /// Convert a ico file to base64 encoded string
        /// </summary>
        private LFCCustomIcon RetrieveStringFromIcoFile(string filePath)
        {
            string value;
            using (Icon imageIcon = new Icon(filePath))
            {
                value = imageIcon.IconToBase64String();
            }

            return new LFCCustomIcon()
            {
                Type = "Icon",
                Value = value
            };
        }

        /// <summary>
        /// Convert an image file to base64 encoded string
        /// </summary>
        private LFCCustomIcon RetrieveStringFromImageFile(string filePath)
        {
            string value;
            using (Image image = Image.FromFile(filePath, true))
            {
                // Images larger than 64x64 are resized and stored as BMP; smaller ones keep their
                // own format.
                if (image.IsOversize(CustomIconMaxWidth, CustomIconMaxHeight)) //resize it if the image size is too big
                {
                    Bitmap icoImage = image.ResizeImage(CustomIconMaxWidth, CustomIconMaxHeight);
                    value = icoImage.ImageToBase64String(ImageFormat.Bmp);
                }
                else
                {
                    value = image.ImageToBase64String(image.RawFormat); //use the raw image format
                }
            }
            return new LFCCustomIcon()
            {
                Type = "Image",
                Value = value
            };
        }

        /// <summary>
        /// Tries the image reader first, then the icon reader; if both fail it yields null instead
        /// of an exception.
        /// </summary>
        private LFCCustomIcon RetrieveStringFromAbnormalImage(string filePath)
        {
            LFCCustomIcon lfcIcon;

            try
            {
                lfcIcon = RetrieveStringFromImageFile(filePath);
            }
            catch
            {
                try
                {
                    lfcIcon = RetrieveStringFromIcoFile(filePath); //try retrieving an icon
                }
                catch
                {
                    lfcIcon = null;
                }
            }

            return lfcIcon;
        }

        /// <summary>
        /// Send notification to dispose dialogs which could block automation which disposes this model.
        /// </summary>
        public void DisposeControls()
        {
            DisposingControls?.Invoke(this, null);
        }
        #endregion

        #region Fields
        // button options
        private const int DefaultXOffset = -180;
        private const int DefaultBackgroundXOffset = -300;
        private const int DefaultYOffset = 0;

        private const int DefaultWidth = 22;
        private const int DefaultHeight = 22;

        /// <summary>
        /// The 100 that ZoomPercentage is divided by when scaling the base.
        /// </summary>
        private const int DefaultPercent = 100;

        /// <summary>
        /// Size limit applied by RetrieveStringFromImageFile.
        /// </summary>
        private const int CustomIconMaxWidth = 64;
        private const int CustomIconMaxHeight = 64;

        private PositionSetType _positionType;
        private bool _showOverlayIcon;

        private int _xOffset;
        private int _yOffset;
        /// <summary>
        /// Unzoomed size at 100 percent; Width and Height are these times ZoomPercentage/100.
        /// </summary>
        private int _widthBase;
        private int _heightBase;
        private int _width;
        private int _height;
        private string _percentShow;
        private int _zoomPercentage;
        private bool _enableButtonDrag;

        // icon options
        private bool _useCustomIcon;
        private string _customIconFilePath;
        private string _iconFilePath;

        private IApplicationOptionProvider _appOptionProvider;
        #endregion
    }
}
