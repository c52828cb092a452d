/*
 * Exposes elements of a Java accessibility tree as UI Automation fragments. Each provider holds
 * one Java AccessibleContext reference for a virtual machine id, plus a snapshot of that context's
 * info. Providers are made in two ways: Create walks parent links up to the root window's context
 * to record the element's path, and CreateFromChild extends a known parent path and registers the
 * child and its parent pointer in the root's fragment cache. The RTID path of (index, child count)
 * pairs drives runtime ids and sibling navigation, while parent navigation depends on the cache.
 * Pattern support and property values are read from the cached info and parsed state flags, which
 * only Refresh renews.
 */
using System;
using System.Collections.Generic;
using UIAutomationClient;
using System.Windows;
using System.Windows.Automation.Text;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Runtime.InteropServices;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.JABProxy
{
    class JavaSwingFragmentProvider : System.Windows.Automation.Provider.IRawElementProviderFragment
        , System.Windows.Automation.Provider.IRawElementProviderSimple
        , System.Windows.Automation.Provider.IValueProvider
        , System.Windows.Automation.Provider.ISelectionItemProvider
        , System.Windows.Automation.Provider.ISelectionProvider
        , System.Windows.Automation.Provider.ITextProvider
        , System.Windows.Automation.Provider.IToggleProvider
        , System.Windows.Automation.Provider.IInvokeProvider
    {
        /// <summary>
        /// Builds a provider for the child at childIndex of the context acPtr, where childCount is
        /// the parent's child count as recorded by the caller. The child's path is the parent rtid
        /// with (childIndex, childCount) appended. Returns null for out-of-range indexes:
        /// childIndex 5 with childCount 5 fails the second check, which is how NextSibling past the
        /// last child ends.
        /// </summary>
        public static IRawElementProviderFragment CreateFromChild(JavaSwingRootProvider root, int vmId, IntPtr acPtr, RTID rtid, int childIndex, int childCount)
        {
            // A negative index arises from PreviousSibling at index 0, and a zero or negative
            // count means the parent reported no children.
            if (childIndex < 0 || childCount <= 0)
            {
                return null;
            }

            if (childIndex >= childCount)
            {
                return null;
            }
            IntPtr childAcPtr = JABAPI.getAccessibleChildFromContext(vmId, acPtr, childIndex);
            if (childAcPtr == IntPtr.Zero)
            {
                // The native error code is only logged; the caller just sees null.
                int nativeErrorCode = Marshal.GetLastWin32Error();
                log.InfoFormat("fail to get accessible context from child index. Error: {0}", nativeErrorCode);
                return null;
            }



            AccessibleContextInfo aci;

            if (JABHelper.GetAccessibleContextInfo(vmId, childAcPtr, out aci))
            {
                RTID childRtid = rtid.GetChild(childIndex, childCount);
                var provider = new JavaSwingFragmentProvider(root, vmId, childAcPtr, aci, childRtid);
                // The cache keys the child by its pointer and records acPtr as its parent, which
                // is what GetParent and NextSibling look up later.
                root.FragmentCache.Add(childAcPtr, acPtr, provider);
                return provider;
            }
            log.Error("fail to get accessible context info");
            // No provider took ownership of the child reference fetched above, so it is released
            // here.
            JABAPI.releaseJavaObject(vmId, childAcPtr);
            return null;
        }
        /// <summary>
        /// Get the parent in the context. 
        /// Return null if there is error or the parent is not cached
        /// </summary>
        public static IRawElementProviderFragment GetParent(JavaSwingRootProvider root, int vmId, IntPtr acPtr, RTID rtid)
        {
            // Zero means the cache holds no parent for acPtr.
            IntPtr parentJavaObject = root.FragmentCache.GetParent(acPtr);
            if (parentJavaObject == IntPtr.Zero)
            {
                log.Error("fail to initialize the hierarchy of parent");
                return null;
            }
            // A parent that is the window's own context maps to the root provider rather than to a
            // fragment.
            if (root.IsRoot(parentJavaObject))
            {
                return root;
            }

            // A recorded parent that is the element itself yields null rather than the same
            // element again.
            if (JABAPI.isSameObject(vmId, acPtr, parentJavaObject))
            {
                return null;
            }

            // Returns the provider the cache holds for the parent pointer, or null when none is
            // held.
            var parentFragmentProvider = root.FragmentCache.Get(parentJavaObject);

            if (parentFragmentProvider != null)
            {
                return parentFragmentProvider;
            }
            return null;
        }

        /// <summary>
        /// Builds a provider for any context acPtr, such as one found by hit testing, by climbing
        /// parent links to the root window's context and recording each step's (index, child count)
        /// pair. Example: element C is child 2 of P, which has 5 children, and P is child 0 of root
        /// R, which has 3. The first pass inserts (2,5); the second inserts (0,3) in front and
        /// stops at R, giving [(0,3),(2,5)]. On success the provider owns acPtr; on any failure
        /// acPtr is released and null is returned.
        /// </summary>
        public static JavaSwingFragmentProvider Create(JavaSwingRootProvider root, int vmId, IntPtr acPtr)
        {

            #region   Initialize context hierarchy
            AccessibleContextInfo aci;
            // Without info for the starting element there is nothing to build, so its reference is
            // released before returning null.
            if (!JABHelper.GetAccessibleContextInfo(vmId, acPtr, out aci))
            {
                JABAPI.releaseJavaObject(vmId, acPtr);
                return null;
            }
            List<Tuple<int, int>> childIndexList = new List<Tuple<int, int>>();
            var childAcPtr = acPtr;
            var childAci = aci;

            //Get all child parent hierarchy or the first child will be root
            //We will release all parent AccessibleContexts later
            List<IntPtr> allParentAcPtr = new List<IntPtr>();
           
            // After the loop, success decides whether acPtr is released along with the collected
            // parent and probe references.
            bool success = true;
            while (true)
            {
                if (childAcPtr == IntPtr.Zero)
                {
                    log.Error("fail to initialize the hierarchy");
                    success = false;
                    break;
                }

                var parentAcPtr = JABAPI.getAccessibleParentFromContext(vmId, childAcPtr);
                // Each parent reference is queued for release even when reading its info fails, so
                // the cleanup after the loop covers every reference taken.
                allParentAcPtr.Add(parentAcPtr);
                AccessibleContextInfo parentAci;
                if (!JABHelper.GetAccessibleContextInfo(vmId, parentAcPtr, out parentAci))
                {
                    log.Error("fail to get parent context info");
                    success = false;
                    break;
                }

                // The reported IndexInParent is trusted only within 0..ChildrenCount-1; otherwise
                // the parent's children are searched.
                if (childAci.IndexInParent >= 0 && childAci.IndexInParent < parentAci.ChildrenCount)
                {
                    // The walk goes upward, so inserting at the front keeps the list ordered from
                    // the root's child downward.
                    childIndexList.Insert(0, new Tuple<int, int>(childAci.IndexInParent, parentAci.ChildrenCount));
                }
                else
                {
                    //find it by look through all children
                    if (parentAci.ChildrenCount == 0)
                    {
                        log.Error("one of the parent child count is 0");
                        success = false;
                        break;
                    }
                    int childIndex;
                    // Each child of the parent is fetched and compared by Java identity with the
                    // current element. Every fetched reference goes onto the release list,
                    // including the match.
                    for (childIndex = 0; childIndex < parentAci.ChildrenCount; childIndex++)
                    {
                        var tmpAcPtr = JABAPI.getAccessibleChildFromContext(vmId, parentAcPtr, childIndex);

                        allParentAcPtr.Add(tmpAcPtr);
                        if (JABAPI.isSameObject(vmId, tmpAcPtr, childAcPtr))
                        {
                            break;
                        }
                    }
                    // No match means the loop ran to the end and childIndex equals ChildrenCount;
                    // a parent with 4 children leaves childIndex at 4.
                    if (childIndex == parentAci.ChildrenCount)
                    {
                        log.Error("could not find the child from parent");
                        success = false;
                        break;
                    }
                    childIndexList.Insert(0, new Tuple<int, int>(childIndex, parentAci.ChildrenCount));
                }

                // The parent becomes the next child. Its reference stays valid for the next pass
                // because release happens only after the loop.
                childAcPtr = parentAcPtr;
                childAci = parentAci;
                // The walk ends only on reaching the root window's context or on a failed step;
                // there is no depth limit.
                if (root.IsRoot(childAcPtr))
                {
                    break;
                }

            }
            //release all parent AccessibleContexts
            foreach (IntPtr parentAcsPtr in allParentAcPtr)
                if (parentAcsPtr != IntPtr.Zero) JABAPI.releaseJavaObject(vmId, parentAcsPtr);
            // acPtr is not on the release list, so on failure it is released separately; otherwise
            // it is handed to the provider.
            if (!success)
            {
                JABAPI.releaseJavaObject(vmId, acPtr);
                return null;
            }
            #endregion

            // The path's last entry is the element's own (index, count) pair, which sibling
            // navigation uses later.
            RTID rtid = new RTID(childIndexList);

            // The provider built here is not added to the fragment cache.
            var provider = new JavaSwingFragmentProvider(root, vmId, acPtr, aci, rtid);
            return provider;
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.JavaSwingFragmentProvider");

        private JavaSwingRootProvider _fragmentRoot;
        private int _vmId;
        /// <summary>
        /// Owned by this provider and released in the finalizer.
        /// </summary>
        private IntPtr _accessibleContext;
        /// <summary>
        /// Snapshot taken at construction; bounds, child count, name, description and interface
        /// flags come from it until Refresh replaces it.
        /// </summary>
        private AccessibleContextInfo _accessibleContextInfo;
        private RTID _rtid;
        /// <summary>
        /// Parsed from the English state string; every state-based property and pattern check reads
        /// this value.
        /// </summary>
        private JABHelper.JABAccessibleState _fragmentState;
        /// <summary>
        /// Derived from the English role string; decides Value formatting and which patterns are
        /// offered.
        /// </summary>
        private int _controlTypeId;
        /// <summary>
        /// Created on first use by DocumentRange or GetVisibleRanges and then reused.
        /// </summary>
        private StringTextRangeProvider _textProvider;

        /// <summary>
        /// State flags and control type are derived once, so later property reads need no calls
        /// into the Java side.
        /// </summary>
        private JavaSwingFragmentProvider(JavaSwingRootProvider root, int vmId, IntPtr acPtr, AccessibleContextInfo aci, RTID rtid)
        {
            _fragmentRoot = root;
            _vmId = vmId;
            _accessibleContext = acPtr;
            _accessibleContextInfo = aci;
            _rtid = rtid;
            _fragmentState = JABHelper.GetState(aci.States_EN_US);
            _controlTypeId = JABHelper.GetControlTypeFromRole(aci.Role_EN_US);



        }

        /// <summary>
        /// Frees the Java reference when the provider is collected, including providers that
        /// callers create and then drop.
        /// </summary>
        ~JavaSwingFragmentProvider()
        {
            JABAPI.releaseJavaObject(_vmId, _accessibleContext);
        }

        /// <summary>
        /// Re-reads the context info and recomputes state and control type. When the read fails,
        /// the old snapshot is kept, and the text range provider is never rebuilt here.
        /// </summary>
        public void Refresh()
        {
            AccessibleContextInfo aci = default(AccessibleContextInfo);
            if (JABHelper.GetAccessibleContextInfo(_vmId, _accessibleContext, out aci))
            {
                _accessibleContextInfo = aci;
                _fragmentState = JABHelper.GetState(aci.States_EN_US);
                _controlTypeId = JABHelper.GetControlTypeFromRole(aci.Role_EN_US);
            }
        }

        /// <summary>
        /// Bounds are inclusive on every edge: with X 10 and Width 20, x values 10 through 30 count
        /// as inside.
        /// </summary>
        public bool ContainsPoint(double x, double y)
        {
            //ignore element with 0 width or height
            if (_accessibleContextInfo.Width <= 0 || _accessibleContextInfo.Height <= 0)
            {
                return false;
            }

            bool doesContain = x >= _accessibleContextInfo.X
                && y >= _accessibleContextInfo.Y;
            if (doesContain)
            {
                doesContain = x <= _accessibleContextInfo.X + _accessibleContextInfo.Width
                   && y <= _accessibleContextInfo.Y + _accessibleContextInfo.Height;
            }
            return doesContain;
        }

        /// <summary>
        /// Width times height in pixels, so 20 by 5 gives 100. Zero-size elements give -1, so
        /// callers testing for a positive area skip them.
        /// </summary>
        public double ElementArea
        {
            get
            {
                //ignore element with 0 width or height
                if (_accessibleContextInfo.Width <= 0 || _accessibleContextInfo.Height <= 0)
                {
                    return -1;
                }

                return _accessibleContextInfo.Width * _accessibleContextInfo.Height;
            }
        }

        #region IRawElementProviderFragment Members

        public Rect BoundingRectangle
        {
            get
            {
                int width = _accessibleContextInfo.Width;
                int height = _accessibleContextInfo.Height;
                // Zero or negative sizes report Rect.Empty rather than a degenerate rectangle.
                if (width <= 0 || height <= 0)
                {
                    return Rect.Empty;
                }
                return new Rect(_accessibleContextInfo.X, _accessibleContextInfo.Y
                    , width, height);
            }
        }

        public IRawElementProviderFragmentRoot FragmentRoot
        {
            get
            {
                return _fragmentRoot;
            }
        }

        public IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
        {
            return null;
        }

        /// <summary>
        /// Built from the element's path, so two providers for the same position in the tree get
        /// equal ids.
        /// </summary>
        public int[] GetRuntimeId()
        {
            return _rtid.ToRuntimeId();
        }

        /// <summary>
        /// Gets the next element in the tree.
        /// </summary>
        /// <param name="direction">The direction from which to get the next fragment element.</param>
        /// <returns>The next fragment element.</returns>
        public IRawElementProviderFragment Navigate(NavigateDirection direction)
        {
            if (direction == NavigateDirection.Parent)
            {
                // The parent comes only from the fragment cache, through GetParent.
                return GetParent(_fragmentRoot, _vmId, _accessibleContext, _rtid);
            }
            else if (direction == NavigateDirection.FirstChild)
            {
                // Each child request creates a new provider and a new child reference through
                // CreateFromChild.
                if (_accessibleContextInfo.ChildrenCount == 0)
                {
                    return null;
                }
                int totalChildrenCount = _accessibleContextInfo.ChildrenCount;
                return CreateFromChild(_fragmentRoot, _vmId, _accessibleContext, _rtid, 0, totalChildrenCount);
            }
            else if (direction == NavigateDirection.LastChild)
            {
                if (_accessibleContextInfo.ChildrenCount == 0)
                {
                    return null;
                }
                int totalChildrenCount = _accessibleContextInfo.ChildrenCount;
                // With 4 children the last child is index 3, and its path records the count 4.
                return CreateFromChild(_fragmentRoot, _vmId, _accessibleContext, _rtid, totalChildrenCount - 1, totalChildrenCount);
            }
            else if (direction == NavigateDirection.NextSibling)
            {
                int indexInParent, childCount;
                // Index and count come from the path recorded when this provider was made, not
                // from a fresh query. An empty path yields null.
                if (!_rtid.GetLeafInfo(out indexInParent, out childCount))
                {
                    return null;
                }
                // Uses the parent pointer cached for this element, so no new reference is taken.
                // Without a cache entry there is no next sibling.
                IntPtr parentJavaObject = _fragmentRoot.FragmentCache.GetParent(_accessibleContext);
                if (parentJavaObject == IntPtr.Zero)
                {
                    log.Error("fail to initialize the hierarchy of next sibling");
                    return null;
                }
                // As child 1 of 3, this asks for index 2; as child 2 of 3, index 3 equals the
                // count and CreateFromChild returns null.
                IRawElementProviderFragment fragment = CreateFromChild(_fragmentRoot, _vmId, parentJavaObject, _rtid.GetParent(), indexInParent + 1, childCount);

                return fragment;

            }
            else if (direction == NavigateDirection.PreviousSibling)
            {
                int indexInParent, childCount;
                if (!_rtid.GetLeafInfo(out indexInParent, out childCount))
                {
                    return null;
                }
                // This parent reference is obtained fresh. The cache keeps it as the sibling's
                // parent once the sibling has been created; otherwise it is released here.
                var parentJavaObject = JABAPI.getAccessibleParentFromContext(_vmId, _accessibleContext);
                if (parentJavaObject == IntPtr.Zero)
                {
                    log.Error("fail to initialize the hierarchy of previous sibling");
                    return null;
                }

                // Index 0 becomes -1, which CreateFromChild rejects, so the first child has no
                // previous sibling.
                var fragment = CreateFromChild(_fragmentRoot, _vmId, parentJavaObject, _rtid.GetParent(), indexInParent - 1, childCount);
                if (fragment == null)
                    JABAPI.releaseJavaObject(_vmId, parentJavaObject);
                return fragment;
            }
            else
            {
                return null;
            }
        }

        public void SetFocus()
        {
            // Elements without the AccessibleAction flag pass the request to their cached parent.
            // This can repeat up the chain until an element with the flag, or the root provider,
            // is reached.
            if (!_accessibleContextInfo.AccessibleAction)
            {
                //try to set focus to parent
                System.Windows.Automation.Provider.IRawElementProviderFragment fragParent = GetParent(_fragmentRoot, _vmId, this._accessibleContext, this._rtid);
                if (fragParent != null)
                {
                    fragParent.SetFocus();
                    log.Info("try to set focus on parent");
                }

            }
            else
            {
                var result = JABAPI.requestFocus(_vmId, _accessibleContext);
                log.InfoFormat("set focus on {0}", _accessibleContextInfo.Name);
                // After requesting focus, the thread waits 50 ms before returning.
                System.Threading.Thread.Sleep(50);
            }
        }
        #endregion

        #region IRawElementProviderSimple Members

        /// <summary>
        /// Gets the pattern object.
        /// </summary>
        /// <param name="patternId">The ID of the pattern to be retrieved.</param>
        /// <returns>An object that provides the requested pattern, or null if the pattern is not supported.</returns>
        public object GetPatternProvider(int patternId)
        {

            // This one object serves every supported pattern. The Support methods decide, from
            // control type, state and interface flags, whether to return it or null.
            if (patternId == ValuePattern.Pattern.Id)
            {
                return SupportValuePattern() ? this : null;

            }
            else if (patternId == SelectionPattern.Pattern.Id)
            {
                return SupportSelectionPattern() ? this : null;
            }
            else if (patternId == TextPattern.Pattern.Id)
            {
                return SupportTextPattern() ? this : null;
            }
            else if (patternId == SelectionItemPattern.Pattern.Id)
            {
                return SupportSelectionItemPattern() ? this : null;
            }
            else if (patternId == TogglePattern.Pattern.Id)
            {
                return SupportTogglePattern() ? this : null;
            }
            else if (patternId == InvokePattern.Pattern.Id)
            {
                return SupportInvokePattern() ? this : null;
            }
            return null;
        }

        /// <summary>
        /// Gets the property value for the specified property identifier. The property value is retrieved from the actual underlying element that the fragment represents.
        /// </summary>
        /// <param name="propertyId">The ID of the property to be retrieved.</param>
        /// <returns>Returns an object that represents the property value, or null if the property is not supported.</returns>
        public object GetPropertyValue(int propertyId)
        {
            // Values come from the cached snapshot and state flags, so they reflect the element as
            // of construction or the last Refresh. Content and control element are always reported
            // as true.
            if (propertyId == AutomationElementIdentifiers.NameProperty.Id)
                return _accessibleContextInfo.Name;
            else if (propertyId == AutomationElementIdentifiers.ControlTypeProperty.Id)
                return _controlTypeId;
            else if (propertyId == AutomationElementIdentifiers.IsContentElementProperty.Id)
                return true;
            else if (propertyId == AutomationElementIdentifiers.IsControlElementProperty.Id)
                return true;
            else if (propertyId == AutomationElementIdentifiers.HelpTextProperty.Id)
                return _accessibleContextInfo.Description;
            else if (propertyId == AutomationElementIdentifiers.HasKeyboardFocusProperty.Id)
                return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.focused);
            else if (propertyId == AutomationElementIdentifiers.IsEnabledProperty.Id)
                return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.enabled);
            else if (propertyId == AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id)
                return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.focusable);
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the element that underlies the UI Automation infrastructure.
        /// </summary>
        /// <returns>An object that represents the underlying element.</returns>
        public IRawElementProviderSimple HostRawElementProvider
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the provider options.
        /// </summary>
        /// <returns>The provider options for the control.</returns>
        public ProviderOptions ProviderOptions
        {
            get
            {
                return ProviderOptions.ClientSideProvider
                    | ProviderOptions.UseComThreading
                    ;
            }
        }

        #endregion

        #region IValueProvider Members

        /// <summary>
        /// Gets a value indicating whether the value of a control is read-only.
        /// </summary>
        /// <returns>True if the control is read-only or false if the value can be changed.</returns>
        public bool IsReadOnly
        {
            get
            {
                // Read-only unless the editable state is present in the cached flags.
                return !JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.editable);
            }
        }

        /// <summary>
        /// Sets the value of a control.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public void SetValue(string value)
        {
            // Writes the text through the helper; the cached snapshot is not refreshed afterwards.
            JABHelper.SetTextContent(_vmId, _accessibleContext, value);
        }

        public string Value
        {
            get
            {
                // Check boxes and radio buttons report their checked state as the strings True or
                // False, the way Convert.ToString formats a bool.
                if (_controlTypeId == ControlType.CheckBox.Id) return GetCheckBoxValue();
                if (_controlTypeId == ControlType.RadioButton.Id) return GetRedioButtonValue();
                // Documents return their accessible text rather than an accessible value. The
                // result is null when the interfaces flag is missing or the read fails.
                if (_controlTypeId == ControlType.Document.Id)
                {
                    // Get AccessibleText for Document control type
                    if (_accessibleContextInfo.AccessibleInterfaces)
                    {
                        string text;
                        if (JABHelper.GetAccessibleText(_vmId, _accessibleContext, out text))
                            return text;
                    }
                    return null;
                }

                // Get AccessibleValue for anything else that supports Value
                if (_accessibleContextInfo.AccessibleInterfaces)
                {
                    // AccessibleValue only returns non-null for certain controls supporting AccessibleValue;
                    // others return null e.g. AccessibleValue for a JLabel returns null but the Value pattern reads the label value
                    string val;
                    if (JABHelper.GetAccessibleValue(_vmId, _accessibleContext, out val))
                        return val;
                }
                return null;
            }
        }

        private bool GetBooleanValue(string str)
        {
            bool value;
            if (bool.TryParse(str, out value))
            {
                return value;
            }
            return (str == "1");
        }

        private string GetRedioButtonValue()
        {
            bool value = JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.Checked);
            return Convert.ToString(value);
        }

        private string GetCheckBoxValue()
        {
            bool value = JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.Checked);
            return Convert.ToString(value);
        }

        #endregion

        #region IValueTextPattern Members

        private bool SupportTextPattern()
        {
            // Offered whenever the element reports the AccessibleText interface.
            return _accessibleContextInfo.AccessibleText;
        }
        #endregion

        #region ISelectionProvider members

        private bool SupportSelectionPattern()
        {
            // Only list-type elements act as selection containers.
            return _controlTypeId == ControlType.List.Id;
        }
        #endregion

        private bool SupportValuePattern()
        {
            // Lists are excluded so they present selection rather than a value; other elements
            // need the interfaces flag.
            if (_controlTypeId == ControlType.List.Id)
                return false;
            return _accessibleContextInfo.AccessibleInterfaces;
        }

        #region ISelectionItemProvider members

        private bool SupportSelectionItemPattern()
        {
            // Items qualify by the selectable state, except list-type elements.
            if (_controlTypeId == ControlType.List.Id)
                return false;
            return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.selectable);
        }

        private bool SupportInvokePattern()
        {
            // Only focusable buttons offer Invoke.
            if (_controlTypeId != ControlType.Button.Id)
                return false;
            return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.focusable);
        }

        private bool SupportTogglePattern()
        {
            // Only focusable check boxes and radio buttons offer Toggle.
            if (_controlTypeId != ControlType.CheckBox.Id && _controlTypeId != ControlType.RadioButton.Id)
                return false;
            return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.focusable);
        }





        #endregion

        #region ISelectionProvider Members

        public bool CanSelectMultiple
        {
            get
            {
                // Taken from the multiselectable state in the cached flags.
                return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.multiselectable);
            }
        }

        public IRawElementProviderSimple[] GetSelection()
        {
            // Non-list elements report an empty array rather than null.
            if (!SupportSelectionPattern())
                return new System.Windows.Automation.Provider.IRawElementProviderSimple[0];

            List<IRawElementProviderSimple> selectionList = new List<IRawElementProviderSimple>();
            // Math.Max turns a negative child count into zero iterations. Each selected child gets
            // a new provider and a new cache entry through CreateFromChild.
            for (int i = 0, count = Math.Max(_accessibleContextInfo.ChildrenCount, 0); i < count; i++)
            {
                if (JABAPI.isAccessibleChildSelectedFromContext(_vmId, _accessibleContext, i))
                    selectionList.Add((IRawElementProviderSimple)JavaSwingFragmentProvider.CreateFromChild(_fragmentRoot, _vmId, _accessibleContext, _rtid, i, count));
            }
            return selectionList.ToArray();
        }

        public bool IsSelectionRequired
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region ISelectionItemProvider Members

        public void AddToSelection()
        {
            throw new NotImplementedException();
        }

        public bool IsSelected
        {
            get
            {
                // Read from the cached state, so it reflects the element as of the last Refresh.
                return JABHelper.HasState(_fragmentState, JABHelper.JABAccessibleState.selected);
            }
        }

        public void RemoveFromSelection()
        {
            throw new NotImplementedException();
        }

        public void Select()
        {
            Refresh();
        }

        #endregion

        #region ISelectionItemProvider Members

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // The container is the parent provider found in the cache, or null when none is
                // cached.
                return JavaSwingFragmentProvider.GetParent(_fragmentRoot, _vmId, _accessibleContext, _rtid);
            }
        }

        #endregion

        #region ITextRangeProvider Members

        public ITextRangeProvider DocumentRange
        {
            get
            {
                // The full text is read once and wrapped. Later changes to the Java text do not
                // show here, because neither this property nor Refresh rebuilds it.
                if (_textProvider == null)
                {
                    if (_accessibleContextInfo.AccessibleText)
                    {
                        string fullText;
                        if (JABHelper.GetAccessibleText(_vmId, _accessibleContext, out fullText))
                            _textProvider = new StringTextRangeProvider(fullText);
                    }
                }
                if (_textProvider == null)
                    return null;
                return _textProvider;
            }
        }

        ITextRangeProvider[] ITextProvider.GetSelection()
        {
            throw new NotImplementedException();
        }

        public ITextRangeProvider[] GetVisibleRanges()
        {
            // Uses the same lazy setup as DocumentRange. The whole text is returned as one visible
            // range, or an empty array when no text could be read.
            if (_textProvider == null)
            {
                if (_accessibleContextInfo.AccessibleText)
                {
                    string fullText;
                    if (JABHelper.GetAccessibleText(_vmId, _accessibleContext, out fullText))
                        _textProvider = new StringTextRangeProvider(fullText);
                }
            }
            if (_textProvider == null)
                return new ITextRangeProvider[0];
            return new ITextRangeProvider[] { _textProvider };
        }

        public ITextRangeProvider RangeFromChild(IRawElementProviderSimple childElement)
        {
            throw new NotImplementedException();
        }

        public ITextRangeProvider RangeFromPoint(Point screenLocation)
        {
            throw new NotImplementedException();
        }

        public SupportedTextSelection SupportedTextSelection
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IToggleProvider Members

        public void Toggle()
        {
            Refresh();
        }

        public ToggleState ToggleState
        {
            get
            {
                // On when the Checked state is present, Off otherwise; no indeterminate state is
                // reported.
                return (JABHelper.HasState(_fragmentState,JABHelper.JABAccessibleState.Checked) ? ToggleState.On : ToggleState.Off);
            }
        }

        #endregion
        
        #region IInvokeProvider Members
        public void Invoke()
        {
            throw new NotImplementedException();
        }
        
        #endregion
        
        /// <summary>
        /// Wraps a fixed string read from an element, for text pattern reads.
        /// </summary>
        public class StringTextRangeProvider : ITextRangeProvider
        {
            private string _text;

            public StringTextRangeProvider(string text)
            {
                _text = text;
            }

            public void AddToSelection()
            {
                throw new NotImplementedException();
            }

            public ITextRangeProvider Clone()
            {
                throw new NotImplementedException();
            }

            public bool Compare(ITextRangeProvider range)
            {
                throw new NotImplementedException();
            }

            public int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
            {
                throw new NotImplementedException();
            }

            public void ExpandToEnclosingUnit(TextUnit unit)
            {
                throw new NotImplementedException();
            }

            public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
            {
                throw new NotImplementedException();
            }

            public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
            {
                throw new NotImplementedException();
            }

            public object GetAttributeValue(int attribute)
            {
                throw new NotImplementedException();
            }

            public double[] GetBoundingRectangles()
            {
                throw new NotImplementedException();
            }

            public IRawElementProviderSimple[] GetChildren()
            {
                throw new NotImplementedException();
            }

            public IRawElementProviderSimple GetEnclosingElement()
            {
                throw new NotImplementedException();
            }

            public string GetText(int maxLength)
            {
                // A negative maxLength returns the whole text; otherwise the text is cut to
                // maxLength. For example, "Hello" with 3 gives "Hel" and with 10 gives "Hello".
                // Null or empty text is returned as is.
                if (maxLength < 0)
                    return _text;
                else if (string.IsNullOrEmpty(_text))
                    return _text;
                else
                    return _text.Substring(0, Math.Min(maxLength, _text.Length));
            }

            public int Move(TextUnit unit, int count)
            {
                throw new NotImplementedException();
            }

            public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
            {
                throw new NotImplementedException();
            }

            public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
            {
                throw new NotImplementedException();
            }

            public void RemoveFromSelection()
            {
                throw new NotImplementedException();
            }

            public void ScrollIntoView(bool alignToTop)
            {
                throw new NotImplementedException();
            }

            public void Select()
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Identifies an element by its path from the root window: one (index in parent, parent's child
    /// count) pair per level, starting with the root's child. For example, [(0,3),(2,5)] is child 2
    /// of 5 under child 0 of 3 of the root. GetParent drops the last pair and GetChild appends one;
    /// both build new lists, so existing instances are left unchanged.
    /// </summary>
    class RTID
    {
        /// <summary>
        /// Shared empty path, used for the root and as the parent of top-level children.
        /// </summary>
        public static readonly RTID Root = new RTID();
        private List<Tuple<int, int>> _hierarchy; //Tuple<index, child count>; If it is a leaf, use GetLeafInfo to find the indexInParent, totalChildrenCount
        public RTID()
        {
            _hierarchy = (new List<Tuple<int, int>>());
        }
        public RTID(List<Tuple<int, int>> hierarchy)
        {
            // The passed list is stored as is, not copied.
            _hierarchy = hierarchy == null ? new List<Tuple<int, int>>() : hierarchy;
        }
        public RTID GetParent()
        {
            // A path of one or zero pairs has the root as parent, so both [(0,3)] and [] yield
            // Root.
            if (_hierarchy.Count > 1)
            {
                List<Tuple<int, int>> parentHierarchy = new List<Tuple<int, int>>();
                for (int i = 0, count = _hierarchy.Count - 1; i < count; i++)
                    parentHierarchy.Add(_hierarchy[i]);
                return new RTID(parentHierarchy);
            }
            else
            {
                return Root;
            }
        }
        public bool GetLeafInfo(out int indexInParent, out int siblingCount)
        {
            // The empty root path has no leaf, so the outputs are zeroed and false is returned.
            if (_hierarchy.Count == 0)
            {
                indexInParent = siblingCount = 0;
                return false;
            }
            var leafTuple = _hierarchy[_hierarchy.Count - 1];
            indexInParent = leafTuple.Item1;
            siblingCount = leafTuple.Item2;
            return true;
        }
        public RTID GetChild(int childIndex, int childCount)
        {
            List<Tuple<int, int>> childHierarchy = new List<Tuple<int, int>>();
            childHierarchy.AddRange(_hierarchy);
            childHierarchy.Add(new Tuple<int, int>(childIndex, childCount));
            return new RTID(childHierarchy);
        }

        /// <summary>
        /// Convert hierachy to runtime Id array.
        /// </summary>
        public int[] ToRuntimeId()
        {
            // The root's empty path has no runtime id, in line with the root provider's null.
            if (_hierarchy.Count == 0)
                return null;
            // Only indexes are used, not counts: [(0,3),(2,5)] becomes {3, 0, 2}.
            int[] rt = new int[_hierarchy.Count + 1];
            rt[0] = 3;//UiaInterop.UiaAppendRuntimeId
            for (int i = 0; i < _hierarchy.Count; i++)
                rt[i + 1] = _hierarchy[i].Item1;
            return rt;
        }
    }
}
