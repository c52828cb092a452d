/*
 * Holds, for one scrollable region, a rectangle and a z-index per slot in two parallel arrays
 * sized by the constructor, and compares two regions slot by slot. IsParentScrolling tests whether
 * the other region encloses this one, with equal z-indexes and the same relative offsets between
 * non-empty slots. IsEqualRegion tests exact equality. Both loops index the other region up to
 * this region's length, so the other region needs at least as many slots or the loop throws
 * IndexOutOfRangeException.
 */
using System.Windows;

namespace Obnevio.Connector.Service
{
    public sealed class ScrollingRegion
    {
        public ScrollingRegion(int rectCount)
        {
            Rectangles = new Rect[rectCount];
            ZIndexes = new int[rectCount];
        }

        public Rect[] Rectangles { get; private set; }

        public int[] ZIndexes { get; private set; }

        /// <summary>
        /// A region is never its own parent. Empty slots of this region are skipped, but each
        /// non-empty slot needs a non-empty rectangle in the other region that contains it.
        /// </summary>
        public bool IsParentScrolling(ScrollingRegion otherRegion)
        {
            if (otherRegion == this)
            {
                return false;
            }

            int firstNonEmptyRectIndex = -1;

            for (int i = 0; i < Rectangles.Length; i++)
            {
                if (this.ZIndexes[i] != otherRegion.ZIndexes[i])
                {
                    return false;
                }

                Rect rect1 = Rectangles[i];
                Rect rect2 = otherRegion.Rectangles[i];

                if (rect1.IsEmpty)
                {
                    continue;
                }

                if (rect2.IsEmpty)
                {
                    return false;
                }

                if (!rect2.Contains(rect1))
                {
                    return false;
                }

                // The first non-empty slot becomes the reference point; later non-empty slots are
                // checked against it.
                if (firstNonEmptyRectIndex != -1)
                {
                    // Offsets from the reference slot must agree in both regions: if this region's
                    // slots sit at top 10 and 40 (gap 30), the other region's tops must also
                    // differ by 30, and the same holds for left.
                    if (rect1.Top - Rectangles[firstNonEmptyRectIndex].Top != rect2.Top - otherRegion.Rectangles[firstNonEmptyRectIndex].Top
                            || rect1.Left - Rectangles[firstNonEmptyRectIndex].Left != rect2.Left - otherRegion.Rectangles[firstNonEmptyRectIndex].Left)
                    {
                        return false;
                    }
                }
                else
                {
                    firstNonEmptyRectIndex = i;
                }
            }

            return true;
        }

        public bool IsEqualRegion(ScrollingRegion otherRegion)
        {
            if (otherRegion == this)
            {
                return true;
            }

            for (int i = 0; i < Rectangles.Length; i++)
            {
                if (this.ZIndexes[i] != otherRegion.ZIndexes[i])
                {
                    return false;
                }

                if (Rectangles[i] != otherRegion.Rectangles[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
