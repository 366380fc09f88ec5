/*
 * Keeps a pool of 100 map builders, handed out in round-robin order while counting the active
 * users of each. The static constructor fills the pool on first use, and every method locks on the
 * pool array.
 */
namespace RequestHandling
{
    public static class MapBuilderManagerXYZ
    {
        public static int lPoolSize;
        public static int lMaxClientsPerObject;
        private static int APos;
        private static MapBuilderXYZ[] MapBuilderObjects = null;
        static MapBuilderManagerXYZ()
        {
            Initialize();
        }

        public static void Initialize()
        {
            lPoolSize = 100;
            MapBuilderObjects = new MapBuilderXYZ[lPoolSize];
            lMaxClientsPerObject = 1000;
            lock (MapBuilderObjects)
            {
                for (int i = 0; i < lPoolSize; i++)
                    MapBuilderObjects[i] = new MapBuilderXYZ();
            }
            APos = 0;
        }

        public static void RefreshOptionsFromXML()
        {
            if (MapBuilderObjects != null)
            {
                lock (MapBuilderObjects)
                {
                    for (int i = 0; i < lPoolSize; i++)
                    {
                        MapBuilderObjects[i].RefreshOptionsFromXML();
                    }
                }
            }
        }

        public static MapBuilderXYZ GetMapBuilder()
        {
            MapBuilderXYZ MapBuilder;
            lock (MapBuilderObjects)
            {
                // The next builder is returned whatever its ActiveClients count, so one builder
                // can serve several requests at once. The 101st call gets index 0 again.
                MapBuilder = MapBuilderObjects[APos];

                MapBuilder.ActiveClients += 1;

                APos++;
                if (APos >= lPoolSize)
                    APos = 0;
            }
            return MapBuilder;
        }

        public static void ReleaseDataAccess(MapBuilderXYZ MapBuilder)
        {
            lock (MapBuilderObjects)
            {
                // This check keeps the count from dropping below zero on an extra release.
                if (MapBuilder.ActiveClients > 0)
                {
                    MapBuilder.ActiveClients -= 1;
                }
            }
        }
    }
}
