using Support.dal;

namespace dorsafen.sup
{
    /// <summary>
    /// Stores one HTML keyword cloud per language id.
    /// </summary>
    public class CKeywordCloud
    {
        // privates
        int _langId;

        /// <summary>
        /// Keyword cloud module used to view, create and edit
        /// HTML-based keyword cloud
        /// </summary>
        /// <param name="langId"> Language ID</param>
        public CKeywordCloud(int langId)
        {
            _langId = langId;
        }

        /// <summary>
        /// Queries the existing keyword cloud
        /// </summary>
        /// <returns> html formatted string </returns>
        public string Get()
        {
            string html;

            // Each call takes a data-access object from the manager and hands it back right after
            // the single query.
            ssDataAccess dla = ssDataAccessManager.GetDataAccess();
            bool ret = dla.GetKeywordCloud(_langId, out html);
            ssDataAccessManager.ReleaseDataAccess(dla);

            // Null means the lookup failed; an empty string is a cloud that exists but is empty.
            if (ret)
                return html;
            else
                return null;
        }

        /// <summary>
        /// Updates the keyword cloud or create a new one
        /// </summary>
        public bool Set(string html)
        {
            ssDataAccess dla = ssDataAccessManager.GetDataAccess();
            bool ret = dla.UpdateKeywordCloud(_langId, html);
            ssDataAccessManager.ReleaseDataAccess(dla);

            return ret;
        }
    }
}
