/*
 * Represents a Java window as the UI Automation fragment root, pairing its HWND with the root
 * AccessibleContext of one Java virtual machine id. It owns the fragment cache that child
 * providers register in and that parent and sibling navigation read. Hit tests ask the Java side
 * for the context under a point, build a path-aware provider with
 * JavaSwingFragmentProvider.Create, and weigh it against the cache's own point lookup. Dispose
 * clears the cache and then releases the root context.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Runtime.InteropServices;
using UIAutomationClient;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.JABProxy
{

    class JavaSwingRootProvider : IRawElementProviderFragmentRoot, IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.JavaSwingRootProvider");

        private IntPtr _hwnd;
        private IntPtr _accessibleContext;
        private int _vmId;
        private AccessibleContextInfo _accessibleContextInfo;
        /// <summary>
        /// Shared with every fragment provider through FragmentCache.
        /// </summary>
        private JavaSwingFragmentCache _cache;
        /// <summary>
        /// Only affects hit testing: a zero context at a point then falls back to the cache.
        /// </summary>
        private bool _isJre6;
        internal JavaSwingRootProvider(IntPtr hwnd, int vmId, IntPtr acPtr, AccessibleContextInfo acInfo, bool isJre6)
        {
            _hwnd = hwnd;
            _vmId = vmId;
            _isJre6 = isJre6;
            _accessibleContext = acPtr;
            _accessibleContextInfo = acInfo;
            _cache = new JavaSwingFragmentCache(_vmId);
        }

        public JavaSwingFragmentCache FragmentCache { get { return _cache; } }

        /// <summary>
        /// Compares Java object identity rather than pointer values.
        /// </summary>
        public bool IsRoot(IntPtr acPtr)
        {
            return JABAPI.isSameObject(_vmId, acPtr, _accessibleContext);

        }

        public IRawElementProviderFragment ElementProviderFromPoint(double x, double y)
        {
            // Coordinates are rounded to whole pixels by Convert.ToInt32, which rounds halves to
            // even: 10.5 gives 10 and 11.5 gives 12.
            var ix = Convert.ToInt32(x);
            var iy = Convert.ToInt32(y);
            if (JABAPI.getAccessibleContextAt(_vmId, _accessibleContext, ix, iy, out IntPtr acPtr))
            {
                if (acPtr == System.IntPtr.Zero && _isJre6)
                {
                    //In Java 6, if sub component of JTable does not implement AccessibleContext when it is editted, 
                    //it cannot find the AccessibleContext. It will return null and 0
                    return _cache.Find(x, y);
                }
                // A hit on the window itself yields no fragment, and the extra reference is
                // released.
                if (this.IsRoot(acPtr))
                {
                    JABAPI.releaseJavaObject(_vmId, acPtr);
                    return null;
                }


                // When the hit context already has a cached provider, the fresh reference is
                // dropped and the cache's point lookup supplies the result, refreshed before it is
                // returned.
                var fragment = _cache.Get(acPtr);
                if (fragment != null)
                {
                    if (acPtr != IntPtr.Zero)
                        JABAPI.releaseJavaObject(_vmId, acPtr);
                    //acPtr must be one of the child of fragment or one of the deeper descendants' acPtr
                    var newFrag = _cache.Find(x, y);
                    if (newFrag == null)
                    {
                        return null;
                    }
                    newFrag.Refresh();
                    return newFrag;
                }

                // Otherwise a provider is built from acPtr; it takes ownership of the reference,
                // or Create releases it on failure.
                var newFragment = JavaSwingFragmentProvider.Create(this, _vmId, acPtr);
                // The new provider counts only if it has a positive area and contains the point. A
                // cached hit that is no larger still wins: cached area 200 against new area 500
                // returns the cached one.
                if (newFragment != null && newFragment.ElementArea > 0 && newFragment.ContainsPoint(x, y))
                {
                    var cachedFragment = _cache.Find(x, y);
                    //If the ListItem do not implement AccessibleText or AccessibleValue, InApp Directory will get the fragment as one of the document in the TextDocument.
                    //We should get the fragment with smallest area.
                    if (cachedFragment != null
                        && cachedFragment.ElementArea <= newFragment.ElementArea)
                    {
                        return cachedFragment;
                    }
                    return newFragment;
                }

                // Falls back to the cache when no usable new provider was made. A discarded new
                // provider frees its reference in its finalizer.
                return _cache.Find(x, y);
            }
            // A failed Java call means no element is reported at the point.
            return null;
        }
        #region IRawElementProviderFragmentRoot Members

        public IRawElementProviderFragment GetFocus()
        {
            log.DebugFormat("get focus element");
            return null;
        }

        #endregion

        #region IRawElementProviderFragment Members

        public Rect BoundingRectangle
        {
            get
            {
                Native.RECT rc = new Native.RECT();
                if (Native.Methods.GetWindowRect(_hwnd, out rc))
                {
                    // Min and Abs normalise the rectangle whatever the edge order: Left 100 and
                    // Right 300 give x 100 and width 200.
                    double x = Math.Min(rc.Left, rc.Right);
                    double y = Math.Min(rc.Bottom, rc.Top);
                    double width = Math.Abs(rc.Left - rc.Right);
                    double height = Math.Abs(rc.Top - rc.Bottom);
                    return new Rect(x, y, width, height);
                }

                return Rect.Empty;
            }
        }

        public IRawElementProviderFragmentRoot FragmentRoot
        {
            get
            {
                log.Debug("get fragment root");
                return this;
            }
        }

        public IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
        {
            log.Debug("get embedded fragment roots");
            return null;
        }

        public int[] GetRuntimeId()
        {
            log.Debug("get runtime id");
            return null;
        }

        public IRawElementProviderFragment Navigate(NavigateDirection direction)
        {
            log.DebugFormat("navigate element with direction {0}", direction);
            // The root has no parent or siblings within this tree.
            if (direction == NavigateDirection.Parent
                || direction == NavigateDirection.NextSibling
                || direction == NavigateDirection.PreviousSibling
                )
            {
                return null;
            }
            if (_accessibleContextInfo.ChildrenCount == 0)
            {
                return null;
            }
            if (direction != NavigateDirection.FirstChild && direction != NavigateDirection.LastChild)
            {
                return null;
            }
            // Children get paths that start from RTID.Root, so their runtime ids hold one index.
            int childIndex = direction == NavigateDirection.FirstChild ? 0 : _accessibleContextInfo.ChildrenCount - 1;
            return JavaSwingFragmentProvider.CreateFromChild(this, _vmId, _accessibleContext, RTID.Root, childIndex, _accessibleContextInfo.ChildrenCount);
        }

        public void SetFocus()
        {
            log.Debug("set focus on element");

        }

        #endregion

        #region IRawElementProviderSimple Members

        public object GetPatternProvider(int patternId)
        {
            log.DebugFormat("get pattern provider of {0}", patternId);
            return null;
        }

        public object GetPropertyValue(int propertyId)
        {
            log.DebugFormat("get property value of {0}", propertyId);
            return null;
        }

        public IRawElementProviderSimple HostRawElementProvider
        {
            get
            {
                // The host provider for the window handle supplies window-level properties
                // alongside this provider.
                return AutomationInteropProvider.HostProviderFromHandle(_hwnd);
            }
        }

        public ProviderOptions ProviderOptions
        {
            get
            {
                return
                    ProviderOptions.ClientSideProvider
                    | ProviderOptions.UseComThreading
                    ;
            }
        }

        #endregion

        /// <summary>
        /// Clears the cache before releasing the root context. Fragment providers keep their own
        /// references until they are finalized.
        /// </summary>
        public void Dispose()
        {
            _cache.Clear();
            JABAPI.releaseJavaObject(_vmId, _accessibleContext);
        }
    }
}
