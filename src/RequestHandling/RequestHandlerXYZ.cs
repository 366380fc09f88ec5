/*
 * Takes a pooled map builder, builds the response while holding a lock on it, and returns it to
 * the pool in finally.
 */
using System.Web;
using System.Web.SessionState;
using Support.sup;

namespace RequestHandling
{
    public sealed class RequestHandlerXYZ : IHttpHandler, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            dorsafen.WebCoordinator.StartWebRequest(1);
            MapBuilderXYZ MapBuilder = MapBuilderManagerXYZ.GetMapBuilder();
            try
            {
                // The lock is needed because the pool can hand the same builder to concurrent
                // requests.
                lock (MapBuilder)
                {
                    MapBuilder.BuildMap(context);
                }
            }
            finally
            {
                MapBuilderManagerXYZ.ReleaseDataAccess(MapBuilder);
            }
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }
}
