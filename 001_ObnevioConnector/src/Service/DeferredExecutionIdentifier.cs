/*
 * Key for deferred work, made of an integer category and a name. Two keys are equal when their
 * categories match and either name, read as a regular expression, matches the whole of the other
 * name. Equals, the == and != operators and a category-only hash code all follow this rule.
 */
using System;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Identifies the category and name of a deferred execution process.
    /// </summary>
    public sealed class DeferredExecutionIdentifier : IEquatable<DeferredExecutionIdentifier>
    {
        public static int Category_ReadToken = 1;
        
        private int _category;
        private String _name;

        public DeferredExecutionIdentifier(int category, String name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            _category = category;
            _name = name;
        }

        /// <summary>
        /// Runs name2 as a pattern over name1 and accepts only a match as long as name1, which must
        /// then cover all of it. Example: name1 Amount1 with pattern Amount.* matches 7 of 7
        /// characters and returns true; pattern Amount matches 6 of 7 and returns false. An invalid
        /// pattern throws inside Regex and yields false.
        /// </summary>
        private static bool IsExactMatch(string name1, string name2)
        {
            try
            {
                Match m = Regex.Match(name1, name2, RegexOptions.Singleline);
                if (m != null)
                {
                    return m.Length == name1.Length;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool Equals(DeferredExecutionIdentifier other)
        {
            if (other == (DeferredExecutionIdentifier)null)
                return false;

            if (_category == other._category)
            {
                // Plain string equality is tried before the two pattern tests, which run in both
                // directions so either side may hold the pattern.
                if (_name == other._name)
                    return true;
                else if (_name == null && other._name != null)
                    return false;
                else if (_name != null && other._name == null)
                    return false;
                else if (IsExactMatch(_name, other._name))
                    return true;
                else if (IsExactMatch(other._name, _name))
                    return true;
            }
            // else
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            else
            {
                DeferredExecutionIdentifier o = obj as DeferredExecutionIdentifier;
                if (o == (DeferredExecutionIdentifier)null)
                    return false;
                else
                    return Equals(o);
            }
        }

        public override int GetHashCode()
        {
            // Only the category is hashed, because names that are equal by pattern differ as
            // strings and must still land in the same hash bucket.
            return _category.GetHashCode();
        }

        public static bool operator ==(DeferredExecutionIdentifier id1, DeferredExecutionIdentifier id2)
        {
            // Casting to object keeps the null checks from calling this operator again.
            if ((object)id1 == null || (object)id2 == null)
                return Object.Equals(id1, id2);
            else
                return id1.Equals(id2);
        }

        public static bool operator !=(DeferredExecutionIdentifier id1, DeferredExecutionIdentifier id2)
        {
            if (id1 == (DeferredExecutionIdentifier)null || id2 == (DeferredExecutionIdentifier)null)
                return !Object.Equals(id1, id2);
            else
                return !id1.Equals(id2);
        }
    }
}
