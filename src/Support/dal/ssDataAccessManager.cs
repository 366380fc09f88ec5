/*
 * Holds five data access objects created by reflection and lends them out with a per-object client
 * count. GetDataAccess prefers an idle object, otherwise the least-loaded one, and
 * ReleaseDataAccess lowers the count. Initialize must run before GetDataAccess, since both lock on
 * the array it creates.
 */
using System;
using Support.sup;

namespace Support.dal
{
    public static class ssDataAccessManager
    {
        public static int lPoolSize;
        public static int lMaxClientsPerObject;
        private static ssDataAccess[] DataAccessObjects = null;

        public static string IndexHTMLFileContent_az;
        public static string IndexHTMLFileContent_en;
        public static string IndexHTMLFileContent_ru;

        public static void Initialize()
        {
            lPoolSize = 5;
            DataAccessObjects = new ssDataAccess[lPoolSize];
            lMaxClientsPerObject = 1000;

            String strPreferedClass = "Support.dal.ssMSSQLDataAccess";
            try
            {
                // Type.GetType returns null for a name it cannot resolve from this assembly or the
                // core library. CreateInstance then throws, the catch logs it, and the pool
                // entries stay null.
                Type type = Type.GetType(strPreferedClass);
                lock (DataAccessObjects)
                {
                    for (int i = 0; i < lPoolSize; i++)
                        DataAccessObjects[i] = (ssDataAccess)Activator.CreateInstance(type);
                }
            }
            catch
            {
                ssEventLogger.AddException("DataAccessmanager - could not recognize option DBAccessType.");
            }
        }

        public static ssDataAccess GetDataAccess()
        {
            lock (DataAccessObjects)
            {
                // Starting at lMaxClientsPerObject (1000) means an object is chosen only with
                // fewer clients than that. If every object has 1000 or more, null is returned.
                int MinClients = lMaxClientsPerObject;
                ssDataAccess DataAccess = null;
                for (int i = 0; i < DataAccessObjects.Length; i++)
                {
                    int ActiveClients = DataAccessObjects[i].ActiveClients;
                    if (ActiveClients == 0)
                    {
                        DataAccessObjects[i].ActiveClients++;
                        return DataAccessObjects[i];
                    }

                    // The strict comparison keeps the earliest of equally loaded objects: counts
                    // 3,1,2,1,4 pick index 1, whose count then becomes 2.
                    if (MinClients > ActiveClients)
                    {
                        MinClients = ActiveClients;
                        DataAccess = DataAccessObjects[i];
                    }
                }

                if (DataAccess != null)
                    DataAccess.ActiveClients++;

                return DataAccess;
            }
        }
        public static void ReleaseDataAccess(ssDataAccess DataAccess)
        {
            // The pool array is locked, as in GetDataAccess, so the increment and this decrement
            // are serialized.
            lock (DataAccessObjects)
            {
                if (DataAccess.ActiveClients > 0)
                    DataAccess.ActiveClients--;
            }
        }
        public static int Get_Route_Container_em()
        {
            return 0;
        }
        public static void ReleaseRoute_Container()
        {
        }
    }
}
