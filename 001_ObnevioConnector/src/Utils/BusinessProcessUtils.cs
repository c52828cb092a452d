/*
 * Reads the current user's favorite business process IDs from the "[Settings]" trustee attributes
 * on the repository session. It turns the stored text into a list of integers. A failed lookup or
 * an empty value gives an empty list, never an exception.
 */
namespace Obnevio.Connector.Utils
{
    using Obnevio.RepositoryAccess;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;

    internal class BusinessProcessUtils
    {
        #region fields

        /// <summary>
        /// Full attribute key. It includes the "[Settings]" prefix passed to Trustee.GetAttributes,
        /// so it must stay in step with that prefix.
        /// </summary>
        private static readonly string FavoriteBPAttribute = "[Settings]FavoriteBusinessProcesses";

        #endregion

        #region methods

        public static List<int> GetFavoriteBusinessProcesses(Session session)
        {
            string favoriteIntStrings;
            // Any exception while reading the attribute is treated the same as having no
            // favorites.
            try
            {
                favoriteIntStrings = GetFavoriteBusinessProcessIds(session);
            }
            catch (System.Exception)
            {
                favoriteIntStrings = string.Empty;
            }

            List<int> favoriteBPIds;
            if (!string.IsNullOrEmpty(favoriteIntStrings))
            {
                // Splits on commas and spaces, dropping empty pieces and anything that isn't an
                // int, and keeps order and duplicates. For example, "12, 7,x,,30" becomes [12, 7,
                // 30].
                favoriteBPIds = new List<int>(from s in favoriteIntStrings.Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                                              select TryParse(s) into val
                                              where val.HasValue
                                              select val.Value);
            }
            else
            {
                favoriteBPIds = new List<int>();
            }

            return favoriteBPIds;
        }

        private static string GetFavoriteBusinessProcessIds(Session session)
        {
            TrusteeAttributeCollection userAttributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            return userAttributes[FavoriteBPAttribute];
        }

        private static int? TryParse(string s)
        {
            if (int.TryParse(s, out int val))
            {
                return val;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
