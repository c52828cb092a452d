/*
 * Parses XPath-like paths such as /Root[1]/Pane[2]/Edit[1] into linked chains of name-and-index
 * steps, then follows them while a caller walks a control tree. It tells the walker which controls
 * may be skipped and passes each control found at the end of a path to an IControlMatchHandler. A
 * stack holds one ControlTreeTrackerDepth per tree level. The walker calls OnControl for each
 * child, StepInto before visiting that child's children, and StepOut afterwards. StepInto must
 * directly follow OnControl of the parent, because the next level is built from the parent level's
 * current name and index. Initilize must run first to push the root level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Tracker is responsible for tracking the iteration of control tree,
    /// It is optional to use tracker during the control tree iteration.
    /// </summary>
    internal class ControlTreeTracker
    {
        /// <summary>
        /// Tracker depth prepresents the matching status of a control tree.
        /// </summary>
        class ControlTreeTrackerDepth
        {
            /// <summary>
            /// Matches still possible at this level; null rather than empty when none remain, which
            /// OnControl and GetMatchedFilter test for.
            /// </summary>
            private List<ControlTreeTrackerMatch> _matches;
            private IControlMatchHandler _matchHandler;
            /// <summary>
            /// Per control name, how many siblings of that name this level has seen. Only names
            /// used by some match get an entry, so a missing key means the control cannot lie on
            /// any path.
            /// </summary>
            private Dictionary<String, Int32> _controlCounter = new Dictionary<string, int>();

            public ControlTreeTrackerDepth(IControlMatchHandler matchHandler)
            {
                _matchHandler = matchHandler;
            }

            /// <summary>
            /// Name and 1-based same-name position of the last control passed to OnControl, or null
            /// and 0 when it was skipped; GetMatchedFilter reads them.
            /// </summary>
            public String CurrentName { get; private set; }
            public Int32 CurrentIndex { get; private set; }
            /// <summary>
            /// Replaces the matches and zeroes the counters. A null or empty sequence leaves the
            /// level with no matches, so every later OnControl returns SkipAll. ToList fixes a lazy
            /// query from StepInto before the parent level's current control changes.
            /// </summary>
            public void Reset(IEnumerable<ControlTreeTrackerMatch> matches)
            {
                _controlCounter.Clear();

                if (null != matches)
                {
                    this._matches = matches.ToList();
                    if (this._matches.Count == 0)
                        this._matches = null;

                    foreach (ControlTreeTrackerMatch item in matches)
                    {
                        _controlCounter[item.ControlName] = 0;
                    }
                }
                else
                {
                    this._matches = null;
                }
            }

            /// <summary>
            /// Represents the matches of controls under current control
            /// Filter the <see cref="ControlTreeTrackerMatch"/> that matches current control.
            /// </summary>
            /// <returns></returns>
            public IEnumerable<ControlTreeTrackerMatch> GetMatchedFilter()
            {
                if (this._matches == null)
                    return null;

                // The query is lazy and reads CurrentName and CurrentIndex when it is enumerated,
                // not when it is returned.
                return this._matches.Where(r => (r.ControlName == this.CurrentName && r.ControlIndex == this.CurrentIndex));
            }

            /// <summary>
            /// Counts the control among its same-name siblings and compares it with every match.
            /// Example with the single match Edit[2]: the first Edit gets index 1 and returns
            /// SkipChildren, because index 2 is still ahead. The second Edit matches, calls the
            /// handler if Edit[2] ends its path, and returns None. A third Edit finds every counter
            /// at or past its index and returns SkipAll. A Button has no counter and returns
            /// SkipMeAndChildren.
            /// </summary>
            public ControlTreeTrackOption OnControl(Control control)
            {
                if (this._matches == null)
                {
                    this.CurrentName = null;
                    this.CurrentIndex = 0;
                    return ControlTreeTrackOption.SkipAll;
                }

                // calculate control index
                if (!this._controlCounter.ContainsKey(control.Name))
                {
                    this.CurrentName = null;
                    this.CurrentIndex = 0;
                    return ControlTreeTrackOption.SkipMeAndChildren;
                }

                // Indexes are 1-based and counted per name, so the order Edit, Button, Edit gives
                // the second Edit index 2.
                this.CurrentName = control.Name;
                this.CurrentIndex = this._controlCounter[CurrentName] + 1;
                this._controlCounter[CurrentName] = CurrentIndex;

                // hasNextMatch stays true only if every match's name has been counted up to its
                // index, so nothing further at this level can match; isLastPossibleControl turns
                // false when a match of this name still wants a later index.
                bool hasNextMatch = true;
                bool isLastPossibleControl = true;
                bool hasHandled = false;

                //decide whether has next match
                //decide whether passed end
                foreach (ControlTreeTrackerMatch item in this._matches)
                {
                    //same name match
                    if (item.ControlName == this.CurrentName)
                    {
                        //same index
                        if (item.ControlIndex == this.CurrentIndex)
                        {
                            //has handler
                            if (item.Next == null &&
                                this._matchHandler != null)
                            {
                                // Only the final step of a path reaches the handler; an
                                // intermediate match just returns None so the walker steps into
                                // this control.
                                this._matchHandler.Handle(item.XPath, control);
                            }
                            hasHandled = true;
                        }
                        if (this.CurrentIndex < item.ControlIndex)
                        {
                            isLastPossibleControl = false;
                        }
                    }
                    if (this._controlCounter[item.ControlName] < item.ControlIndex)
                    {
                        hasNextMatch = false;
                    }
                }
                // A match takes priority over every skip result, even when it was the last match
                // pending.
                if (hasHandled)
                {
                    return ControlTreeTrackOption.None;
                }
                else if (hasNextMatch)
                {
                    return ControlTreeTrackOption.SkipAll;
                }
                else if (isLastPossibleControl)
                {
                    return ControlTreeTrackOption.SkipMeAndChildren;
                }
                else
                {
                    return ControlTreeTrackOption.SkipChildren;
                }
            }
        }

        /// <summary>
        /// It represents a match from <see cref="Root"/> to <see cref="Control"/>.
        /// </summary>
        private class ControlTreeTrackerMatch
        {
            private String _xpath;
            /// <summary>
            /// Builds the chain from the last component back to the first, so the returned head is
            /// the Root[1] step and each Next points one level deeper. Any component that fails the
            /// pattern makes the whole path null.
            /// </summary>
            public static ControlTreeTrackerMatch CreateFromXpath(string xpath)
            {
                if (String.IsNullOrEmpty(xpath))
                    return null;

                string xp = xpath.Trim();

                //must start from root
                if(!xp.StartsWith("/Root[1]"))
                    return null;

                // RemoveEmptyEntries drops the empty piece before the leading slash and any piece
                // from doubled slashes, so /Root[1]//Edit[1] yields two components.
                string[] comps = xp.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                ControlTreeTrackerMatch prev = null;
                for (int i = comps.Length - 1; i >= 0; i--)
                {
                    ControlTreeTrackerMatch match = CreateFromComponent(comps[i],xpath);
                    if (match == null)
                    {
                        return null;
                    }
                    match.Next = prev;
                    prev = match;
                }
                return prev;
            }

            /// <summary>
            /// Each match stores the full path as passed in, untrimmed, so the handler later
            /// receives exactly the string the caller supplied.
            /// </summary>
            private static ControlTreeTrackerMatch CreateFromComponent(string comp, string xpath)
            {
                if (String.IsNullOrEmpty(comp))
                    return null;

                string c = comp.Trim();

                Match match = rgXPathComp.Match(c);

                if (!match.Success)
                    return null;

                // The pattern allows only ASCII letters and digits in the name, and an index of 1
                // or more without leading zeros; an index too large for Int32 makes
                // Convert.ToInt32 throw instead of returning null.
                return new ControlTreeTrackerMatch()
                {
                    XPath = xpath,
                    ControlName = match.Groups["cn"].Value,
                    ControlIndex = Convert.ToInt32(match.Groups["ci"].Value),
                };
            }

            /// <summary>
            /// Control Name[ControlIndex]
            /// </summary>
            private static readonly Regex rgXPathComp = new Regex(@"^(?<cn>[a-zA-Z0-9]+)\[(?<ci>[1-9][0-9]*)\]$");

            /// <summary>
            /// Full source path, shared by every step of one chain and passed to the handler.
            /// </summary>
            public String XPath { get; private set; }
            /// <summary>
            /// Step one level below; null on the last step, which is the one that triggers the
            /// handler.
            /// </summary>
            public ControlTreeTrackerMatch Next { get; private set; }

            public String ControlName { get; private set; }
            public Int32 ControlIndex { get; private set; }
        }

        /// <summary>
        /// One tracking level per depth of the walk; the top level belongs to the children
        /// currently being visited.
        /// </summary>
        private Stack<ControlTreeTrackerDepth> _depthTrackers = new Stack<ControlTreeTrackerDepth>();

        private IControlMatchHandler _matchHandler;
        private bool _initilized = false;

        /// <summary>
        /// True only after an Initilize call in which every path parsed.
        /// </summary>
        public bool TrackerEnabled
        {
            get
            {
                return _initilized;
            }
        }

        /// <summary>
        /// Runs once; later calls return without effect. The root level is pushed before parsing,
        /// so if any path fails to parse the method returns with that level pushed but never Reset,
        /// its matches null, and TrackerEnabled false.
        /// </summary>
        public void Initilize(string[] xPaths, IControlMatchHandler matchHandler)
        {
            if (this._initilized)
                return;

            this._matchHandler = matchHandler;
            this._depthTrackers.Push(new ControlTreeTrackerDepth(this._matchHandler));

            ControlTreeTrackerDepth tracker = this._depthTrackers.Peek();

            List<ControlTreeTrackerMatch> headMathces = new List<ControlTreeTrackerMatch>();

            foreach (string p in xPaths)
            {
                ControlTreeTrackerMatch match = ControlTreeTrackerMatch.CreateFromXpath(p);

                if (match == null)
                    return;

                headMathces.Add(match);
            }
            tracker.Reset(headMathces);

            this._initilized = true;
        }

        /// <summary>
        /// Filter next level match
        /// </summary>
        public void StepInto()
        {
            // Matches that hit the current control are advanced to their next step, and those
            // ending here are dropped. If none remain, the new level has no matches and skips
            // everything below.
            ControlTreeTrackerDepth cur = this._depthTrackers.Peek();

            IEnumerable<ControlTreeTrackerMatch> matchedMatches = cur.GetMatchedFilter();

            if (matchedMatches != null)
            {
                //reduce matches
                matchedMatches = matchedMatches.Select(r => r.Next).Where(r=>r!=null);
            }

            this._depthTrackers.Push(new ControlTreeTrackerDepth(this._matchHandler));
            ControlTreeTrackerDepth neo= this._depthTrackers.Peek();
            neo.Reset(matchedMatches);
        }

        public void StepOut()
        {
            // Must pair with StepInto; once the root level is popped, OnControl and StepInto
            // throw, as Stack.Peek does on an empty stack.
            this._depthTrackers.Pop();
        }

        public ControlTreeTrackOption OnControl(Control control)
        {
            // Needs Initilize to have pushed a level first.
            return this._depthTrackers.Peek().OnControl(control);
        }
    }
}
