/*
 * Runs one-time startup in the static constructor, which fires on first access to the class, such
 * as the StartWebRequest call each request makes. The steps depend on their order: coordinator
 * setup and logging, the data access pool, POI images, the map file, buildings read and indexed,
 * search synonyms, the routing network, and finally marking default POIs.
 */
using System;
using System.Collections.Generic;
using DGL.MCT.TMS;
using DGL.salg;
using sme.CoordinatorClasses;
using sme.DataProviderClasses;
using Support.config;
using Support.dal;

namespace dorsafen
{
    public static class WebCoordinator
    {
        public static TMS_Store_SearchEngine TMSStoreSearchEngine;

        static WebCoordinator()
        {
            TMSStoreSearchEngine = new TMS_Store_SearchEngine();


            Coordinator.Initialize();
            DataProvider.TMS_Store.ActivateMessageLogger(ssToolSettings.logsLocationPath);

            ssDataAccessManager.Initialize();

            dorsafen.dal.small.POI_MainGIS.FillByImages(ssToolSettings.applicationPath + "\\img\\map_icnl\\poi_mgis_", ".png");

            Coordinator.do_map_load_map_file();

            // The pool must be initialized above before this; a null here would throw when the
            // buildings are read.
            ssDataAccess DataAccess = ssDataAccessManager.GetDataAccess();
            List<Building> ML;
            // Release sits in finally so the pool count drops even if reading fails. The exception
            // then makes the static constructor fail.
            try
            {
                ML = DataAccess.GetAllBuildings();
            }
            finally
            {
                ssDataAccessManager.ReleaseDataAccess(DataAccess);
            }

            DataProvider.TMS_Store.Collection_Buildings_3D.AddBuildings(ML);
            DataProvider.TMS_Store.Collection_Buildings_3D.BuildIndexes(50);

            DataProvider.TMS_Store.doasn_map_index_buildings3D();
            TMSStoreSearchEngine.Synonyms_FileName = ssToolSettings.seSynonymsFile;
            pfa_api.pfa_engine.LoadNetwork(DataProvider.TMS_Store);

            string[] RM = new string[] { "ОНУШ", "ОНУВ", 
        "ПГ", "ОПР", "ОЗЛБ", "ОССтд", "ОДКМнмт", 
        "ИПА", "ОБФК", "ОДКМуз", "ОДРМ", "ОИАэр", "ОЗЛСп", "АМСПл", 
        "АМСН", "ОИАзс" };

            for (int i = 0; i < DataProvider.TMS_Store.Collection_POIs.POIs.Length; i++)
            {
                POI O = DataProvider.TMS_Store.Collection_POIs.POIs[i];
                // A POI becomes default if its Type_/SubType_ pair is 9/2 or 30/2, or if its
                // MCTType equals any code in RM. Other POIs keep their current Default value.
                if ((O.Type_ == 9 && O.SubType_ == 2) || (O.Type_ == 30 && O.SubType_ == 2) || Array.Exists(RM, c => c == O.MCTType))
                    O.Default = true;
            }
        }

        public static class WebRequestType
        {
            public const int SimpleRequest = 1;
        }

        /// <summary>
        /// The body is empty, but calling it forces the static constructor to finish before the
        /// caller continues.
        /// </summary>
        public static void StartWebRequest(int Tag)
        {
        }
        public static void EndWebRequest(int Tag)
        {
        }
    }
}
