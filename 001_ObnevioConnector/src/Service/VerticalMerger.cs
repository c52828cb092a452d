/*
 * Joins two screenshots stacked top to bottom into one new bitmap, where the bottom of the front
 * image and the top of the back image show the same overlapThickness rows. Half of the overlap is
 * cut from each image so the shared band appears only once. The width comes from the front image.
 */
using System.Drawing;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    public class VerticalMerger : IScreenshotMerge<Bitmap, int>
    {
        public IImageProvider<Bitmap, int> Merge(IImageProvider<Bitmap, int> frontImage, IImageProvider<Bitmap, int> backImage, int overlapThickness)
        {
            var front = frontImage.Data;
            var back = backImage.Data;
            var newWidth = front.Width;
            var newHeight = front.Height + back.Height - overlapThickness;

            Bitmap bmpMerge = new Bitmap(newWidth, newHeight);
            using (Graphics g = Graphics.FromImage(bmpMerge))
            {
                // With overlap 5, the front keeps Height-2 rows and the back skips its first 3
                // rows, which gives front.Height + back.Height - 5 rows in total.
                var frontHeight = front.Height - overlapThickness / 2;
                var frontSourceRect = new Rectangle(0, 0, front.Width, frontHeight);
                g.DrawImage(front, 0, 0, frontSourceRect, GraphicsUnit.Pixel);

                var backOffsetY = overlapThickness - overlapThickness / 2;
                var backSourceRect = new Rectangle(0, backOffsetY, back.Width, back.Height - backOffsetY);
                var backRect = new Rectangle(0, frontHeight, bmpMerge.Width, back.Height- backOffsetY);
                g.DrawImage(back, backRect, backSourceRect, GraphicsUnit.Pixel);
            }

            return new BitmapProvider(bmpMerge);
        }
    }
}
