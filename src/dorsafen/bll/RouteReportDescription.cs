/*
 * Holds a route summary: the total duration and distance as preformatted strings, plus an ordered
 * list of numbered text nodes, each carrying an integer letter.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace dorsafen.bll
{
    public sealed class RouteReportDescription
    {
        public string TotalDuration;
        public string TotalDistance;
        public List<RouteReportNode> Nodes;

        public RouteReportDescription()
        {
            Nodes = new List<RouteReportNode>();
        }
    }

    public sealed class RouteReportNode
    {
        public int Number;
        public int Letter;
        public string Text;

        public RouteReportNode(int number, string text, int letter)
        {
            Number = number;
            Letter = letter;
            Text = text;
        }

        /// <summary>
        /// This overload leaves Letter at 0.
        /// </summary>
        public RouteReportNode(int number, string text)
        {
            Number = number;
            Text = text;
            Letter = 0;
        }
    }
}
