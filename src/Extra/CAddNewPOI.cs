/*
 * Holds one point of interest (coordinates plus name, description, address and contact text) and
 * writes it through a pooled data-access object. SaveToDB borrows that object from
 * ssDataAccessManager, picks one of two AddNewPOI overloads, and returns the object in a finally
 * block, so a failed insert still releases it.
 */
using System;

namespace Extra
{
    public class CAddNewPOI
    {
        public enum ErrorType
        {
            NoError = 0,
            IPLimit,
            DBError
        }
        private const int MAX_IP = 100;

        private double _x;
        private double _y;
        private String _name;
        private String _description;
        private String _address;
        private String _contactInfo;

        public CAddNewPOI(double x, double y, String name, String description, String address, String contactInfo)
        {
            _x = x;
            _y = y;
            _name = name;
            _description = description;
            _address = address;
            _contactInfo = contactInfo;
        }
        
        public bool SaveToDB()
        {
			bool res = false;
			Support.dal.ssDataAccess oDataAccess = Support.dal.ssDataAccessManager.GetDataAccess();

			try
			{
				// A zero in either coordinate counts as no position. For example, x = 0 and y =
				// 40.4 call the overload without coordinates.
				if (_x == 0 || _y == 0)
					res = oDataAccess.AddNewPOI(_name, _description, _address, _contactInfo);
				else
					res = oDataAccess.AddNewPOI(_x, _y, _name, _description, _address, _contactInfo);
			}
			finally
			{
				Support.dal.ssDataAccessManager.ReleaseDataAccess(oDataAccess);
			}
            return res;
        }

        private bool IsValidIp()
        {
            return true;
        }
    }
}
