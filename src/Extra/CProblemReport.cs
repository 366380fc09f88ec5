/*
 * Holds one public report (sender IP, message text, X/Y position and creation time) and moves it
 * to and from the database through a pooled ssDataAccess object. The four-argument constructor
 * stamps the current time and then counts earlier reports from the same IP, storing the outcome in
 * Error. SaveToDB inserts the fields as they stand without looking at Error, so a caller that
 * wants the limit enforced must check Error first. GetByID overwrites the fields from a stored
 * row. Each database call takes an accessor from ssDataAccessManager and returns it in a finally
 * block, so it goes back even when the call throws.
 */
using System;

using Support.dal;

namespace Extra
{
    /// <summary>
    /// Problem Report module used to save suggestions, problems
    /// and complaints from the public
    /// </summary>
    public class CProblemReport
    {
 
        // constants
        private const int MAX_IP = 100;

        // error types
        public enum ErrorType
        {
            NoError,
            /// <summary>
            /// Set when the IP already has MAX_IP (100) or more stored reports: a count of 99 gives
            /// NoError and a count of 100 gives this.
            /// </summary>
            IPLimit,
            /// <summary>
            /// Set when counting the IP's reports threw any exception, so the limit could not be
            /// checked.
            /// </summary>
            DBError
        }

        // privates
        private int _id;
        private string _ip;
        private string _message;
        private double _x;
        private double _y;
        private DateTime _date;
        /// <summary>
        /// Only the four-argument constructor sets this; GetByID leaves it alone, so an instance
        /// built with the parameterless constructor keeps the enum default NoError.
        /// </summary>
        private ErrorType _error;

        // getters
        public ErrorType Error
        {
            get 
            { 
               return _error;
            }
        }

        public string IP
        {
            get
            {
                return _ip;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public double X
        {
            get
            {
                return _x;
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
        }

        public string Date
        {
            get
            {
                // Only the calendar date is exposed; the time of day held in _date is dropped.
                return _date.ToString("dd-MM-yyyy");
            }
        }

        /// <summary>
        /// For DB operations only such as asserting IP count
        /// </summary>
        public CProblemReport()
        {
        }

        /// <summary>
        /// standard class constructor
        /// </summary>
        public CProblemReport(string ip, string message, double x, double y)
        {
            _ip = ip;
            _message = message;
            _x = x;
            _y = y;
            // Local server time, not UTC; this is the value SaveToDB stores.
            _date = DateTime.Now;

            _error = ErrorType.NoError;

            // Runs last so that _ip is already assigned when the count is taken.
            CheckIP();
        }

        public bool SaveToDB()
        {
            // insert report into DB
            ssDataAccess dla = ssDataAccessManager.GetDataAccess();
            bool ret;
            try
            {
                ret = dla.AddProblemReport(_ip, _message, _x, _y, _date);
            }
            finally
            {
                ssDataAccessManager.ReleaseDataAccess(dla);
            }

            // ret is the data layer's own success flag; an exception from AddProblemReport reaches
            // the caller after the accessor has been released.
            return ret;
        }

        public bool GetByID(int id)
        {
            string ip, message;
            double x, y;
            DateTime date;

            ssDataAccess dla = ssDataAccessManager.GetDataAccess();
            bool ret;
            try
            {
                ret = dla.GetProblemReportByID(id, out ip, out message, out x, out y, out date);
            }
            finally
            {
                ssDataAccessManager.ReleaseDataAccess(dla);
            }

            // Fields are copied only on success, so a failed lookup leaves the instance's earlier
            // values untouched.
            if (ret)
            {
                _ip = ip;
                _message = message;
                _x = x;
                _y = y;
                _date = date;

                return true;
            }

            return false;
        }

        private void CheckIP()
        {
            try
            {
                // count reports from the input IP
                ssDataAccess dla = ssDataAccessManager.GetDataAccess();
                int ipCount;
                try
                {
                    ipCount = dla.GetReportIPCount(_ip);
                }
                finally
                {
                    ssDataAccessManager.ReleaseDataAccess(dla);
                }

                if (ipCount < MAX_IP)
                    _error = ErrorType.NoError;
                else
                    _error = ErrorType.IPLimit;
            }
            catch (Exception)
            {
                _error = ErrorType.DBError;
            }
            
        }
    }
}
