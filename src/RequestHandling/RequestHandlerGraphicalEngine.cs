/*
 * Serves the map page's AJAX and navigation requests: the query value "cm" picks one command, and
 * each branch writes a JavaScript or JSON-like fragment, plain text, or a redirect or transfer.
 * The commands share per-user session state. "GraphicalMarkers" holds the start, intermediate,
 * finish and no-entry flags that the flag commands edit. The "calcroute" command fills that
 * object's routes, and "getroute", "reproute" and "reproutehtml" then render them. "reproute" also
 * stores the route type that "reproutehtml" reads back. Requests that match no command fall
 * through to code that saves the map centre in session and redirects to the map page.
 */
namespace RequestHandling
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Data.SqlClient;
	using System.Web.SessionState;
	using System.Web;
	using System.Text;

	using Support;
	using config = Support.config;
	using Support.bll;
	using System.Security.Cryptography;
	using System.Runtime.InteropServices;
    using DGL.goparameters;
    using DGL.GEO.TMS;
    using DGL.MCT.TMS;
    using pfa_api;
    using dorsafen.services;
    using sme.DataProviderClasses;
    using dorsafen.bll;

	/// <summary>
	/// Implementing IRequiresSessionState gives the handler read-write access to Session, which
	/// nearly every command needs to load and store its state.
	/// </summary>
	public sealed class RequestHandlerGraphicalEngine : RequestHandlerBase, IHttpHandler, IRequiresSessionState
	{
        public void ProcessRequest(HttpContext context)
        {
            dorsafen.WebCoordinator.StartWebRequest(1);

            bwp.integration.culture.Cultures CurrentLanguage;
            // The language returned here decides which localized names and which map page every
            // later branch uses.
            SetLanguage(context, out CurrentLanguage);

            string cm = context.Request.QueryString["cm"];
            if (cm == "mmsum")
            {
                // Stays -1 when "mid" is missing or not an integer, because int.Parse throws and
                // the exception is swallowed.
                int mid = -1;
                try
                {
                    mid = int.Parse(context.Request.QueryString["mid"]);
                }
                catch (Exception) { }

                // Without a valid mid the request does not return here; it goes on through the
                // remaining checks and ends in the coordinate handling at the bottom.
                if (mid != -1)
                {
                    TransferToPage(context, CurrentLanguage);
                }
            }

            if (cm == "calcroute")
            {
                string type = "";
                if (context.Request.QueryString["t"] != null)
                {
                    type = context.Request.QueryString["t"];
                }

                // Only "f", "s" and "w" select a routing mode; any other or missing "t" ends the
                // request with an empty response and leaves the stored routes untouched.
                if (type != "f" && type != "s" && type != "w")
                {
                    return;
                }

                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    return;
                }

                // A flag with X of 0 counts as unset ("sdfa" resets flags to 0), so the start and
                // finish flags join the chain only when set. Intermediate flags are always
                // included. With start, two intermediates and no finish, the list holds 3 points.
                List<PointI32> Points = new List<PointI32>(gm.IntermFlags.Count + 2);
                if (gm.StartFlag.X > 0)
                {
                    Points.Add(gm.StartFlag);
                }
                Points.AddRange(gm.IntermFlags);
                if (gm.FinishFlag.X > 0)
                {
                    Points.Add(gm.FinishFlag);
                }

                // Old routes are discarded before recomputing, so a chain of fewer than two points
                // leaves an empty route list rather than a stale one.
                gm.Routes = new List<RoutePart>();

                #region Optimize noEntryFlags

                // Each no-entry flag is stored in meters; it is projected to level-18 pixels and
                // snapped to its nearest road, so the router receives road IDs to avoid rather
                // than coordinates.
                int[] noEntryFlags = new int[gm.NoEntryFlags.Count];
                for (int i = 0; i < noEntryFlags.Length; i++)
                {
                    int pixelX = 0;
                    int pixelY = 0;

                    double metrX = gm.NoEntryFlags[i].X;
                    double metrY = gm.NoEntryFlags[i].Y;

                    TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref metrX, ref metrY, ref pixelX, ref pixelY, (byte)18);
                    PointRoadPosition prp = pfa_engine.GetNearestRoad(pixelX, pixelY);

                    noEntryFlags[i] = prp.Road.ID_Road;
                }

                #endregion

                // One route part is computed for each consecutive pair of points. For the 3-point
                // example this gives 2 parts, (0→1) and (1→2), and every part receives the same
                // no-entry road array.
                for (int i = 1; i < Points.Count; i++)
                {
                    int sX = 0;
                    int sY = 0;
                    int fX = 0;
                    int fY = 0;

                    double sourceX = Points[i - 1].X;
                    double sourceY = Points[i - 1].Y;

                    double finishi = Points[i].X;
                    double finishy = Points[i].Y;

                    // Markers are stored in Spherical Mercator meters, but the routing engine
                    // works in level-18 pixel coordinates, so both ends are converted first.
                    TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref sourceX, ref sourceY, ref sX, ref sY, (byte)18);
                    TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref finishi, ref finishy, ref fX, ref fY, (byte)18);

                    // The mode letter picks the path criterion: "f" minimizes time, "s" minimizes
                    // distance and "w" restricts the route to pedestrian ways.
                    if (type == "f")
                        gm.Routes.Add(pfa_engine.GetBestRoutePart_PFA(sX, sY, fX, fY, PathSelectType.MinTime, ref noEntryFlags, false));
                    else if (type == "s")
                        gm.Routes.Add(pfa_engine.GetBestRoutePart_PFA(sX, sY, fX, fY, PathSelectType.MinDistance, ref noEntryFlags, false));
                    else if (type == "w")
                        gm.Routes.Add(pfa_engine.GetBestRoutePart_PFA(sX, sY, fX, fY, PathSelectType.OnlyPedestrian, ref noEntryFlags, false));
                }

                // The route is written to the session and nothing goes to the response; clients
                // fetch the result afterwards with "getroute" or "reproute".
                context.Session["GraphicalMarkers"] = gm;
                return;
            }

            if (cm == "getroute")
            {
                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    return;
                }

                // Renders whatever routes the last "calcroute" stored; without a session marker
                // object the response stays empty.
                context.Response.Write(gm.route_2_JScript());
                return;
            }

            if (cm == "reproute")
            {
                string type = "";
                if (context.Request.QueryString["t"] != null)
                {
                    type = context.Request.QueryString["t"];
                }

                // Fast ("f") and shortest ("s") routes share the vehicle description; only "w"
                // produces the pedestrian one.
                bool isFast =false;
                if (type == "f" || type == "s")
                {
                    isFast = true;
                }
                else if (type == "w")
                {
                    isFast = false;
                }
                else
                {
                    return;
                }
                // Saved so that a later "reproutehtml" request renders the same kind of
                // description without repeating the type.
                context.Session["routetype"] = type;

                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    return;
                }

                context.Response.Write(gm.routeDoc_2_JScript(CurrentLanguage, isFast));
                return;
            }

            if (cm == "reproutehtml")
            {
                // When no route type was ever stored, the HTML description defaults to the vehicle
                // form.
                bool isFast = true;
                if (context.Session["routetype"] != null)
                {
                    if (context.Session["routetype"].ToString() == "f" || context.Session["routetype"].ToString() == "s")
                    {
                        isFast = true;
                    }
                    else if (context.Session["routetype"].ToString() == "w")
                    {
                        isFast = false;
                    }
                    else
                    {
                        // A stored value other than "f", "s" or "w" ends the request with no
                        // output.
                        return;
                    }
                }

                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    return;
                }

                context.Response.Write(gm.routeDoc_2_HTML(CurrentLanguage, isFast));
                return;
            }

            if (cm == "cntrbyguid")
            {
                POI poi_1 = null;
                try
                {
                    string s = context.Request.QueryString["guid"];
                    // A missing or malformed guid makes the Guid constructor throw; the exception
                    // is swallowed and poi_1 stays null, so nothing is written.
                    poi_1 = DataProvider.TMS_Store.Collection_POIs.Get_DataByID(new Guid(s));
                }
                catch (Exception) { }

                if (poi_1 == null)
                    return;

                double _x = 0, _y = 0;
                // POI positions are held in level-18 pixels and converted back to meters, because
                // the client works in meters.
                TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref poi_1.Graphics.X, ref poi_1.Graphics.Y, ref _x, ref _y, (byte)18);

                context.Response.Clear();

                // Coordinates are truncated to whole meters, giving a fragment such as {success:
                // true, x:123, y:456}.
                context.Response.Write("{success: true, x:" + (int)_x + ", y:" + (int)_y + "}");
                return;
            }

            if (cm == "getmapcenter")
            {
                double lon = 0, lat = 0;
                int zoom = 0;
                try
                {
                    // Convert turns a missing session value (null) into 0, which fails the range
                    // checks below and selects the fixed defaults.
                    lon = Convert.ToDouble(context.Session["mapCenterX"]);
                    lat = Convert.ToDouble(context.Session["mapCenterY"]);
                    // The stored zoom is shifted down by 7 for the client's scale; a stored 12
                    // becomes 5, while results outside 0..11 fall back to 0.
                    zoom = Convert.ToInt32(context.Session["mapZoom"]) - 7;
                }
                catch { }

                if (lon < 44 || lon > 51)
                    lon = 49.87;
                if (lat < 37 || lat > 43)
                    lat = 40.4;
                if (zoom < 0 || zoom > 11)
                    zoom = 0;

                // Degrees are sent as integers scaled by 100000, so 49.87 becomes 4987000 and the
                // output stays free of culture-specific decimal separators.
                int _lon = Convert.ToInt32(lon * 100000);
                int _lat = Convert.ToInt32(lat * 100000);

                context.Response.Write(Environment.NewLine);
                context.Response.Write("var pCenter_lon = " + _lon + ";" + Environment.NewLine);
                context.Response.Write("var pCenter_lat = " + _lat + ";" + Environment.NewLine);
                context.Response.Write("var pCenter_z = " + zoom + ";" + Environment.NewLine);
                return;
            }

            if (cm == "getgmarkers")
            {
                // A user with no markers yet receives the JSON of an empty marker set instead of
                // nothing.
                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    gm = new GraphicalMarkers();
                }

                context.Response.Write(gm.ToJSON());
                return;
            }

            if (cm == "frstload")
            {
                // Starting a fresh page load drops any flags, routes and selected POI left from
                // earlier in the session.
                context.Session["GraphicalMarkers"] = null;
                context.Session["poi"] = null;

                // The layer visibility bytes kept in session become a JavaScript assignment to
                // layer_string.
                POIStateTypeSubtype poists = new POIStateTypeSubtype((byte[])context.Session["POI_Vis"]);
                string str = "layer_string = '" + poists.getTypesStatus() + "';";

                context.Response.Write(str);

                return;
            }

            if (cm == "getpoiicons")
            {
                List<POIIcon> icons = POIConfiguration.getIcons();

                // Builds a JavaScript array literal such as
                // [{id:1,icon:'a.png'},{id:2,icon:'b.png'}], adding a comma before every element
                // after the first.
                StringBuilder sb = new StringBuilder();
                sb.Append("[");
                for (int i = 0; i < icons.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }

                    sb.Append("{id:");
                    sb.Append(icons[i].ID);
                    sb.Append(",icon:'");
                    sb.Append(icons[i].Icon);
                    sb.Append("'}");
                }
                sb.Append("]");

                context.Response.Write(sb.ToString());
                return;
            }

            if (cm == "getpois")
            {
                // All of the bounding box, zoom and version must parse; any failure returns an
                // empty response.
                int count = 0;
                double b, t, r, l;
                int z;
                long version;
                try
                {
                    b = Support.sup.Transformations.String2DoubleEx(context.Request.QueryString["b"]);
                    t = Support.sup.Transformations.String2DoubleEx(context.Request.QueryString["t"]);
                    r = Support.sup.Transformations.String2DoubleEx(context.Request.QueryString["r"]);
                    l = Support.sup.Transformations.String2DoubleEx(context.Request.QueryString["l"]);
                    z = int.Parse(context.Request.QueryString["z"]);
                    version = long.Parse(context.Request.QueryString["val"]);
                    string selecteds = context.Request.QueryString["id"];
                }
                catch (Exception)
                {
                    return;
                }

                int bTms = 0; int rTms = 0; int tTms = 0; int lTms = 0;
                // The left/bottom corner yields lTms and bTms. The right/top corner's pixel X
                // lands in tTms and its pixel Y in rTms, so X is bounded by lTms..tTms and Y by
                // rTms..bTms below.
                TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref l, ref b, ref lTms, ref bTms, (byte)18);
                TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref r, ref t, ref tTms, ref rTms, (byte)18);

                POIStateTypeSubtype poists = new POIStateTypeSubtype((byte[])context.Session["POI_Vis"]);
                POI[][] pois_data = DataProvider.TMS_Store.Collection_POIs.Get_DataByXY(lTms, tTms, rTms, bTms, (byte)18, z);
                // The version value only sizes the list and the builder: a nonzero version
                // reserves room for more results.
                List<POI> newPois = new List<POI>(version != 0 ? 300 : 100);

                for (int bl_x = 0, bl_x_count = pois_data.Length; bl_x < bl_x_count; ++bl_x)
                    for (int bl_y = 0, bl_y_count = pois_data[bl_x].Length; bl_y < bl_y_count; ++bl_y)
                    {
                        POI poi_1 = pois_data[bl_x][bl_y];
                        // A POI without a display record for this zoom is not drawn at this zoom
                        // at all.
                        if (poi_1.DisplayRecords[z] == null)
                            continue;
                        // Non-default POIs are shown only when their layer key is switched on in
                        // the session visibility state; default POIs bypass that check.
                        if (poi_1.Default == false && poists.getStatus(poi_1.DisplayRecords[z].Key) == false)
                            continue;

                        // In area?
                        if (poi_1.Graphics.X < lTms || poi_1.Graphics.X > tTms)
                            continue;
                        // Together with the X test above, this drops POIs that lie in a returned
                        // block but outside the requested box. Y is kept between rTms and bTms.
                        if (poi_1.Graphics.Y > bTms || poi_1.Graphics.Y < rTms)
                            continue;

                        // The check runs before adding, so up to 401 POIs are kept. At count 400
                        // the POI is still added; the next candidate meets count 401 and breaks.
                        // Later inner loops then break at once.
                        if (count > 400)
                            break;

                        newPois.Add(poi_1);
                        ++count;
                    }

                StringBuilder sb = new StringBuilder(version != 0 ? 10000 : 4000);
                sb.Append("[");

                for (int i = 0; i < count; i++)
                {
                    POI poi_1 = newPois[i];
                    if (i > 0)
                        sb.Append(",");

                    double poiX = 0, poiY = 0;
                    // Each POI's level-18 pixel position is converted back to meters for the
                    // client.
                    TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref poi_1.Graphics.X, ref poi_1.Graphics.Y, ref poiX, ref poiY, (byte)18);
                    sb.Append("{");
                    // The type field packs Type_ into the high byte and SubType_ into the low
                    // byte. Type 3 with subtype 5 gives (3 << 8) + 5 = 773.
                    sb.AppendFormat("id:{0},x:{2},y:{3},type:{4}", poi_1.ID_Index, poi_1.ID_POI.ToString("N"), (int)poiX, (int)poiY, (poi_1.Type_ << 8) + poi_1.SubType_);
                    sb.Append("}");
                }

                sb.Append("]");

                context.Response.Clear();
                context.Response.Write(sb.ToString());

                return;
            }

            double cX = 0, cY = 0;
            byte cZ = 0, cZoom = 0;
            // Coordinates are read only for the commands from here on; every command above has
            // already returned or fallen through without them.
            SetCoordinates(context, out cX, out cY, out cZ, out cZoom);

            if (cm == "ssf" || cm == "sif" || cm == "sff" || cm == "sdf" || cm == "eif" || cm == "scf" || cm == "ecf")
            {
                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    gm = new GraphicalMarkers();
                }

                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour, so 10.5 becomes 10 and 11.5 becomes 12.
                int iX = Convert.ToInt32(cX);
                int iY = Convert.ToInt32(cY);

                bool success = true;
                switch (cm)
                {
                    case "ssf": gm.StartFlag.X = iX; gm.StartFlag.Y = iY; break;
                    // AddIFlag can refuse a flag; its false result makes the response "dlt"
                    // instead of a place description.
                    case "sif": success = gm.AddIFlag(iX, iY); break;
                    case "sff": gm.FinishFlag.X = iX; gm.FinishFlag.Y = iY; break;
                    case "eif":
                        try
                        {
                            // If "in" is missing or not a short, parsing throws before EditIFlag
                            // runs, and success stays true with the markers unchanged.
                            int num = short.Parse(context.Request.QueryString["in"]);
                            success = gm.EditIFlag(iX, iY, num);
                        }
                        catch (Exception) { }
                        break;

                    case "sdf": gm.RemoveFlag(iX, iY); break;
                    
                    case "scf":
                        gm.NoEntryFlags.Add(new PointI32(iX, iY));
                        break;

                    case "ecf":
                        try
                        {
                            int index = short.Parse(context.Request.QueryString["in"]);
                            // An index outside the no-entry list throws, and the exception is
                            // caught, so the edit is silently ignored.
                            gm.NoEntryFlags[index] = new PointI32(iX, iY);
                        }
                        catch (Exception) { }
                        break;
                }

                // The markers are saved even when the edit was ignored, so a marker object created
                // just above persists in the session.
                context.Session["GraphicalMarkers"] = gm;

                if (success)
                {
                    // The "what is here" lookup describes the clicked point. Its results are
                    // scanned, and a later result of the same kind replaces an earlier one.
                    object[] aRes_1 = DataProvider.TMS_Store.getinfo_WhatIsHere(cX, cY, cZoom);
                    string message_POI = null;
                    string message_Building = null;
                    string message_Street = null;

                    for (int i = 0; i < aRes_1.Length; ++i)
                    {
                        object o_1 = aRes_1[i];
                        if (o_1 is POI)
                        {
                            POI poi_1 = o_1 as POI;
                            // Names come in Azerbaijani and Russian for those cultures; every
                            // other culture falls back to English.
                            if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
                            {
                                message_POI = poi_1.Name.Name_az;
                            }
                            else if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
                            {
                                message_POI = poi_1.Name.Name_ru;
                            }
                            else
                            {
                                message_POI = poi_1.Name.Name_en;
                            }
                        }
                        else if (o_1 is Road_NS)
                        {
                            Road_NS street = o_1 as Road_NS;
                            if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
                            {
                                message_Street = street.Name.Name_az;
                            }
                            else if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
                            {
                                message_Street = street.Name.Name_ru;
                            }
                            else
                            {
                                message_Street = street.Name.Name_en;
                            }
                        }
                        else if (o_1 is Building)
                        {
                            Building building = o_1 as Building;
                            // Buildings without an address locator add nothing. A locator without
                            // a street still produces ", " followed by the house number.
                            if (building.AddressLocator != null)
                            {
                                if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
                                {
                                    message_Building = (building.AddressLocator.Street == null ? "" : building.AddressLocator.Street.Name_az) + ", " + building.AddressLocator.HouseNumber;
                                }
                                else if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
                                {
                                    message_Building = (building.AddressLocator.Street == null ? "" : building.AddressLocator.Street.Name_ru) + ", " + building.AddressLocator.HouseNumber;
                                }
                                else
                                {
                                    message_Building = (building.AddressLocator.Street == null ? "" : building.AddressLocator.Street.Name_en) + ", " + building.AddressLocator.HouseNumber;
                                }
                            }
                        }
                    }

                    // Only one description is written, by priority: a POI name first, then a
                    // building address, then a street name. With no match the response is empty.
                    if (message_POI != null)
                    {
                        context.Response.Write(message_POI);
                    }
                    else if (message_Building != null)
                    {
                        context.Response.Write(message_Building);
                    }
                    else if (message_Street != null)
                    {
                        context.Response.Write(message_Street);
                    }
                }
                else
                {
                    context.Response.Write("dlt");
                }

                return;
            }

            if (cm == "sdfa")
            {
                GraphicalMarkers gm = context.Session["GraphicalMarkers"] as GraphicalMarkers;
                if (gm == null)
                {
                    gm = new GraphicalMarkers();
                }

                // Zeroing marks the start and finish flags as unset for "calcroute". The computed
                // routes are not cleared here.
                gm.StartFlag.X = 0;
                gm.StartFlag.Y = 0;

                gm.FinishFlag.X = 0;
                gm.FinishFlag.Y = 0;

                gm.IntermFlags.Clear();
                gm.NoEntryFlags.Clear();

                context.Session["GraphicalMarkers"] = gm;
                return;
            }

            string fromType = context.Request.QueryString["got"];
            string fromID = context.Request.QueryString["goid"];
            string name = context.Request.QueryString["name"];

            if (cm == "getroute_old")
            {
                double lon = 0, lat = 0;
                int zoom = 0;
                try
                {
                    lon = Convert.ToDouble(context.Session["mapCenterX"]);
                    lat = Convert.ToDouble(context.Session["mapCenterY"]);
                    zoom = Convert.ToInt32(context.Session["mapZoom"]);
                }
                catch { }

                if (lon < 40 || lon > 60)
                    lon = 47.7;
                if (lat < 40 || lat > 60)
                    lat = 40.4;
                if (zoom < 4 || zoom > 18)
                    zoom = 8;

                // The legacy flags are scaled by 10 here and divided by 10 in the emitted
                // JavaScript. A stored value of 0 or a missing one leaves the flag reported as
                // unset.
                double fX = Convert.ToDouble(context.Session["RedFlagX"]) * 10;
                double fY = Convert.ToDouble(context.Session["RedFlagY"]) * 10;
                double sX = Convert.ToDouble(context.Session["BlueFlagX"]) * 10;
                double sY = Convert.ToDouble(context.Session["BlueFlagY"]) * 10;

                bool isSet1 = fX > 0 && fY > 0;
                bool isSet2 = sX > 0 && sY > 0;

                context.Response.Write("var markersSuccess = true;" + Environment.NewLine);
                if (isSet1)
                {
                    context.Response.Write("var IsStartFlagSet = true;" + Environment.NewLine);
                    // Replace turns a decimal comma from the server culture into a dot, so the
                    // emitted number is valid JavaScript.
                    context.Response.Write("var markersStartFlag_lon = " + fX.ToString().Replace(',', '.') + "/10;" + Environment.NewLine);
                    context.Response.Write("var markersStartFlag_lat = " + fY.ToString().Replace(',', '.') + "/10;" + Environment.NewLine);
                }
                else
                {
                    context.Response.Write("var IsStartFlagSet = false;" + Environment.NewLine);
                }
                if (isSet2)
                {
                    context.Response.Write("var IsFinishFlagSet = true;" + Environment.NewLine);
                    context.Response.Write("var markersFinishFlag_lon = " + sX.ToString().Replace(',', '.') + "/10;" + Environment.NewLine);
                    context.Response.Write("var markersFinishFlag_lat = " + sY.ToString().Replace(',', '.') + "/10;" + Environment.NewLine);
                }
                else
                {
                    context.Response.Write("var IsFinishFlagSet = false;" + Environment.NewLine);
                }
            }
            else
            {
                // All three values must be nonzero; otherwise the request may instead be forwarded
                // to the map page by object type and ID.
                if (cX != 0 && cY != 0 && cZoom != 0)
                {
                    // The centre is clamped into the same longitude and latitude window that
                    // "getmapcenter" accepts, so the stored values pass its range checks later.
                    if (cX < 44)
                        cX = 44;
                    if (cX > 51)
                        cX = 51;
                    if (cY < 37)
                        cY = 37;
                    if (cY > 43)
                        cY = 43;

                    context.Session["mapCenterX"] = cX;
                    context.Session["mapCenterY"] = cY;
                    context.Session["mapZoom"] = cZoom;

                    // Redirects the browser to the map page with the clamped centre and zoom in
                    // its "llz" parameter.
                    WriteHTMLPage(context, CurrentLanguage, cX, cY, cZoom);
                }
                else if (fromType != null && fromID != null)
                {
                    // Forwarding happens only for the "poi" and "mltpl" types, compared
                    // case-insensitively; other types end with no output.
                    if (fromType.ToLower() == "poi" || fromType.ToLower() == "mltpl")
                    {
                        TransferToPage(context, CurrentLanguage);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a blank page whose onLoad opens the localized map page in the configured target
        /// window. Any non-empty "t" adds the "?marker" query.
        /// </summary>
        private void WriteHTMLPage(HttpContext context, bwp.integration.culture.Cultures CurrentLanguage)
		{
			if (!string.IsNullOrEmpty(context.Request.QueryString["t"]))
			{
				if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_ru + "?marker', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
				else if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_az + "?marker', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
				else
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_en + "?marker', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
			}
			else
			{
				if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_ru + "', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
				else if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_az + "', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
				else
				{
					context.Response.Write("<html><head></head><body onLoad=\"window.open('" + Support.config.ssToolSettings.map_HTML_Page_en + "', '" + Support.config.ssToolSettings.map_HTML_Page_Target + "');\"></body></html>");
				}
			}
		}

        /// <summary>
        /// Builds the "llz=x,y,zoom" query from the centre and zoom, replacing any decimal comma
        /// with a dot so the client can parse the numbers.
        /// </summary>
        private void WriteHTMLPage(HttpContext context, bwp.integration.culture.Cultures CurrentLanguage, double dcx, double dcy, byte dcz)
		{
			// "t=marker" adds the "mrkr" flag before the llz query. "t=fb" sends every language to
			// index_fb.htm, and any other value opens the plain localized page.
			if (!string.IsNullOrEmpty(context.Request.QueryString["t"]) && context.Request.QueryString["t"] == "marker")
			{
				if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_ru + "?mrkr&" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
				else if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_az + "?mrkr&" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
				else
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_en + "?mrkr&" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
			}
            else if (!string.IsNullOrEmpty(context.Request.QueryString["t"]) && context.Request.QueryString["t"] == "fb")
            {
                if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
                {
                    context.Response.Redirect("index_fb.htm?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
                }
                else if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
                {
                    context.Response.Redirect("index_fb.htm?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
                }
                else
                {
                    context.Response.Redirect("index_fb.htm?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
                }
            }
			else
			{
				if (CurrentLanguage == bwp.integration.culture.Cultures.RU)
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_ru + "?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
				else if (CurrentLanguage == bwp.integration.culture.Cultures.AZ)
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_az + "?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
				else
				{
					context.Response.Redirect(Support.config.ssToolSettings.map_HTML_Page_en + "?" + "llz=" + dcx.ToString().Replace(',', '.') + "," + dcy.ToString().Replace(',', '.') + "," + dcz);
				}
			}
		}

		/// <summary>
		/// Server.Transfer serves the target page's content in this same request, without a
		/// client-side redirect.
		/// </summary>
		private void TransferToPage(HttpContext context, bwp.integration.culture.Cultures currentLanguage)
		{
			if (currentLanguage == bwp.integration.culture.Cultures.AZ)
			{
				// The Azerbaijani page name is fixed here, while the Russian and English pages
				// come from configuration.
				context.Server.Transfer("dev_az.htm");
			}
			else if (currentLanguage == bwp.integration.culture.Cultures.RU)
			{
                context.Server.Transfer(config.ssToolSettings.map_HTML_Page_ru);
			}
			else
			{
				context.Server.Transfer(config.ssToolSettings.map_HTML_Page_en);
			}
		}
	}
}
