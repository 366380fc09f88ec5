/*
 * Holds one visitor feedback entry and writes it to the data layer. The full constructor stamps
 * the current time and at once asks the data layer how many reports it counts for the sender's IP,
 * storing the verdict in Error. SaveToDB passes the fields to AddFeedback without looking at
 * Error, so checking Error before saving is up to the caller. Each data-access handle comes from
 * ssDataAccessManager and is released in a finally block.
 */
namespace Extra
{
    using System;
    using Support.dal;

    public class CFeedback
    {
        /// <summary>
        /// Limit on the count returned by GetReportIPCount: 99 gives NoError, while 100 or more
        /// gives IPLimit.
        /// </summary>
        private const int MAX_IP = 100;
        private int _id;
        private string _ip;
        private string _name;
        private string _email;
        private string _msg;
        private DateTime _date;
        /// <summary>
        /// Stays at NoError, the enum's first member, when the parameterless constructor is used,
        /// because CheckIP only runs from the full constructor.
        /// </summary>
        private ErrorType _error;
        public ErrorType Error
        {
            get
            {
                return this._error;
            }
        }
        public CFeedback()
        {
        }

        public CFeedback(int id, string ip, string name, string email, string msg)
        {
            this._id = id;
            this._ip = ip;
            this._name = name;
            this._email = email;
            this._msg = msg;
            // Local server time, captured once here, so the saved date is the moment of
            // construction rather than the moment of SaveToDB.
            this._date = DateTime.Now;
            this._error = ErrorType.NoError;
            // Runs after _ip is assigned, so the count uses this entry's IP; it makes a database
            // call during construction.
            this.CheckIP();
        }
        public bool SaveToDB()
        {
            ssDataAccess dataAccess = ssDataAccessManager.GetDataAccess();
            bool flag1;
            try
            {
                // The data layer's bool is the result; an exception from AddFeedback reaches the
                // caller, but only after the handle is released.
                flag1 = dataAccess.AddFeedback(this._id, this._ip, this._name, this._email, this._msg, this._date);
            }
            finally
            {
                ssDataAccessManager.ReleaseDataAccess(dataAccess);
            }
            return flag1;
        }
        private void CheckIP()
        {
            try
            {
                ssDataAccess dataAccess = ssDataAccessManager.GetDataAccess();
                int i;
                try
                {
                    i = dataAccess.GetReportIPCount(this._ip);
                }
                finally
                {
                    ssDataAccessManager.ReleaseDataAccess(dataAccess);
                }
                if (i < MAX_IP)
                {
                    this._error = ErrorType.NoError;
                }
                else
                {
                    this._error = ErrorType.IPLimit;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including failing to obtain a handle, becomes DBError instead of an
                // exception, so the constructor does not throw from this check.
                this._error = ErrorType.DBError;
            }
        }
        public enum ErrorType
        {
            NoError,
            IPLimit,
            DBError
        }
    }
}
