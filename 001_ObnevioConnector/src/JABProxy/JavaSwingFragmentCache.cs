/*
 * Keeps the fragment providers created for one Java VM, keyed by their accessible context
 * pointers, together with each context's parent pointer. Add records an entry in both maps, Get
 * and GetParent look entries up, and Find hit-tests the cached fragments against a screen point.
 * Clear empties both maps at once so they stay in step.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.Connector.JABProxy
{
    class JavaSwingFragmentCache
    {
        private Dictionary<IntPtr, JavaSwingFragmentProvider> _fragmentCache;
        /// <summary>
        /// Maps each context pointer to the parent pointer given when it was added.
        /// </summary>
        private Dictionary<IntPtr, IntPtr> _relationShip;
        private int _vmId;

        public JavaSwingFragmentCache(int vmId)
        {
            _fragmentCache = new Dictionary<IntPtr, JavaSwingFragmentProvider>();
            _relationShip = new Dictionary<IntPtr, IntPtr>();
            _vmId = vmId;
        }

        public void Add(IntPtr acPtr, IntPtr parentPtr, JavaSwingFragmentProvider fragment)
        {
            // Dictionary.Add throws on a key already present, so the same pointer cannot be added
            // twice.
            _fragmentCache.Add(acPtr, fragment);
            _relationShip.Add(acPtr, parentPtr);
        }

        public IntPtr GetParent(IntPtr acPtr)
        {
            IntPtr ptr;
            if (_relationShip.TryGetValue(acPtr, out ptr))
                return ptr;
            // IntPtr.Zero means the pointer was never added.
            return IntPtr.Zero;
        }

        public JavaSwingFragmentProvider Find(double x, double y)
        {
            Dictionary<IntPtr, JavaSwingFragmentProvider>.ValueCollection values = _fragmentCache.Values;
            double area = double.MaxValue;
            JavaSwingFragmentProvider result = null;
            foreach (JavaSwingFragmentProvider fragment in values)
            {
                double currentArea = fragment.ElementArea;
                // Elements with no positive area are never returned.
                if (currentArea <= 0)
                {
                    continue;
                }
                // Keeps the smallest containing element, so a point inside a button inside a panel
                // yields the button.
                if (currentArea < area && fragment.ContainsPoint(x, y))
                {
                    area = currentArea;
                    result = fragment;
                }
            }
            return result;
        }

        public JavaSwingFragmentProvider Get(IntPtr acPtr)
        {
            JavaSwingFragmentProvider result;
            if (_fragmentCache.TryGetValue(acPtr, out result))
                return result;
            // When no key is equal, asks the JAB API whether any cached pointer refers to the same
            // object, making one native call per entry.
            foreach (var key in _fragmentCache.Keys)
            {
                if (JABAPI.isSameObject(_vmId, key, acPtr))
                    return _fragmentCache[key];
            }
            return null;
        }

        public void Clear()
        {
            _fragmentCache.Clear();
            _relationShip.Clear();
        }
    }
}
