using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// A general cluster 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class NeariestNeighborCluster<T>
    {
        /// <summary>
        /// Representative point for this cluster
        /// </summary>
        public T ClusterPoint { get; set; }

        /// <summary>
        /// Entries within this cluster
        /// </summary>
        public List<T> Entries { get; set; }
    }

    /// <summary>
    /// A general data structure class to demonstrate the NNC algorithm for 
    /// characterizing the data distribution pattern.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class NeariestNeighborChain<T>
    {
        /// <summary>
        /// Distances are compared with &lt; and &lt;=, so a smaller result means closer.
        /// </summary>
        public delegate T CenterCalculator(T t1, T t2);
        public delegate double DistanceCalculator(T t1, T t2);
        
        #region Private
        /// <summary>
        /// Create a basic cluster for a given point
        /// </summary>
        /// <param name="p">Point of interest</param>
        /// <returns>Cluster</returns>
        private static NeariestNeighborCluster<T> CreateCluster(T p)
        {
            List<T> list = new List<T>();
            list.Add(p);
            NeariestNeighborCluster<T> cluster = new NeariestNeighborCluster<T>();
            cluster.ClusterPoint = p;
            cluster.Entries = list;

            return cluster;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Apply NNCs algorithm to a list of points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public List<NeariestNeighborCluster<T>> NNC(List<T> points, CenterCalculator c, DistanceCalculator d)
        {

            // points is modified in place: consumed entries are overwritten. An empty list yields
            // an empty result.
            Stack<NeariestNeighborCluster<T>> s = new Stack<NeariestNeighborCluster<T>>();

            // points[0..start) are the points not yet placed in any cluster.
            int start = points.Count;
            while (start > 0)
            {
                // An empty stack starts a new chain from the last remaining point.
                if (s.Count == 0)
                {
                    start--;
                    s.Push(NeariestNeighborChain<T>.CreateCluster(points[start]));
                    continue;
                }
                else
                {
                    NeariestNeighborCluster<T> currentTop = s.Pop();
                    int nearest = -1;
                    double nearestD = Double.MaxValue;
                    for (int k = 0; k < start; k++)
                    {
                        double calculatedD = d.Invoke(currentTop.ClusterPoint, points[k]);
                        if (calculatedD < nearestD)
                        {
                            nearestD = calculatedD;
                            nearest = k;
                        }
                    }

                    // nearest stays -1 only when every distance is Double.MaxValue or NaN, and
                    // then the last remaining point is taken.
                    if(nearest == -1)
                        nearest = start - 1; // default to the largest index


                    if (s.Count > 0)
                    {
                        NeariestNeighborCluster<T> lastTop = s.Pop();
                        double refD = d.Invoke(currentTop.ClusterPoint, lastTop.ClusterPoint);

                        // The previous cluster is no farther than the nearest point, merge them.
                        if (refD != Double.MaxValue && refD <= nearestD)
                        {
                            currentTop.ClusterPoint = c.Invoke(currentTop.ClusterPoint, lastTop.ClusterPoint);
                            currentTop.Entries.AddRange(lastTop.Entries);
                            s.Push(currentTop);
                            continue;
                        }
                        else
                        {
                            s.Push(lastTop);
                            s.Push(currentTop);
                        }
                    } 
                    else
                    {
                        s.Push(currentTop);
                    }
                    
                    // The nearest point becomes the new top. The last remaining point moves into
                    // its slot, so removal needs no shifting.
                    s.Push(CreateCluster(points[nearest]));
                    start--;
                    points[nearest] = points[start];
                    continue;
                }
            }

            // The loop stops once every point is pushed, so the final chain is not merged further.
            // Clusters are listed from the stack top down.
            return s.ToList();
        }
        #endregion
    }
}
