/*
 * Serves HTTP requests for a captcha image and for map pictures, and loads the drawing settings
 * used for maps. The captcha handler renders the text stored in the session as a JPEG. The map
 * handler borrows a MapBuilderMapSPic from a static pool, builds the map under that builder's
 * lock, and returns it. The pool balances requests with a per-builder ActiveClients count:
 * GetMapBuilder raises it and ReleaseDataAccess lowers it, both under a lock on the pool array.
 * MapDrawingToolsMapSPic turns colours and widths from an XML colour file into pens, brushes and
 * image attributes.
 */
using System;
using System.Web;
using System.Web.SessionState;

using System.Drawing;
using Support.dal;
using Support.config;
using BRIVIVEL.Base.Figures;
using dorsafen;

namespace RequestHandling
{
	/// <summary>
	/// Needs session access to read the stored captcha text. When the session has no "captcha"
	/// entry, no image is written.
	/// </summary>
	public sealed class RequestHandlerCaptcha : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
	{

		public void ProcessRequest(System.Web.HttpContext context)
		{
			WebCoordinator.StartWebRequest(dorsafen.StatRelatedMethods.BaseMapCaptcha);
			if (context.Session["captcha"] != null)
			{
                string texture = context.Session["captcha"].ToString();
                context.Response.ContentType = "image/jpeg";
                // No-cache stops a browser from showing a stored image after the session text
                // changes. Turning off buffering streams the JPEG straight to the output as it is
                // saved.
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.BufferOutput = false;                
                // The using block disposes the generated image once it has been written to the
                // response.
                using (System.Drawing.Image captcha = Extra.CCaptcha.getImage(texture))
                    captcha.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
		}

		/// <summary>
		/// Returning true lets one instance serve many requests. The class has no fields, so
		/// requests share no state through it.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}
	}

    public sealed class RequestHandlerMapSPic : RequestHandlerBase, System.Web.IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(System.Web.HttpContext context)
        {
            WebCoordinator.StartWebRequest(dorsafen.StatRelatedMethods.BaseMapBoth);
            MapBuilderMapSPic oBuilder = MapBuilderManagerMapSPic.GetMapBuilder();
            // A builder may be handed to several requests at once, so BuildMap runs under the
            // builder's own lock. The builder is released even when BuildMap throws.
            try
            {
                lock (oBuilder)
                {
                    oBuilder.BuildMap(context);
                }
            }
            finally
            {
                MapBuilderManagerMapSPic.ReleaseDataAccess(oBuilder);
            }
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }

    public static class MapBuilderManagerMapSPic
    {
        /// <summary>
        /// Pool size and client cap are set in Initialize. GetMapBuilder loops over the array
        /// length, so changing lPoolSize later does not resize the pool.
        /// </summary>
        public static int lPoolSize;
        public static int lMaxClientsPerObject;
        private static MapBuilderMapSPic[] MapBuilderObjects;

        static MapBuilderManagerMapSPic()
        {
            Initialize();
        }

        /// <summary>
        /// Creates one new builder per pool slot (a single slot here), with a cap of 1000 clients
        /// per builder. The static constructor calls this on first use of the class.
        /// </summary>
        public static void Initialize()
        {
            lPoolSize = 1;
            MapBuilderObjects = new MapBuilderMapSPic[lPoolSize];
            lMaxClientsPerObject = 1000;
            lock (MapBuilderObjects)
            {
                for (int i = 0; i < lPoolSize; i++)
                {
                    MapBuilderObjects[i] = new MapBuilderMapSPic();
                }
            }
        }

        /// <summary>
        /// Returns the first builder that has no clients. Otherwise it returns the builder with the
        /// fewest clients among those below lMaxClientsPerObject, or null when all are at or above
        /// the cap. For example, counts [3, 1, 5] select the second builder, whose count becomes 2;
        /// counts [1000] give null. The count is raised before the lock is released, so two callers
        /// cannot both see the same builder as idle.
        /// </summary>
        public static MapBuilderMapSPic GetMapBuilder()
        {
            MapBuilderMapSPic oResult;
            lock (MapBuilderObjects)
            {
                int clients = lMaxClientsPerObject;
                MapBuilderMapSPic oLess = null;
                for (int i = 0; i < MapBuilderObjects.Length; i++)
                {
                    int iClients = MapBuilderObjects[i].ActiveClients;
                    if (iClients == 0)
                    {
                        MapBuilderObjects[i].ActiveClients += 1;
                        return MapBuilderObjects[i];
                    }
                    else if (clients <= iClients)
                        continue;
                    else
                    {
                        clients = iClients;
                        oLess = MapBuilderObjects[i];
                    }
                }
                if (oLess != null)
                    oLess.ActiveClients += 1;
                oResult = oLess;
            }
            return oResult;
        }

        /// <summary>
        /// The count is updated under the pool array's lock, as GetMapBuilder increments it.
        /// </summary>
        public static void ReleaseDataAccess(MapBuilderMapSPic MapBuilder)
        {
            lock (MapBuilderObjects)
            {
                // The decrement is skipped at zero, so a surplus release cannot push the count
                // below zero.
                if (MapBuilder.ActiveClients > 0)
                    MapBuilder.ActiveClients -= 1;
            }
        }
    }

    /// <summary>
    /// Built entirely in the constructor from map_clrs_def.xml under the configured path. Each
    /// colour or width comes from GetSetting with a fallback and is cast to Color or float.
    /// </summary>
    public class MapDrawingToolsMapSPic
    {
        public System.Drawing.Color MapBkg;

        public Pen pRoadCoverDefault;
        public Pen pRoadBorderPenDraft = new Pen(System.Drawing.Color.FromArgb(128, 128, 128), 2);

        /// <summary>
        /// Road pens are indexed by zoom 0 to 18 and road level. Slot 0 of each inner array is not
        /// filled here, and a slot stays null when its colour or width is missing.
        /// </summary>
        public Pen[][] pRoadCover = new Pen[19][];
        public Pen[][] pRoadBorder = new Pen[19][];

        public System.Drawing.Imaging.ImageAttributes iattrWhite;
        public System.Drawing.Imaging.ImageAttributes iattrWhiteZone;
        public System.Drawing.Imaging.ImageAttributes iattrBlackZone;

        public Brush bCityGreenBrush;
        public Brush bSeaWaterBrush;
        public Brush bTextLabelBrush;

        public Pen pRiverWaterPen;
        public Pen pStateBorderPen;
        public Pen pDistrictBorderPen;

        public Pen pRailwayPen_Filling;
        public Pen pRailwayPen_Inner;

        public Brush bBuildingFillBrush;
        public Pen bBuildingBorderPen;

        public Brush bBuilding3dRoofBrush;
        public Brush bBuilding3dLeftSideBrush;
        public Brush bBuilding3dRightSideBrush;


        public MapDrawingToolsMapSPic()
        {
            ConfigFile oCfg = new ConfigFile(ssToolSettings.configurationPath + "map_clrs_def.xml");

            MapBkg = (System.Drawing.Color)oCfg.GetSetting("background/color", System.Drawing.Color.White);
            
            bBuilding3dRoofBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("buildings3d/roof/color", System.Drawing.Color.Empty));
            bBuilding3dLeftSideBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("buildings3d/left/color", System.Drawing.Color.Empty));
            bBuilding3dRightSideBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("buildings3d/right/color", System.Drawing.Color.Empty));
            bBuildingFillBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("buildings/fill/color", System.Drawing.Color.Empty));

            System.Drawing.Color bClr = (System.Drawing.Color)oCfg.GetSetting("buildings/border/color", System.Drawing.Color.Empty);
            // A width of 0 or less gives a pen in Color.Empty, whose alpha is 0. The border is
            // then invisible but the pen is never null. The stream and border pens below follow
            // the same rule.
            float bWdt = (float)oCfg.GetSetting("buildings/border/width", 0f);
            if (bWdt > 0)
                bBuildingBorderPen = new Pen(bClr, bWdt);
            else
                bBuildingBorderPen = new Pen(System.Drawing.Color.Empty);


            bCityGreenBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("greenery/fill/color", System.Drawing.Color.Green));
            bSeaWaterBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("water/fill/color", System.Drawing.Color.Green));

            bClr = (System.Drawing.Color)oCfg.GetSetting("streams/border/color", System.Drawing.Color.Empty);
            bWdt = (float)oCfg.GetSetting("streams/border/width", 0f);
            if (bWdt > 0)
                pRiverWaterPen = new Pen(bClr, bWdt);
            else
                pRiverWaterPen = new Pen(System.Drawing.Color.Empty, 1);

            bClr = (System.Drawing.Color)oCfg.GetSetting("borders/state/color", System.Drawing.Color.Empty);
            bWdt = (float)oCfg.GetSetting("borders/state/width", 0f);
            if (bWdt > 0)
                pStateBorderPen = new Pen(bClr, bWdt);
            else
                pStateBorderPen = new Pen(System.Drawing.Color.Empty, 1);

            bClr = (System.Drawing.Color)oCfg.GetSetting("borders/district/color", System.Drawing.Color.Empty);
            bWdt = (float)oCfg.GetSetting("borders/district/width", 0f);
            if (bWdt > 0)
                pDistrictBorderPen = new Pen(bClr, bWdt);
            else
                pDistrictBorderPen = new Pen(System.Drawing.Color.Empty, 1);

            // Railway pens are created only when the fill colour is set and the width is positive.
            // Otherwise both stay null, which is why the dash style at the end checks the inner
            // pen first.
            System.Drawing.Color RailwayFillingClr = (System.Drawing.Color)oCfg.GetSetting("railways/fill/color", System.Drawing.Color.Empty);
            if (RailwayFillingClr != System.Drawing.Color.Empty)
            {
                float RailwayFillingWdt = (float)oCfg.GetSetting("railways/width", 0f);
                if (RailwayFillingWdt > 0)
                {
                    System.Drawing.Color RailwayInnerClr = (System.Drawing.Color)oCfg.GetSetting("railways/inner/fill/color", System.Drawing.Color.Empty);
                    float RailwayInnerWdt = (float)oCfg.GetSetting("railways/inner/width", 0f);
                    pRailwayPen_Filling = new Pen(RailwayFillingClr, RailwayFillingWdt);
                    pRailwayPen_Inner = new Pen(RailwayInnerClr, RailwayInnerWdt);
                }
            }

            bTextLabelBrush = new SolidBrush((System.Drawing.Color)oCfg.GetSetting("labels_text_def/fill/color", System.Drawing.Color.Green));

            for (int lvl = 0; lvl <= 18; lvl++)
            {
                pRoadCover[lvl] = new Pen[8];
                pRoadBorder[lvl] = new Pen[8];
            }

            // Keys are built per zoom and level; for example, zoom 12 and level 3 read
            // roads/level_3/zoom_12/cover/color and cover/width.
            for (int LvlScale = 18; LvlScale >= 0; LvlScale -= 1)
            {
                String ZoomKey = "zoom_" + LvlScale.ToString();
                for (int Lvl = 1; Lvl < 8; Lvl++)
                {
                    String RoadKey = "roads/level_" + Lvl.ToString() + "/" + ZoomKey;

                    System.Drawing.Color ClrCover = (System.Drawing.Color)oCfg.GetSetting(RoadKey + "/cover/color", System.Drawing.Color.Empty);
                    // A missing cover skips the level entirely, so its border is not read either.
                    // A border pen exists only alongside a cover pen.
                    if (ClrCover == System.Drawing.Color.Empty)
                        continue;

                    float WdtCover = (float)oCfg.GetSetting(RoadKey + "/cover/width", 0);
                    if (WdtCover <= 0)
                        continue;
                    
                    pRoadCover[LvlScale][Lvl] = new Pen(ClrCover, WdtCover);


                    System.Drawing.Color ClrBrd = (System.Drawing.Color)oCfg.GetSetting(RoadKey + "/border/color", System.Drawing.Color.Empty);
                    if (ClrBrd == System.Drawing.Color.Empty)
                        continue;

                    float WdtBrd = (float)oCfg.GetSetting(RoadKey + "/border/width", 0);
                    if (WdtBrd <= 0)
                        continue;

                    // The border pen is wider than the cover by the border width on each side. For
                    // example, cover 4 and border 1.5 give 1.5 × 2 + 4 = 7.
                    WdtBrd = (WdtBrd * 2) + WdtCover;
                    pRoadBorder[LvlScale][Lvl] = new Pen(ClrBrd, WdtBrd);


                }
            }

            System.Drawing.Imaging.ImageAttributes texturesColorKey = new System.Drawing.Imaging.ImageAttributes();
            texturesColorKey.SetColorKey(System.Drawing.Color.FromArgb(224, 224, 224), System.Drawing.Color.White);

            iattrWhite = new System.Drawing.Imaging.ImageAttributes();
            iattrWhiteZone = new System.Drawing.Imaging.ImageAttributes();
            iattrBlackZone = new System.Drawing.Imaging.ImageAttributes();

            // When an image is drawn with one of these attributes, colours in the given range
            // become transparent: pure white, greys from 224 to 255 per channel, or near-black
            // from 0 to 32 per channel.
            iattrWhite.SetColorKey(System.Drawing.Color.White, System.Drawing.Color.White);
            iattrWhiteZone.SetColorKey(System.Drawing.Color.FromArgb(224, 224, 224), System.Drawing.Color.White);
            iattrBlackZone.SetColorKey(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(32, 32, 32));

            // The state and district pens always exist here, because the branches above create a
            // pen in either case.
            pStateBorderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
            pDistrictBorderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
            if (pRailwayPen_Inner != null)
                pRailwayPen_Inner.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        private void RegisterRoadCoverPen(int Scale, short NestLevel, System.Drawing.Color Color, float Width)
        {
            if (Scale < 0 || Scale > 29)
                return;
        }
    }
}
