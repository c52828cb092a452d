using System;
using System.Collections.Generic;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Finds how many pixels two consecutive screenshots share. Subclasses say which strips are
    /// compared for a given overlap; the search starts at the estimate and walks outwards, so of
    /// two equal matches the one nearer the estimate wins.
    /// </summary>
    public abstract class StitcherBase<TImage, TElement>
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.TakeScreenshot");

        /// <summary>
        /// Lowest share of equal pixels that counts as a match for the advanced algorithm.
        /// </summary>
        private const double MinimumSimilarity = 0.9;

        private readonly FlowContext _context;
        private readonly int _estimatedOverlap;
        protected IImageProvider<TImage, TElement> _frontImage;
        protected IImageProvider<TImage, TElement> _backImage;

        protected StitcherBase(FlowContext context, IImageProvider<TImage, TElement> frontImage, IImageProvider<TImage, TElement> backImage, int estimatedOverlap)
        {
            _context = context;
            _frontImage = frontImage;
            _backImage = backImage;
            _estimatedOverlap = estimatedOverlap;
        }

        /// <summary>
        /// Without it only an overlap whose pixels are all equal counts. With it the most similar
        /// overlap counts when at least 90% of its pixels are equal (a caret or an animation may differ).
        /// </summary>
        public bool UseAdvancedAlgorithm { get; set; }

        protected abstract int GetMaxValueOfOverlap();

        protected abstract double CalculateSimilarity(int estimatedOverlap);

        /// <summary>
        /// The overlap found, 0 when none matches or the flow is terminated.
        /// </summary>
        public int GetOverlap()
        {
            int max = GetMaxValueOfOverlap();
            int start = Math.Max(1, Math.Min(_estimatedOverlap, max));
            int best = 0;
            double bestSimilarity = 0;
            for (int distance = 0; start - distance >= 1 || start + distance <= max; distance++)
            {
                foreach (int overlap in distance == 0 ? new[] { start } : new[] { start - distance, start + distance })
                {
                    if (overlap < 1 || overlap > max)
                        continue;
                    if (_context != null && _context.IsForceTerminated)
                        return 0;
                    double similarity = CalculateSimilarity(overlap);
                    if (similarity >= 1.0)
                    {
                        log.DebugFormat("overlap {0} (estimated {1})", overlap, _estimatedOverlap);
                        return overlap;
                    }
                    if (similarity > bestSimilarity)
                    {
                        best = overlap;
                        bestSimilarity = similarity;
                    }
                }
            }
            log.DebugFormat("best overlap {0}, similarity {1} (estimated {2})", best, bestSimilarity, _estimatedOverlap);
            return UseAdvancedAlgorithm && bestSimilarity >= MinimumSimilarity ? best : 0;
        }

        /// <summary>
        /// Share of the positions where both images hold the same value, 0 to 1.
        /// </summary>
        protected double CalculateSimilarityInternal(IImageProvider<TImage, TElement> front, IImageProvider<TImage, TElement> back)
        {
            int width = Math.Min(front.Width, back.Width);
            int height = Math.Min(front.Height, back.Height);
            if (width == 0 || height == 0)
                return 0;
            var comparer = EqualityComparer<TElement>.Default;
            long equal = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (comparer.Equals(front.GetValue(x, y), back.GetValue(x, y)))
                        equal++;
                }
                // Without the advanced algorithm only a full match counts, so stop at the first difference.
                if (!UseAdvancedAlgorithm && equal != (long)(y + 1) * width)
                    return (double)equal / ((long)width * height);
            }
            return (double)equal / ((long)width * height);
        }
    }
}
