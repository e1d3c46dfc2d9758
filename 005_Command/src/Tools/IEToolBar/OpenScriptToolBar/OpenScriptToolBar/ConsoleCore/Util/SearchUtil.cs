/*
 * Plans the order in which a list of page elements is searched for a match against a path of
 * attribute conditions. ShouldUseQuickSearch decides whether a path qualifies for a guided search,
 * and TryGetQuickSearchAttrs splits such a path into an "index" value and the other attributes.
 * GetSearchOrder estimates a likely starting position by counting opening tags in the HTML that
 * come before the searched value. It then returns a "vibration" order that fans out from that
 * start in alternating blocks toward both ends. ShouldStopSearch tells the caller when a
 * candidate's attributes satisfy every named condition. AddElementIndex and GetNearbyElementIndex
 * keep a caller-owned list of earlier matches for reuse as nearby starting points.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    /// <summary>
    /// ArrayPos is the value GetNearbyElementIndex compares; Index is stored as given and returned
    /// unchanged to the caller.
    /// </summary>
    public struct ElementIndex
    {
        public int Index;
        public int ArrayPos;
        public ElementIndex(int index, int arrayPos)
        {
            this.Index = index;
            this.ArrayPos = arrayPos;
        }
    }

    public sealed class SearchUtil
    {
        /// <summary>
        /// Serves three roles: the default block size of each vibration run, the minimum number of
        /// preceding tag matches before a start estimate is trusted, and the divisor used when the
        /// given block size does not fit the range.
        /// </summary>
        const int VibrationPercent = 10;
        const int MinElementsCount = 500; //If elements count in page is bigger than this value, we will search element from startIndex to end, and search from startIndex to 0 in order. Otherwise from 0 to end.
        static string[] SearchTextAttrs = new string[] { "text", "un" };

        public static void AddElementIndex(int index, int arrayPos, List<ElementIndex> list)
        {
            if (list != null)
            {
                // A null list is ignored; duplicates are appended as they come, and entries keep
                // insertion order.
                ElementIndex ind = new ElementIndex(index, arrayPos);
                list.Add(ind);
            }
        }

        public static ElementIndex GetNearbyElementIndex(int arrayPos, List<ElementIndex> list)
        {
            //
            //Add element matched in recently to eliminate search time
            //Example
            //<table OATSUI="Table"
            //    <tbody OATSUI="TableBody>
            //        <tr OATSUI="TableRow" un="a">
            //          <td ...
            //Search backward like VS
            //

            ElementIndex ei = new ElementIndex(-1, -1);
            // Returns the entry with the largest ArrayPos not above arrayPos, or (-1, -1) if there
            // is none. With ArrayPos values [3, 10, 7] and arrayPos 8, 3 is taken, 10 is skipped,
            // then 7 replaces it.
            if (arrayPos >= 0 && list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    ElementIndex cei = list[i];

                    if (cei.ArrayPos <= arrayPos)
                    {
                        if (cei.ArrayPos > ei.ArrayPos) { ei = cei; }

                        // The scan stops as soon as an accepted entry lies at arrayPos or one
                        // below it, so later list entries are not examined.
                        if (arrayPos - cei.ArrayPos <= 1) { 
                            break; 
                        }
                    }

                }

            }

            return ei;

        }

        public static int[] GetSearchOrder(string tag, int elementsCount, string htmlCode, bool useQuichSearch, PathAttribute path)
        {
            int startIndex = 0;

            if (useQuichSearch)
            {
                //Get possible position order.determine path.value
                if (!string.IsNullOrEmpty(tag))
                {
                    // Matches opening tags of the given name with at least one character before
                    // the closing bracket; Singleline lets a tag span line breaks.
                    Regex regTempate = new Regex("<" + tag + @"[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                    startIndex = SearchUtil.GetPossibleStartIndex(elementsCount, regTempate, htmlCode, path.Value);

                }
            }

            // With no elements the order is empty; otherwise it covers positions 0 through
            // elementsCount - 1.
            return elementsCount > 0 ? VibrationSearch(startIndex, 0, elementsCount - 1) : new int[0];
        }



        public static bool ShouldUseQuickSearch(int elementsCount, List<PathAttribute> path)
        {
            bool useQuickSearch = false;

            // Quick search needs more than MinElementsCount elements and a path of at most three
            // attributes, and every attribute checked must be a non-wildcard EQUALS condition.
            if (elementsCount > MinElementsCount && path != null && path.Count <= 3)
            {
                //Determine to decide quickSeach.
                for (int i = 0; i < path.Count; i++)
                {
                    if (!IsWildCard(path[i].Value) && string.Compare(path[i].Op, "EQUALS", true) == 0)
                    {
                        // With two attributes, the first qualifying "index" attribute enables
                        // quick search and ends the loop. Other names are passed over, so a pair
                        // with no "index" leaves the result false.
                        if (path.Count == 2)
                        {
                            if (string.Compare(path[i].Name, "index", true) == 0)
                            {
                                useQuickSearch = true;//now match an element nearby to eliminate search time
                                break;
                            }
                        }
                        else if (path.Count == 3)
                        {
                            // With three attributes, every one must be un, rn or ot; any other
                            // name turns quick search off. Paths of one attribute never enable it.
                            if (string.Compare(path[i].Name, "un", true) == 0 || string.Compare(path[i].Name, "rn", true) == 0
                                || string.Compare(path[i].Name, "ot", true) == 0)
                            {
                                useQuickSearch = true;//now match an element nearby to eliminate search time
                            }
                            else
                            {
                                useQuickSearch = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A wildcard value or an operator other than EQUALS disables quick search
                        // regardless of what earlier attributes decided.
                        useQuickSearch = false;
                        break;
                    }

                }
            }

            return useQuickSearch;
        }

        public static bool TryGetQuickSearchAttrs(int elementsCount, List<PathAttribute> path, out List<PathAttribute> quickSearchAttrs, out int index)
        {

            quickSearchAttrs = new List<PathAttribute>();
            index = -1;
            if (ShouldUseQuickSearch(elementsCount, path))
            {
                //Get possible position order.determine path.value
                for (int i = 0; i < path.Count; i++)
                {
                    if (string.Compare(path[i].Name, "index", true) == 0)
                    {
                        // The "index" value goes through int.Parse, so a non-numeric value throws;
                        // if several index attributes appear, the last one wins.
                        index = int.Parse(path[i].Value);
                    }
                    else
                    {
                        quickSearchAttrs.Add(path[i]);
                    }
                }

                return true;
            }
            //Better to match by index
            quickSearchAttrs.Add(new PathAttribute());

            // When quick search is rejected, index stays -1 and the list holds a single default
            // PathAttribute.
            return false;
        }


        public static bool ShouldStopSearch(bool useQuickSearch, Dictionary<string, string> attributes, List<PathAttribute> paths)
        {
            bool shouldStop = false;
            // Returns true only in quick-search mode when every attribute with a non-empty name
            // exists in the dictionary with a value equal ignoring case. One mismatch returns
            // false, and a list with no named attributes also gives false.
            if (useQuickSearch)
            {
                foreach (PathAttribute pa in paths)
                {
                    String Key = pa.Name;
                    if (!string.IsNullOrEmpty(Key))
                    {
                        // The key lookup uses the dictionary's own key comparer, while the value
                        // comparison always ignores case.
                        if (attributes.ContainsKey(Key) && string.Compare(attributes[Key], pa.Value, true) == 0)
                        {
                            shouldStop = true;
                            continue;
                        }
                        shouldStop = false;
                        break;

                    }


                }

            }
            return shouldStop;
        }

        private static bool IsWildCard(string value)
        {
            // Only ? and * count as wildcard characters; null or empty values are not wildcards.
            return !string.IsNullOrEmpty(value) && (value.IndexOf("?") >= 0 || value.IndexOf("*") >= 0);
        }

        private static int GetPossibleStartIndex(int elementsCount, Regex reg, string content, string searchValue)
        {
            int startIndex = 0;
            if (reg != null && !string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(searchValue))
            {
                try
                {

                    content = content.Trim();
                    searchValue = searchValue.Trim();

                    // Only the first case-insensitive occurrence of the trimmed value is used; a
                    // value at position 0 or not found leaves the start at 0.
                    int position = content.IndexOf(searchValue, StringComparison.CurrentCultureIgnoreCase);
                    if (position > 0)
                    {
                        MatchCollection mc = reg.Matches(content.Substring(0, position));
                        // The estimate needs more than ten tag matches. With 37 matching tags
                        // before the value and 200 elements the start is 36; the start is capped
                        // at elementsCount - 1.
                        if (mc.Count > VibrationPercent)
                        {
                            startIndex = mc.Count < elementsCount ? mc.Count - 1 : elementsCount - 1;
                        }

                    }
                }
                catch
                {
                }
            }

            return startIndex;
        }

        private static int GetPossibleStartIndex(int elementsCount, string regStr, string content, string searchValue)
        {
            // Ranges of twenty elements or fewer always start at 0; otherwise the pattern string
            // is compiled with IgnoreCase only and passed to the Regex overload.
            if (elementsCount > 20)
            {
                if (regStr != null && !string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(searchValue))
                {
                    Regex reg = new Regex(regStr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    return GetPossibleStartIndex(elementsCount, reg, content, searchValue);
                }
            }
            return 0;
        }
        //from last found index to end and to start from middle to ends 
        private static int[] VibrationSearch(int startIndex, int lowerBound, int highBound)
        {
            return VibrationSearch(startIndex, lowerBound, highBound, VibrationPercent);
        }

        private static unsafe int[] VibrationSearch(int startIndex, int lowerBound, int highBound, int percent)
        {
            // Swaps the bounds by addition and subtraction, without a temporary, so that
            // lowerBound is not above highBound.
            if (lowerBound > highBound)
            {
                lowerBound += highBound;
                highBound = lowerBound - highBound;
                lowerBound = lowerBound - highBound;
            }


            int indexCount = highBound - lowerBound + 1;
            int[] array = new int[indexCount];
            int i;

            // A start of 0 or less yields the plain order 0, 1, 2 and so on, counting from zero
            // rather than from lowerBound.
            if (startIndex <= 0)
            {
                for (i = 0; i < (array.Length); i++)
                {
                    array[i] = i;
                }
                return array;
            }

            // The array is pinned, and writes through pt are not bounds-checked, so the code below
            // must write no more than indexCount entries.
            fixed (int* pt = array)
            {
                if (lowerBound == highBound) { *pt = highBound; return array; }
                // With the lower bound of 0 that GetSearchOrder passes, this is the plain
                // ascending order.
                if (startIndex <= lowerBound)
                {
                    for (i = lowerBound; i <= highBound; i++)
                    {
                        pt[i] = i;
                    }
                    return array;
                }
                // A start at or beyond the upper bound reverses the order: highBound first,
                // lowerBound last.
                if (startIndex >= highBound)
                {
                    for (i = highBound; i >= lowerBound; i--)
                    {
                        pt[highBound - i] = i;
                    }
                    return array;
                }

                // A block size that is negative or wider than the range becomes a tenth of the
                // range, at least 1. For range 0..9 and percent 10, 9 / 10 is 0, so the block size
                // is 1.
                if (percent < 0 || percent > highBound - lowerBound) { percent = (highBound - lowerBound) / VibrationPercent; if (percent < 1) { percent = 1; } }

                int step = 1;
                int step_index = startIndex;
                int minIndex = startIndex;
                int maxIndex = startIndex;


                int order_idx = 0; //Set search order
                // Tracing start 5, range 0..9, block 1 gives 5, 6, 4, 7, 3, 8, 2, 9, 1, 0.
                // minIndex marks where the next forward run resumes and maxIndex where the next
                // backward run resumes.
                for (step_index = startIndex; step_index >= lowerBound && step_index <= highBound; step_index += step)
                {
                    pt[order_idx] = step_index;

                    order_idx++;

                    if (step == 1)//forward search
                    {
                        if (step_index == highBound)
                        {
                            // Setting minIndex past highBound stops forward runs; the search
                            // continues backward from maxIndex, or ends if the backward side is
                            // also used up.
                            minIndex = highBound + 1;//Mark no right to ward search
                            if (maxIndex >= lowerBound)
                            {
                                step = -1;
                                startIndex = maxIndex;
                            }
                            else
                            {
                                break;
                            }
                            step_index = startIndex;
                        }
                        else if (step_index >= startIndex + percent)
                        {
                            minIndex = step_index;
                            if (maxIndex >= lowerBound)
                            {
                                step = -1;
                                startIndex = maxIndex;
                            }
                            else
                            {
                                startIndex = minIndex;
                            }
                            step_index = startIndex;
                        }
                    }
                    else //backward search
                    {
                        if (step_index == 0)
                        {
                            // Reaching index 0 sets maxIndex to -1, which stops backward runs; the
                            // search continues forward from minIndex, or ends if that side is
                            // exhausted too.
                            maxIndex = -1;//Mark no right to backward search
                            if (minIndex <= highBound)
                            {
                                step = 1;
                                startIndex = minIndex;
                            }
                            else
                            {
                                break;
                            }
                            step_index = startIndex;
                        }
                        else if (step_index <= startIndex - percent)
                        {
                            maxIndex = step_index;
                            if (minIndex <= highBound)
                            {
                                step = 1;
                                startIndex = minIndex;
                            }
                            else
                            {
                                startIndex = maxIndex;
                            }
                            step_index = startIndex;
                        }
                    }

                }
            }

            return array;
        }
    }
}
