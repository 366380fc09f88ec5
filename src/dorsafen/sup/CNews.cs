/*
 * Represents one news headline for the map panel. GetFirstNews fetches per-language lists of ids,
 * titles and dates, builds one item per index, and returns them as an array, or null when the data
 * layer reports failure. Title is altered on read so it can sit inside quoted strings.
 */
namespace dorsafen.sup
{
    using System;
    using System.Collections.Generic;
    using Support.dal;

    public class CNews
    {
        private int _id;
        private string _title;
        private string _text;
        private DateTime _date;
        public int ID
        {
            get
            {
                return this._id;
            }
        }
        public string Title
        {
            get
            {
                // Computed on every read and leaves _title unchanged: "Say \"hi\"\r\nnow" becomes
                // "Say `hi` now"; a null title would throw here.
                return this._title.Replace("\r\n", " ").Replace("'", "`").Replace("\"", "`");
            }
        }
        public string Text
        {
            get
            {
                return this._text;
            }
        }
        public DateTime Date
        {
            get
            {
                return this._date;
            }
        }

        public CNews(int id, string title, DateTime date)
        {
            this._id = id;
            this._title = title;
            this._date = date;
        }
        /// <summary>
        /// landId is passed straight through as the language id.
        /// </summary>
        public static CNews[] GetFirstNews(int landId)
        {
            List<CNews> list1 = new List<CNews>();
            List<int> list9;
            List<string> list5;
            List<DateTime> list6;
            ssDataAccess access3 = ssDataAccessManager.GetDataAccess();
            bool flag1 = access3.GetNewsForMapPanel(landId, out list9, out list5, out list6);
            // Released right after its single call, before any lists are read.
            ssDataAccessManager.ReleaseDataAccess(access3);
            // Items are built before the success flag is checked, taking the three lists to have
            // equal length.
            for (int i1 = 0; i1 < list9.Count; i1++)
            {
                list1.Add(new CNews(list9[i1], list5[i1], list6[i1]));
            }
            if (flag1)
            {
                return list1.ToArray();
            }
            // On failure the result is null, not an empty array, so callers must check for null.
            return null;
        }
    }
}
