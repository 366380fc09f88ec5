/*
 * Keeps the start, finish and intermediate map flags a user places, and turns the computed route
 * parts into map drawing script, point arrays and numbered turn-by-turn directions. The flag
 * methods share one rule: a click counts as hitting a flag when it lies within 20 units of it,
 * tested as squared distance below 400. Every route method reads the Routes list, so it must be
 * assigned before any of them is called. For each pair of consecutive node indices, they look up a
 * road shared by both nodes in DataProvider.TMS_Store, and they walk its Figure[0] starting from
 * the end nearer the first node. The direction builders carry a step counter, a running length and
 * a duration across route parts through ref parameters, so numbering and totals keep running from
 * one part to the next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DGL.MCT.TMS;
using pfa_api;
using sme.DataProviderClasses;
using DGL.GEO.TMS;
using Support.sup;
using bwp.integration.culture;

namespace dorsafen.bll
{
    public class GraphicalMarkers
    {
        /// <summary>
        /// A flag at (0,0) counts as not placed: RemoveFlag writes zeros back to clear a flag, and
        /// ToJSON tests X against 0 to decide whether the flag is set.
        /// </summary>
        public PointI32 StartFlag = new PointI32(0, 0);
        public PointI32 FinishFlag = new PointI32(0, 0);
        /// <summary>
        /// Only the starting capacity is 20; the list still grows past that. AddIFlag, EditIFlag
        /// and RemoveFlag keep it free of points closer than 20 units to each other.
        /// </summary>
        public List<PointI32> IntermFlags = new List<PointI32>(20);
        public List<PointI32> NoEntryFlags = new List<PointI32>(20);

        /// <summary>
        /// One entry per leg of the trip, in travel order. Each part supplies its own start track,
        /// node chain and finish track. The route methods call Routes.Count without a null check,
        /// so this field has to be assigned first.
        /// </summary>
        public List<RoutePart> Routes;

        /// <summary>
        /// Adds an intermediate flag only if it is at least 20 units from every existing one, and
        /// returns whether it was added. For example, (100,100) against an existing (110,110) gives
        /// 100+100=200, which is below 400, so it is rejected. Against (120,100) the result is
        /// exactly 400, which is not below 400, so the flag is added.
        /// </summary>
        public bool AddIFlag(int X, int Y)
        {
            for (int i = 0; i < IntermFlags.Count; i++)
            {
                // The differences are kept in long so that squaring large pixel coordinates cannot
                // overflow int.
                long dx = X - IntermFlags[i].X;
                long dy = Y - IntermFlags[i].Y;
                dx *= dx;
                dy *= dy;
                if (dx + dy < 400)
                {
                    return false;
                }
            }
            IntermFlags.Add(new PointI32(X, Y));
            return true;
        }
        /// <summary>
        /// Moves the flag at index to (X,Y) under the same 20-unit spacing rule. The index must be
        /// valid, or the first assignment throws. On a clash the flag being edited is removed from
        /// the list entirely rather than left where it was, and false is returned.
        /// </summary>
        public bool EditIFlag(int X, int Y, int index)
        {
            // Parks the edited slot at (0,0) before the scan so that its old position does not
            // count as a clash with the new one.
            IntermFlags[index] = new PointI32(0, 0);
            for (int i = 0; i < IntermFlags.Count; i++)
            {
                long dx = X - IntermFlags[i].X;
                long dy = Y - IntermFlags[i].Y;
                dx *= dx;
                dy *= dy;
                if (dx + dy < 400)
                {
                    IntermFlags.RemoveAt(index);
                    return false;
                }
            }
            // No clash was found, so the new position replaces the placeholder and the list order
            // is kept.
            IntermFlags[index] = new PointI32(X, Y);
            return true;

        }
        /// <summary>
        /// Removes at most one flag near the click, checking in order: the first intermediate flag
        /// within 20 units, then the start flag, then the finish flag. A click that misses all
        /// three changes nothing.
        /// </summary>
        public void RemoveFlag(int X, int Y)
        {
            int idx = -1;
            int dux;
            long dx, dy;
            // Scans from the front and stops at the first hit, so when two flags are both in range
            // only the earlier one in the list is removed.
            for (dux = 0; dux < IntermFlags.Count; dux++)
            {
                dx = X - IntermFlags[dux].X;
                dy = Y - IntermFlags[dux].Y;
                dx *= dx;
                dy *= dy;
                if (dx + dy < 400)
                {
                    idx = dux;
                    break;
                }

            }
            // Intermediate flags take priority, so a click near both an intermediate flag and the
            // start flag removes only the intermediate one.
            if (idx > -1)
            {
                IntermFlags.RemoveAt(idx);
                return;
            }

            // A cleared start flag sits at (0,0). A click within 20 units of the origin would
            // therefore keep matching it, which does no harm because it only writes zeros again.
            dx = X - StartFlag.X;
            dy = Y - StartFlag.Y;
            dx *= dx;
            dy *= dy;
            if (dx + dy < 400)
            {
                StartFlag.X = 0;
                StartFlag.Y = 0;
                return;
            }
            // The finish flag is checked only when neither an intermediate flag nor the start flag
            // was hit.
            dx = X - FinishFlag.X;
            dy = Y - FinishFlag.Y;
            dx *= dx;
            dy *= dy;
            if (dx + dy < 400)
            {
                FinishFlag.X = 0;
                FinishFlag.Y = 0;
                return;
            }

        }

        /// <summary>
        /// Builds a script that fills a PtsRoute array with OpenLayers points for every buildable
        /// route part, then adds one red polyline through all of them to map_layer_mct_vector.
        /// Parts of every other message type are kept here; route_2_PointArray, by contrast, keeps
        /// only parts whose message is None.
        /// </summary>
        public string route_2_JScript()
        {
            StringBuilder SB = new StringBuilder(256);
            SB.Append("var PtsRoute = new Array();" + Environment.NewLine);
            // pnum is the next free PtsRoute index. It is passed by ref so that points from later
            // parts continue the numbering, for example 0..41 for the first part and 42 onward for
            // the second.
            int pnum = 0;
            for (int i = 0; i < Routes.Count; i++)
            {
                if (Routes[i].Message != RoutePartMessage.UnbuildableRoute)
                {
                    route_2_JScript(Routes[i], SB, ref pnum);
                }
            }
            // The styling and layer code runs even when no points were written, so the script then
            // draws a line with an empty point array.
            SB.Append("var lstyle = { strokeColor: '#ff0000', strokeOpacity: 0.5, strokeWidth: 7 };" + Environment.NewLine);
            SB.Append("var line = new OpenLayers.Geometry.LineString(PtsRoute);" + Environment.NewLine);
            SB.Append("var curveFeature = new OpenLayers.Feature.Vector(line, null, lstyle);" + Environment.NewLine);
            SB.Append("map_layer_mct_vector.addFeatures([curveFeature]);" + Environment.NewLine);
            return SB.ToString();
        }
        /// <summary>
        /// Appends the points of one route part in travel order: its start track, then each road
        /// between consecutive nodes, then its finish track. Every point goes through the same
        /// projection and filtering, and pnum is advanced once for each point written.
        /// </summary>
        public void route_2_JScript(RoutePart Route, StringBuilder SB, ref int pnum)
        {
            // The previous projected point begins at int.MinValue so that the first point never
            // counts as a repeat. It is carried through all three sections, so a road that begins
            // where the start track ended does not repeat the shared point.
            int pX = int.MinValue, pY = int.MinValue;
            for (int i = 0; i < Route.StartTrack.Length; i++)
            {
                double dX = 0, dY = 0;
                // The coordinates are passed by ref straight from the track arrays. The projected
                // doubles are then rounded to integers by Convert.ToInt32, which rounds to the
                // nearest even value on exact halves, so 2.5 becomes 2.
                TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref Route.StartTrack[i].X, ref Route.StartTrack[i].Y, ref dX, ref dY, 18);
                int iX = Convert.ToInt32(dX);
                int iY = Convert.ToInt32(dY);
                // Drops consecutive duplicates after rounding. Points that were distinct in pixels
                // can collapse into the same integer, and then only the first is written.
                if (pX != iX || pY != iY)
                {
                    // Projected points with a zero or negative coordinate are left out of the
                    // script. They still update pX/pY, so a point equal to one that was skipped is
                    // not written either.
                    if (iX > 0 && iY > 0)
                    {
                        SB.Append("PtsRoute[" + pnum + "]=new OpenLayers.Geometry.Point(" + iX + ", " + iY + ");" + Environment.NewLine);
                        pnum++;
                    }
                    pX = iX;
                    pY = iY;
                }
            }

            // Walks consecutive node pairs, so a chain of n nodes gives n-1 segments and a chain
            // of one or zero nodes adds no road geometry.
            for (int i = 1; i < Route.Nodes.Length; i++)
            {
                int n1 = Route.Nodes[i - 1];
                int n2 = Route.Nodes[i];
                // Repeated node indices are skipped because they have no road between them.
                if (n1 != n2)
                {
                    // Takes the first road found in both nodes' Roads arrays, using node1's order.
                    // The break from the inner loop is followed by a check that ends the outer
                    // loop. If the nodes share no road, the segment is left out silently.
                    Road road = null;
                    Node node1 = DataProvider.TMS_Store.List_Nodes[n1];
                    Node node2 = DataProvider.TMS_Store.List_Nodes[n2];
                    for (int r1 = 0; r1 < node1.Roads.Length; r1++)
                    {
                        for (int r2 = 0; r2 < node2.Roads.Length; r2++)
                        {
                            if (node1.Roads[r1] == node2.Roads[r2])
                            {
                                road = node1.Roads[r1];
                                break;
                            }
                        }
                        if (road != null)
                        {
                            break;
                        }
                    }
                    if (road != null)
                    {
                        long dx, dy, dx1, dy1;
                        // Compares squared distances from node1 to the first and the last point of
                        // the road's first figure to decide which end to start from.
                        dx = node1.X - road.Figure[0][0].X;
                        dy = node1.Y - road.Figure[0][0].Y;
                        dx1 = node1.X - road.Figure[0][road.Figure[0].Length - 1].X;
                        dy1 = node1.Y - road.Figure[0][road.Figure[0].Length - 1].Y;
                        dx *= dx;
                        dy *= dy;
                        dx1 *= dx1;
                        dy1 *= dy1;
                        // A nearer first point means the road is walked forward. For example,
                        // node1 at (10,10) with the first point at (10,12) and the last at (50,10)
                        // gives 4 against 1600, so the walk goes forward. On a tie the reverse
                        // branch is taken.
                        if ((dx + dy) < (dx1 + dy1))
                        {
                            for (int g = 0; g < road.Figure[0].Length; g++)
                            {
                                double dX = 0, dY = 0;
                                TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref road.Figure[0][g].X, ref road.Figure[0][g].Y, ref dX, ref dY, 18);
                                int iX = Convert.ToInt32(dX);
                                int iY = Convert.ToInt32(dY);
                                if (pX != iX || pY != iY)
                                {
                                    if (iX > 0 && iY > 0)
                                    {
                                        SB.Append("PtsRoute[" + pnum + "]=new OpenLayers.Geometry.Point(" + iX + ", " + iY + ");" + Environment.NewLine);
                                        pnum++;
                                    }
                                    pX = iX;
                                    pY = iY;
                                }
                            }
                        }
                        else
                        {
                            // Walks the figure backward when node1 is closer to its last point, so
                            // that the line keeps following the direction of travel.
                            for (int g = road.Figure[0].Length - 1; g >= 0; g--)
                            {
                                double dX = 0, dY = 0;
                                TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref road.Figure[0][g].X, ref road.Figure[0][g].Y, ref dX, ref dY, 18);
                                int iX = Convert.ToInt32(dX);
                                int iY = Convert.ToInt32(dY);
                                if (pX != iX || pY != iY)
                                {
                                    if (iX > 0 && iY > 0)
                                    {
                                        SB.Append("PtsRoute[" + pnum + "]=new OpenLayers.Geometry.Point(" + iX + ", " + iY + ");" + Environment.NewLine);
                                        pnum++;
                                    }
                                    pX = iX;
                                    pY = iY;
                                }
                            }

                        }
                    }
                }
            }

            // The finish track is appended last with the same dedup state, which closes this
            // part's section of the polyline.
            for (int i = 0; i < Route.FinishTrack.Length; i++)
            {
                double dX = 0, dY = 0;
                TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref Route.FinishTrack[i].X, ref Route.FinishTrack[i].Y, ref dX, ref dY, 18);
                int iX = Convert.ToInt32(dX);
                int iY = Convert.ToInt32(dY);
                if (pX != iX || pY != iY)
                {
                    if (iX > 0 && iY > 0)
                    {
                        SB.Append("PtsRoute[" + pnum + "]=new OpenLayers.Geometry.Point(" + iX + ", " + iY + ");" + Environment.NewLine);
                        pnum++;
                    }
                    pX = iX;
                    pY = iY;
                }
            }
        }
        /// <summary>
        /// Concatenates the raw pixel points of every route part whose message is None into one
        /// array, with no projection and no removal of duplicates. Points where parts meet can
        /// therefore appear twice.
        /// </summary>
        public PointI32[] route_2_PointArray()
        {
            List<PointI32> output = new List<PointI32>();
            for (int i = 0; i < Routes.Count; i++)
            {
                if (Routes[i].Message == RoutePartMessage.None)
                {
                    PointI32[] arr = route_2_PointArray(Routes[i]);
                    output.AddRange(arr);
                }
            }
            return output.ToArray();
        }
        /// <summary>
        /// Returns one part's pixel points in travel order. It follows the same road lookup and
        /// direction choice as route_2_JScript, but it filters on the unprojected coordinates and
        /// keeps repeated points.
        /// </summary>
        public PointI32[] route_2_PointArray(RoutePart Route)
        {
            List<PointI32> output = new List<PointI32>();
            for (int i = 0; i < Route.StartTrack.Length; i++)
            {
                // The filter here checks the pixel X and Y themselves for being positive, whereas
                // the script builder checks the projected values.
                if (Route.StartTrack[i].X > 0 && Route.StartTrack[i].Y > 0)
                {
                    output.Add(new PointI32(Route.StartTrack[i].X, Route.StartTrack[i].Y));

                }
            }

            // For each distinct node pair, the first shared road is found and its figure is
            // appended in the direction whose starting end is nearer node1.
            for (int i = 1; i < Route.Nodes.Length; i++)
            {
                int n1 = Route.Nodes[i - 1];
                int n2 = Route.Nodes[i];
                if (n1 != n2)
                {
                    Road road = null;
                    Node node1 = DataProvider.TMS_Store.List_Nodes[n1];
                    Node node2 = DataProvider.TMS_Store.List_Nodes[n2];
                    for (int r1 = 0; r1 < node1.Roads.Length; r1++)
                    {
                        for (int r2 = 0; r2 < node2.Roads.Length; r2++)
                        {
                            if (node1.Roads[r1] == node2.Roads[r2])
                            {
                                road = node1.Roads[r1];
                                break;
                            }
                        }
                        if (road != null)
                        {
                            break;
                        }
                    }
                    if (road != null)
                    {
                        long dx, dy, dx1, dy1;
                        dx = node1.X - road.Figure[0][0].X;
                        dy = node1.Y - road.Figure[0][0].Y;
                        dx1 = node1.X - road.Figure[0][road.Figure[0].Length - 1].X;
                        dy1 = node1.Y - road.Figure[0][road.Figure[0].Length - 1].Y;
                        dx *= dx;
                        dy *= dy;
                        dx1 *= dx1;
                        dy1 *= dy1;
                        // Reuses the squared-distance rule: the forward walk when node1 is
                        // strictly nearer Figure[0][0], otherwise the backward walk.
                        if ((dx + dy) < (dx1 + dy1))
                        {
                            for (int g = 0; g < road.Figure[0].Length; g++)
                            {
                                if (road.Figure[0][g].X > 0 && road.Figure[0][g].Y > 0)
                                {
                                    output.Add(new PointI32(road.Figure[0][g].X, road.Figure[0][g].Y));
                                }
                            }
                        }
                        else
                        {
                            for (int g = road.Figure[0].Length - 1; g >= 0; g--)
                            {
                                if (road.Figure[0][g].X > 0 && road.Figure[0][g].Y > 0)
                                {
                                    output.Add(new PointI32(road.Figure[0][g].X, road.Figure[0][g].Y));
                                }
                            }

                        }
                    }
                }
            }

            // The finish track's positive points come last, so the array reads start track, roads,
            // finish track.
            for (int i = 0; i < Route.FinishTrack.Length; i++)
            {
                if (Route.FinishTrack[i].X > 0 && Route.FinishTrack[i].Y > 0)
                {
                    output.Add(new PointI32(Route.FinishTrack[i].X, Route.FinishTrack[i].Y));

                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Builds the HTML-fragment directions for all route parts and puts a heading with the
        /// total length and travel time in front. Car trips add up a time for each road; for other
        /// trips the time is derived from the total length once all parts are done.
        /// </summary>
        public string routeDoc_2_JScript(Cultures Lng, bool isCar)
        {

            StringBuilder SB = new StringBuilder(256);
            double RTotalLen = 0;
            // The starting value of duration selects the mode: 0 makes each part add road times to
            // it, while -1 is a marker that tells the per-part method to skip all time sums.
            double duration;
            if (isCar)
            {
                duration = 0;
            }
            else
            {
                duration = -1;
            }
            // NN is the shared step number. It starts at 1 and is passed by ref, so numbering
            // continues across parts rather than starting again.
            int NN = 1;
            for (int i = 0; i < Routes.Count; i++)
            {
                if (isCar)
                {
                    // RouteHeader is i+1, so part one is labelled A and part two B. Routes.Count
                    // is passed so that only the last part writes the closing letter.
                    routeDoc_2_JScript(Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
                else
                {
                    routeDoc_2_JScript(Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
            }
            // This can only be reached in the non-car mode, because car durations start at 0 and
            // only ever grow. For example, a total of 1320 gives 20.
            if (duration < 0)
            {
                duration = RTotalLen / 66.0;  //~4km/h
            }
            // The summary heading is put at position 0, in front of the steps already built, and
            // only when some length was added up. A route with zero length gets its steps but no
            // heading.
            if (RTotalLen > 0)
            {
                if (isCar)
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        // The duration is rounded up before it is formatted, so 19.2 is shown as
                        // 20. The Azerbaijani, Russian and English branches differ only in wording
                        // and in which Stuff formatter they call.
                        SB.Insert(0, "<h4>Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen) + "<br/>Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration)) + " (İdeal yol şəraiti üçün)</h4>");

                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        SB.Insert(0, "<h4>Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen) + "<br/>Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration)) + " (При идеальных условиях)</h4>");
                    }
                    else
                    {
                        SB.Insert(0, "<h4>Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen) + "<br/>Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration)) + " (For ideal traffic condition)</h4>");
                    }
                }
                else
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        SB.Insert(0, "<h4>Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen) + "<br/>Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration)) + "</h4>");

                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        SB.Insert(0, "<h4>Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen) + "<br/>Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration)) + "</h4>");
                    }
                    else
                    {
                        SB.Insert(0, "<h4>Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen) + "<br/>Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration)) + "</h4>");
                    }
                }
            }
            return SB.ToString();
        }

        /// <summary>
        /// Appends the directions for one route part. It writes a lettered start line, then merges
        /// consecutive roads on the same street into a single go step with their summed length, and
        /// writes a turn step at each change of street. After that it handles the finish track and
        /// writes a finish line with the running total length. RouteHeader must fall in 1..26 for
        /// the letter lookup.
        /// </summary>
        public void routeDoc_2_JScript(RoutePart Route, Cultures Lng, int RouteHeader, StringBuilder SB, ref double RTotalLen, ref double duration, ref int NN, int nodeCount)
        {
            // Length is the distance run up on the current street that has not yet been written.
            // It goes into RTotalLen only when a go step is closed.
            double Length = 0;
            Road prev = null;
            // Letters label the waypoints: the start of part k gets the letter at k-1 and the
            // final finish gets the letter at nodeCount. Indexing the string needs nodeCount to be
            // 25 or less, or it throws.
            var abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string start;
            if (Lng == Cultures.LNG_AZ)
            {
                const string atext = "Start: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_az);

            }
            else if (Lng == Cultures.LNG_RU)
            {
                const string atext = "Старт: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_ru);
            }
            else
            {
                const string atext = "Start: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_en);
            }
            // Step labels are chosen once per call in the requested language, with English for any
            // culture that is neither AZ nor RU.
            string go, turn, finish, totalLength;
            if (Lng == Cultures.LNG_AZ)
            {
                go = "Davam et";
                turn = "Dön";
                finish = "Finiş";
                totalLength = "Ümumi məsafə";
            }
            else if (Lng == Cultures.LNG_RU)
            {
                go = "Ехать";
                turn = "Повернуть";
                finish = "Финиш";
                totalLength = "Общая длина";
            }
            else
            {
                go = "Go";
                turn = "Turn";
                finish = "Finish";
                totalLength = "Total Length";
            }
            // The "000 " format pads the step number to three digits and adds a space, so 7 is
            // written as "007 ". Numbers above 999 simply grow wider.
            SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'><div class='mr_text_abc'>" + abc[RouteHeader - 1] + "</div>" + start + "</div></div>" + Environment.NewLine);
            NN++;
            // The start road seeds the street comparison, and its track length opens the first
            // run, so the start track counts toward the distance of the first go step.
            prev = Route.StartRoad;
            Length = Route.StartTrackLength;
            for (int i = 1; i < Route.Nodes.Length; i++)
            {
                int from = Route.Nodes[i - 1];
                int to = Route.Nodes[i];
                // Repeated node indices and pairs with no shared road add neither distance nor
                // duration.
                if (from != to)
                {
                    Road road = null;
                    Node node1 = DataProvider.TMS_Store.List_Nodes[from];
                    Node node2 = DataProvider.TMS_Store.List_Nodes[to];
                    for (int r1 = 0; r1 < node1.Roads.Length; r1++)
                    {
                        for (int r2 = 0; r2 < node2.Roads.Length; r2++)
                        {
                            if (node1.Roads[r1] == node2.Roads[r2])
                            {
                                road = node1.Roads[r1];
                                break;
                            }
                        }
                        if (road != null)
                        {
                            break;
                        }
                    }
                    if (road != null)
                    {
                        // The time for a road is its length divided by speed times 16.7, and roads
                        // with zero speed are skipped. For example, a length of 1000 at speed 60
                        // adds 1000/1002, about 0.998. The start track is never added to duration.
                        if (duration != -1 && road.Speed > 0)
                        {
                            duration += road.Length / (road.Speed * 16.7);
                        }
                        // Streets are compared with ==, so two roads with no street both compare
                        // equal to null and merge into one run with an empty name.
                        if (prev.AddressLocator.Street == road.AddressLocator.Street)
                        {
                            Length += road.Length;
                            prev = road;
                        }
                        else
                        {
                            // The run that is ending belongs to prev, so its street name is the
                            // one used as the label of the go step.
                            if (Lng == Cultures.LNG_AZ)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                            }
                            // A run of zero length writes no go step, but the turn step is still
                            // written.
                            if (Length > 0)
                            {
                                SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div></div>" + Environment.NewLine);
                                NN++;
                            }
                            string s;
                            if (Lng == Cultures.LNG_AZ)
                            {
                                // The turn text names the old and the new street joined by " - ".
                                // A missing street turns into an empty string, which can leave
                                // just " - ".
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_en);
                            }
                            SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + turn + ": " + s + "</div></div>" + Environment.NewLine);
                            NN++;
                            // The closed run is added to the running total, and the new road's
                            // full length starts the next run.
                            RTotalLen += Length;
                            Length = road.Length;
                            prev = road;
                        }

                    }
                }
            }
            // The finish track adds time using the finish road's speed, under the same zero-speed
            // rule as the roads.
            if (duration != -1 && Route.FinishRoad.Speed > 0)
            {
                duration += Route.FinishTrackLength / (Route.FinishRoad.Speed * 16.7);
            }
            // When the finish road is on the current street, the finish track extends the open
            // run, and one go step covers both.
            if (prev.AddressLocator.Street == Route.FinishRoad.AddressLocator.Street)
            {
                Length += Route.FinishTrackLength;
                prev = Route.FinishRoad;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div></div>" + Environment.NewLine);
                    NN++;
                }
            }
            else
            {
                // Otherwise the open run is closed with a go step, a turn onto the finish street
                // is written, and the finish track is then written as a go step of its own.
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div></div>" + Environment.NewLine);
                    NN++;
                }
                string t;
                if (Lng == Cultures.LNG_AZ)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + turn + ": " + t + "</div></div>" + Environment.NewLine);
                NN++;
                RTotalLen += Length;
                Length = Route.FinishTrackLength;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div></div>" + Environment.NewLine);
                    NN++;
                }
            }
            // After this line RTotalLen holds the total of all parts so far, so the finish line of
            // each part shows a running total and not that part's own length.
            RTotalLen += Length;
            // Only the last part's finish line gets a waypoint letter, the one after the last
            // start. For example, with three parts the starts are A, B and C and the final finish
            // is D.
            if (RouteHeader == nodeCount)
            {
                SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'><div class='mr_text_abc'>" + abc[nodeCount] + "</div>" + finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start + "</div></div>" + Environment.NewLine);

            }
            else
            {
                SB.Append("<div class='mr_block'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start + "</div></div>" + Environment.NewLine);
            }
            // The finish line uses a number too, so the next part's start line continues from the
            // following number.
            NN++;
        }





        /// <summary>
        /// Works the same way as routeDoc_2_JScript, covering the same heading logic, duration
        /// modes and running totals, but it calls the HTML per-part builder, whose blocks alternate
        /// styling.
        /// </summary>
        public string routeDoc_2_HTML(Cultures Lng, bool isCar)
        {

            StringBuilder SB = new StringBuilder(256);
            double RTotalLen = 0;
            double duration;
            if (isCar)
            {
                duration = 0;
            }
            else
            {
                duration = -1;
            }
            int NN = 1;
            for (int i = 0; i < Routes.Count; i++)
            {
                if (isCar)
                {
                    routeDoc_2_HTML(Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
                else
                {
                    routeDoc_2_HTML(Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
            }
            // The duration for non-car trips is derived here after all parts, in the same way as
            // in the JScript variant.
            if (duration < 0)
            {
                duration = RTotalLen / 66.0;  //~4km/h
            }
            if (RTotalLen > 0)
            {
                if (isCar)
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        SB.Insert(0, "<h4>Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen) + "<br/>Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration)) + " (İdeal yol şəraiti üçün)</h4>");

                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        SB.Insert(0, "<h4>Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen) + "<br/>Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration)) + " (При идеальных условиях)</h4>");
                    }
                    else
                    {
                        SB.Insert(0, "<h4>Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen) + "<br/>Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration)) + " (For ideal traffic condition)</h4>");
                    }
                }
                else
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        SB.Insert(0, "<h4>Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen) + "<br/>Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration)) + "</h4>");

                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        SB.Insert(0, "<h4>Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen) + "<br/>Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration)) + "</h4>");
                    }
                    else
                    {
                        SB.Insert(0, "<h4>Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen) + "<br/>Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration)) + "</h4>");
                    }
                }
            }
            return SB.ToString();
        }

        /// <summary>
        /// Writes the same step sequence as the JScript per-part builder, but each block chooses
        /// its CSS class by the parity of NN and ends with a clearing div, so rows alternate
        /// visually even across part boundaries.
        /// </summary>
        public void routeDoc_2_HTML(RoutePart Route, Cultures Lng, int RouteHeader, StringBuilder SB, ref double RTotalLen, ref double duration, ref int NN, int nodeCount)
        {
            double Length = 0;
            Road prev = null;
            var abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string start;
            if (Lng == Cultures.LNG_AZ)
            {
                const string atext = "Start: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_az);

            }
            else if (Lng == Cultures.LNG_RU)
            {
                const string atext = "Старт: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_ru);
            }
            else
            {
                const string atext = "Start: ";
                start = atext + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_en);
            }
            string go, turn, finish, totalLength;
            if (Lng == Cultures.LNG_AZ)
            {
                go = "Davam et";
                turn = "Dön";
                finish = "Finiş";
                totalLength = "Ümumi məsafə";
            }
            else if (Lng == Cultures.LNG_RU)
            {
                go = "Ехать";
                turn = "Повернуть";
                finish = "Финиш";
                totalLength = "Общая длина";
            }
            else
            {
                go = "Go";
                turn = "Turn";
                finish = "Finish";
                totalLength = "Total Length";
            }
            // The class comes from NN before the increment, so odd numbers get mr_block and even
            // ones mr_block_even. With NN continuing across parts, a part can begin on either
            // style.
            SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'><div class='mr_text_abc'>" + abc[RouteHeader - 1] + "</div>" + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
            NN++;
            prev = Route.StartRoad;
            Length = Route.StartTrackLength;
            for (int i = 1; i < Route.Nodes.Length; i++)
            {
                int from = Route.Nodes[i - 1];
                int to = Route.Nodes[i];
                if (from != to)
                {
                    Road road = null;
                    Node node1 = DataProvider.TMS_Store.List_Nodes[from];
                    Node node2 = DataProvider.TMS_Store.List_Nodes[to];
                    for (int r1 = 0; r1 < node1.Roads.Length; r1++)
                    {
                        for (int r2 = 0; r2 < node2.Roads.Length; r2++)
                        {
                            if (node1.Roads[r1] == node2.Roads[r2])
                            {
                                road = node1.Roads[r1];
                                break;
                            }
                        }
                        if (road != null)
                        {
                            break;
                        }
                    }
                    if (road != null)
                    {
                        // Same duration rule as the other builders: it is skipped when duration is
                        // -1 or the road's speed is not positive.
                        if (duration != -1 && road.Speed > 0)
                        {
                            duration += road.Length / (road.Speed * 16.7);
                        }
                        if (prev.AddressLocator.Street == road.AddressLocator.Street)
                        {
                            Length += road.Length;
                            prev = road;
                        }
                        else
                        {
                            if (Lng == Cultures.LNG_AZ)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                            }
                            if (Length > 0)
                            {
                                SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                                NN++;
                            }
                            string s;
                            if (Lng == Cultures.LNG_AZ)
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_en);
                            }
                            SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + turn + ": " + s + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                            NN++;
                            RTotalLen += Length;
                            Length = road.Length;
                            prev = road;
                        }

                    }
                }
            }
            if (duration != -1 && Route.FinishRoad.Speed > 0)
            {
                duration += Route.FinishTrackLength / (Route.FinishRoad.Speed * 16.7);
            }
            // Same street means the finish track joins the open run; otherwise the code writes go,
            // turn onto the finish street, and a separate go.
            if (prev.AddressLocator.Street == Route.FinishRoad.AddressLocator.Street)
            {
                Length += Route.FinishTrackLength;
                prev = Route.FinishRoad;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                    NN++;
                }
            }
            else
            {
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                    NN++;
                }
                string t;
                if (Lng == Cultures.LNG_AZ)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + turn + ": " + t + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                NN++;
                RTotalLen += Length;
                Length = Route.FinishTrackLength;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
                    NN++;
                }
            }
            RTotalLen += Length;
            // Adds the closing waypoint letter only for the last part, as in the JScript builder.
            if (RouteHeader == nodeCount)
            {
                SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'><div class='mr_text_abc'>" + abc[nodeCount] + "</div>" + finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);

            }
            else
            {
                SB.Append("<div class='" + (NN % 2 == 1 ? "mr_block" : "mr_block_even") + "'><div class='mr_sp'>" + NN.ToString("000 ") + "</div><div class='mr_text'>" + finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start + "</div><div style='clear:both'></div></div>" + Environment.NewLine);
            }
            NN++;
        }



        /// <summary>
        /// Collects the same directions as RouteReportNode entries in a RouteReportDescription
        /// rather than as markup, and fills TotalDistance and TotalDuration in place of the HTML
        /// heading. Both totals stay unset when the total length is zero.
        /// </summary>
        public RouteReportDescription routeDoc_2_PDF(Cultures Lng, bool isCar)
        {

            StringBuilder SB = new StringBuilder(256);
            double RTotalLen = 0;
            double duration;
            if (isCar)
            {
                duration = 0;
            }
            else
            {
                duration = -1;
            }
            int NN = 1;
            // One description object is shared by every part, so the nodes of all parts end up in
            // one list in step order.
            RouteReportDescription rrd = new RouteReportDescription();
            for (int i = 0; i < Routes.Count; i++)
            {
                if (isCar)
                {
                    routeDoc_2_PDF(rrd, Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
                else
                {
                    routeDoc_2_PDF(rrd, Routes[i], Lng, i + 1, SB, ref RTotalLen, ref duration, ref NN, Routes.Count);
                }
            }
            if (duration < 0)
            {
                duration = RTotalLen / 66.0;  //~4km/h
            }
            // The totals are set only when some length was added up, under the same rule that
            // gates the heading in the HTML builders.
            if (RTotalLen > 0)
            {
                if (isCar)
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        rrd.TotalDistance = "Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen);
                        rrd.TotalDuration = "Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration)) + " (İdeal yol şəraiti üçün)";

                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        rrd.TotalDistance = "Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen);
                        rrd.TotalDuration = "Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration)) + " (При идеальных условиях)";
                    }
                    else
                    {
                        rrd.TotalDistance = "Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen);
                        rrd.TotalDuration = "Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration)) + " (For ideal traffic condition)";
                    }
                }
                else
                {
                    if (Lng == Cultures.LNG_AZ)
                    {
                        rrd.TotalDistance = "Ümumi məsafə : " + Stuff.FormatDistanceToM_az(RTotalLen);
                        rrd.TotalDuration = "Ümumi vaxt : " + Stuff.FormatTimeToM_az(Math.Ceiling(duration));
                    }
                    else if (Lng == Cultures.LNG_RU)
                    {
                        rrd.TotalDistance = "Общая длина : " + Stuff.FormatDistanceToM_ru(RTotalLen);
                        rrd.TotalDuration = "Время в пути : " + Stuff.FormatTimeToM_ru(Math.Ceiling(duration));
                    }
                    else
                    {
                        rrd.TotalDistance = "Total Length : " + Stuff.FormatDistanceToM_en(RTotalLen);
                        rrd.TotalDuration = "Travel time : " + Stuff.FormatTimeToM_en(Math.Ceiling(duration));
                    }
                }
            }
            return rrd;
        }

        /// <summary>
        /// Adds one part's steps to rrd.Nodes using the same street-merging, turn and finish logic
        /// as the HTML builders. Waypoint lines use the three-argument node constructor with a
        /// letter position, and the other steps use the two-argument one.
        /// </summary>
        public void routeDoc_2_PDF(RouteReportDescription rrd, RoutePart Route, Cultures Lng, int RouteHeader, StringBuilder SB, ref double RTotalLen, ref double duration, ref int NN, int nodeCount)
        {
            double Length = 0;
            Road prev = null;
            string start;
            if (Lng == Cultures.LNG_AZ)
            {
                start = "Start: " + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_az);

            }
            else if (Lng == Cultures.LNG_RU)
            {
                start = "Старт: " + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_ru);
            }
            else
            {
                start = "Start: " + (Route.StartRoad.AddressLocator.Street == null ? "" : Route.StartRoad.AddressLocator.Street.Name_en);
            }
            string go, turn, finish, totalLength;
            if (Lng == Cultures.LNG_AZ)
            {
                go = "Davam et";
                turn = "Dön";
                finish = "Finiş";
                totalLength = "Ümumi məsafə";
            }
            else if (Lng == Cultures.LNG_RU)
            {
                go = "Ехать";
                turn = "Повернуть";
                finish = "Финиш";
                totalLength = "Общая длина";
            }
            else
            {
                go = "Go";
                turn = "Turn";
                finish = "Finish";
                totalLength = "Total Length";
            }
            // The start node passes RouteHeader as its waypoint position: 1 for the first part, 2
            // for the second, and so on.
            rrd.Nodes.Add(new RouteReportNode(NN, start, RouteHeader));
            NN++;
            prev = Route.StartRoad;
            Length = Route.StartTrackLength;
            for (int i = 1; i < Route.Nodes.Length; i++)
            {
                int from = Route.Nodes[i - 1];
                int to = Route.Nodes[i];
                if (from != to)
                {
                    Road road = null;
                    Node node1 = DataProvider.TMS_Store.List_Nodes[from];
                    Node node2 = DataProvider.TMS_Store.List_Nodes[to];
                    for (int r1 = 0; r1 < node1.Roads.Length; r1++)
                    {
                        for (int r2 = 0; r2 < node2.Roads.Length; r2++)
                        {
                            if (node1.Roads[r1] == node2.Roads[r2])
                            {
                                road = node1.Roads[r1];
                                break;
                            }
                        }
                        if (road != null)
                        {
                            break;
                        }
                    }
                    if (road != null)
                    {
                        // Duration is added up here just as in the other builders, so the PDF
                        // totals match the HTML ones for the same routes.
                        if (duration != -1 && road.Speed > 0)
                        {
                            duration += road.Length / (road.Speed * 16.7);
                        }
                        if (prev.AddressLocator.Street == road.AddressLocator.Street)
                        {
                            Length += road.Length;
                            prev = road;
                        }
                        else
                        {
                            if (Lng == Cultures.LNG_AZ)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                            }
                            if (Length > 0)
                            {
                                // Go and turn nodes carry only the step number and the text, with
                                // no waypoint position.
                                rrd.Nodes.Add(new RouteReportNode(NN, go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start));
                                NN++;

                            }
                            string s;
                            if (Lng == Cultures.LNG_AZ)
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_az);
                            }
                            else if (Lng == Cultures.LNG_RU)
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_ru);
                            }
                            else
                            {
                                s = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (road.AddressLocator.Street == null ? "" : road.AddressLocator.Street.Name_en);
                            }
                            rrd.Nodes.Add(new RouteReportNode(NN, turn + ": " + s));
                            NN++;
                            RTotalLen += Length;
                            Length = road.Length;
                            prev = road;
                        }

                    }
                }
            }
            if (duration != -1 && Route.FinishRoad.Speed > 0)
            {
                duration += Route.FinishTrackLength / (Route.FinishRoad.Speed * 16.7);
            }
            // The finish track merges into the open run when the street is unchanged, and
            // otherwise ends with go, turn and go nodes, as in the other builders.
            if (prev.AddressLocator.Street == Route.FinishRoad.AddressLocator.Street)
            {
                Length += Route.FinishTrackLength;
                prev = Route.FinishRoad;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    rrd.Nodes.Add(new RouteReportNode(NN, go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start));
                    NN++;

                }
            }
            else
            {
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {
                    rrd.Nodes.Add(new RouteReportNode(NN, go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start));
                    NN++;

                }
                string t;
                if (Lng == Cultures.LNG_AZ)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_az) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_ru) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    t = (prev.AddressLocator.Street == null ? "" : prev.AddressLocator.Street.Name_en) + " - " + (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                rrd.Nodes.Add(new RouteReportNode(NN, turn + ": " + t));
                NN++;
                RTotalLen += Length;
                Length = Route.FinishTrackLength;
                if (Lng == Cultures.LNG_AZ)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_az);
                }
                else if (Lng == Cultures.LNG_RU)
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_ru);
                }
                else
                {
                    start = (Route.FinishRoad.AddressLocator.Street == null ? "" : Route.FinishRoad.AddressLocator.Street.Name_en);
                }
                if (Length > 0)
                {

                    rrd.Nodes.Add(new RouteReportNode(NN, go + ": (" + Stuff.FormatDistanceToM_en(Length) + ") " + start));
                    NN++;
                }
            }
            RTotalLen += Length;
            if (RouteHeader == nodeCount)
            {
                // The last part's finish node gets position nodeCount+1, one past the last start,
                // which matches the letter the HTML builders take from abc[nodeCount].
                rrd.Nodes.Add(new RouteReportNode(NN, finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start, (nodeCount + 1)));

            }
            else
            {
                rrd.Nodes.Add(new RouteReportNode(NN, finish + ": (" + totalLength + ": " + Stuff.FormatDistanceToM_en(RTotalLen) + ") " + start));
            }
            NN++;
        }




        /// <summary>
        /// Writes the flag state as an object literal with single-quoted keys. startFlagSet and
        /// finishFlagSet are true only when X is nonzero, and only then are the coordinates
        /// written. The intermediate flags follow as an array of X/Y pairs in list order.
        /// </summary>
        public string ToJSON()
        {
            StringBuilder SB = new StringBuilder(256);
            SB.Append("{");
            // Only X is tested, so a flag at a nonzero Y but X of 0 is reported as not set.
            if (StartFlag.X == 0)
            {
                SB.Append("'startFlagSet':false,");
            }
            else
            {
                SB.Append("'startFlagSet':true,");
                SB.Append("'startFlagX':" + StartFlag.X.ToString() + ",");
                SB.Append("'startFlagY':" + StartFlag.Y.ToString() + ",");
            }
            if (FinishFlag.X == 0)
            {
                SB.Append("'finishFlagSet':false,");
            }
            else
            {
                SB.Append("'finishFlagSet':true,");
                SB.Append("'finishFlagX':" + FinishFlag.X.ToString() + ",");
                SB.Append("'finishFlagY':" + FinishFlag.Y.ToString() + ",");
            }
            // Each field ends with a trailing comma, so imedFlags always comes last and closes the
            // object without a dangling comma.
            SB.Append("'imedFlags':[");
            for (int i = 0; i < IntermFlags.Count; i++)
            {
                SB.Append("{'X':" + IntermFlags[i].X.ToString() + ",'Y':" + IntermFlags[i].Y.ToString() + "}");
                // A comma is placed between entries only, so an empty list is written as [] and
                // one flag as a single object.
                if (i < IntermFlags.Count - 1)
                {
                    SB.Append(",");
                }
            }
            SB.Append("]");
            SB.Append("}");
            return SB.ToString();
        }


    }
}
