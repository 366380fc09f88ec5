using System;
using System.Security;
using System.Web;
using DGL.MCT.TMS;

namespace RequestHandling
{
    public sealed partial class RequestHandlerMapMenu : RequestHandlerBase, IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// These comparisons are static, so every request shares them, and each stays null until
        /// assigned; passing a null Comparison to List.Sort throws ArgumentNullException.
        /// </summary>
        private static Comparison<PTR> firstPtrComparison;
        private static Comparison<PTR> secondPtrComparison;
        private static Comparison<PTR> thirdPtrComparison;
    }
}
