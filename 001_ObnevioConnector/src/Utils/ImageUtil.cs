using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Images of the overlay and continue buttons: custom icons are kept as base64 text in the
    /// profile.
    /// </summary>
    internal static class ImageUtil
    {
        public static ImageSource Base64StringToBitmapSource(string base64)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
            {
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>
        /// The frame of an icon (or the image itself) whose size is nearest to width x height, the
        /// larger frame winning a tie.
        /// </summary>
        public static ImageSource GetMostFitIcon(Stream stream, double width, double height)
        {
            stream.Position = 0;
            var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            return decoder.Frames
                .OrderBy(f => Math.Abs(f.PixelWidth - width) + Math.Abs(f.PixelHeight - height))
                .ThenByDescending(f => f.PixelWidth)
                .First();
        }

        public static bool IsIcoFile(string path)
        {
            return StartsWith(path, new byte[] { 0, 0, 1, 0 });
        }

        /// <summary>
        /// PNG, JPEG, GIF or BMP, told by the first bytes of the file.
        /// </summary>
        public static bool IsImageFile(string path)
        {
            return StartsWith(path, new byte[] { 0x89, 0x50, 0x4E, 0x47 }) || StartsWith(path, new byte[] { 0xFF, 0xD8 })
                || StartsWith(path, new byte[] { 0x47, 0x49, 0x46 }) || StartsWith(path, new byte[] { 0x42, 0x4D });
        }

        public static void Base64StringToFile(string base64, string path)
        {
            File.WriteAllBytes(path, Convert.FromBase64String(base64));
        }

        private static bool StartsWith(string path, byte[] magic)
        {
            var head = new byte[magic.Length];
            using (var fs = File.OpenRead(path))
            {
                return fs.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(magic);
            }
        }

        public static string IconToBase64String(this System.Drawing.Icon icon)
        {
            using (var stream = new MemoryStream())
            {
                icon.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static string ImageToBase64String(this System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static bool IsOversize(this System.Drawing.Image image, int maxWidth, int maxHeight)
        {
            return image.Width > maxWidth || image.Height > maxHeight;
        }

        /// <summary>
        /// A copy that fits in the given size and keeps the image's proportions.
        /// </summary>
        public static System.Drawing.Bitmap ResizeImage(this System.Drawing.Image image, int maxWidth, int maxHeight)
        {
            double scale = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
            int width = Math.Max(1, (int)(image.Width * scale));
            int height = Math.Max(1, (int)(image.Height * scale));
            var bitmap = new System.Drawing.Bitmap(width, height);
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return bitmap;
        }
    }
}
