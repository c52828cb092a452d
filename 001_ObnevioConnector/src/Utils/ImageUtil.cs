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
    }
}
