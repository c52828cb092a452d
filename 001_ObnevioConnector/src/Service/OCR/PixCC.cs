using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Separate the picture's boxes into groups by size.
    /// </summary>
    internal class PixCC
    {
        /// <summary>
        /// Given a list of Box, cluster them by size
        /// by using nearest neighbor chain. Then take the
        /// group with the largest size out.
        /// </summary>
        /// <param name="boxes"></param>
        /// <returns></returns>
        public static int[] ExcludeLargestCCs(Box[] boxes)
        {
            // Boxes are clustered by area alone. Index keeps the position in the input array so
            // the result refers back to it.
            List<CCBox> boxList = new List<CCBox>();
            for(int i = 0; i < boxes.Length; i++)
                boxList.Add(new CCBox(boxes[i].w * boxes[i].h, i));

            NeariestNeighborChain<CCBox> pdfCC = new NeariestNeighborChain<CCBox>();
            List<NeariestNeighborCluster<CCBox>> nnSorted = pdfCC.NNC(boxList,
                CalculateCenter, CalculateDistance);

            // Clusters are ranked by their representative size, not by their total area. The top
            // one is dropped and every other box index is returned. boxes must not be empty, since
            // RemoveAt(0) on an empty list throws ArgumentOutOfRangeException.
            nnSorted = nnSorted.OrderByDescending(r => r.ClusterPoint.Size).ToList();
            
            // remove the largest CC from the list
            nnSorted.RemoveAt(0);
            List<int> indice = new List<int>();
            foreach (NeariestNeighborCluster<CCBox> box in nnSorted)
                indice.AddRange(box.Entries.Select(r => r.Index));

            int[] result = indice.ToArray();
            return result;
        }

        /// <summary>
        /// Because a CCBox store no center value,
        /// we have to do some hack.
        /// </summary>
        /// <param name="box1"></param>
        /// <param name="box2"></param>
        /// <returns></returns>
        private static CCBox CalculateCenter(CCBox box1, CCBox box2)
        {
            // The merged representative is the mean of the two areas; sizes 400 and 100 give 250. Index
            // -1 marks it as not a real box.
            return new CCBox((int)(((long)box1.Size + box2.Size) / 2), -1);
        }

        /// <summary>
        /// Calculate the distance based upone the size
        /// </summary>
        /// <param name="box1"></param>
        /// <param name="box2"></param>
        /// <returns></returns>
        private static double CalculateDistance(CCBox box1, CCBox box2)
        {
            // Distance is the absolute difference of areas, for example 400 against 100 gives 300.
            return Math.Abs(box1.Size - box2.Size);
        }

        /// <summary>
        /// Represents an zone (or a connected-component), which can be used to
        /// study the distribution of the items.
        /// </summary>
        private class CCBox
        {
            public CCBox(int size, int index)
            {
                this.Size = size;
                this.Index = index;
            }

            /// <summary>
            /// Index of the Box in the original array
            /// </summary>
            public int Index { get; set; }
            
            /// <summary>
            /// Area of the Box
            /// </summary>
            public int Size { get; set; }
        }
    }
}
