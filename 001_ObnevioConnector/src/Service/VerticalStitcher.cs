/*
 * Provides the vertical case for StitcherBase. The largest overlap to try is the shorter image's
 * height. A candidate overlap is scored by comparing the bottom rows of the front image with the
 * same number of top rows of the back image, and both crops are disposed after scoring.
 */
using System;
using System.Linq;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    public class VerticalStitcher<TImage, TElement> :StitcherBase<TImage, TElement>
    {
        public VerticalStitcher(FlowContext context, IImageProvider<TImage, TElement> frontImage, IImageProvider<TImage, TElement> backImage, int estimatedOverlap)
            : base(context, frontImage, backImage, estimatedOverlap)
        {
        }

        protected override int GetMaxValueOfOverlap()
        {
            return Math.Min(_frontImage.Height, _backImage.Height);
        }

        protected override double CalculateSimilarity(int estimatedOverlap)
        {
            // For overlap 40 on a 600-row front image, rows 560 to 599 of the front are compared
            // with rows 0 to 39 of the back.
            System.Drawing.Rectangle frontArea = new System.Drawing.Rectangle(0, _frontImage.Height - estimatedOverlap, _frontImage.Width, estimatedOverlap);

            System.Drawing.Rectangle backArea = new System.Drawing.Rectangle(0, 0, _backImage.Width, estimatedOverlap);

            using (var frontClone = _frontImage.Clone(frontArea))
            {
                using (var backClone = _backImage.Clone(backArea))
                {
                    return CalculateSimilarityInternal(frontClone, backClone);
                }
            }
        }
    }
}
