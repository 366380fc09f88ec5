/*
 * Renders one 256×256 map tile per HTTP request from in-memory layer collections and writes it to
 * the response as JPEG, GIF or PNG. A builder first takes its colours, pens and output format from
 * an XML settings file or by cloning another builder's settings, then BuildMap parses the tile
 * coordinates, queries each layer by the tile's bounding box and paints the layers in a fixed
 * order onto one bitmap. Stored coordinates are in units of zoom-18 pixels and are shifted right
 * to reach the requested zoom. The bitmap, its Graphics and the encoder state belong to the
 * instance, and BuildMap and both refresh methods lock the bitmap, so one builder draws one tile
 * at a time.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D; 
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Collections;
using ImageManipulation;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using DGL.MCT.TMS;
using TMS = DGL.MCT.TMS;
using Extra;
using System.Collections.Generic;
using System.Drawing.Text;
using Support.bll.graphics3;
using System.Linq;
using sme.DataProviderClasses;
using Support.config;
using DGL.goparameters;

namespace RequestHandling
{
    /// <summary>
    /// Each instance owns its canvas and a full set of pens and brushes; the copy constructor gives
    /// a separate builder with the same look and its own GDI+ objects.
    /// </summary>
    public class MapBuilderXYZ 
    {

        /// <summary>
        /// Tile canvas, 256 by 256 pixels with 24-bit colour and no alpha. It is also the lock
        /// object for rendering and settings refreshes on this instance, so it must exist before
        /// either refresh method runs.
        /// </summary>
        Bitmap bmp;
        /// <summary>
        /// Second canvas, created only by the copy constructor.
        /// </summary>
        Bitmap bmpLeft;
        /// <summary>
        /// Drawing surface over bmp with anti-aliasing and high-quality interpolation, pixel
        /// offset, compositing and text; every layer is painted through it.
        /// </summary>
        Graphics G;
        Graphics GLeft;  
        /// <summary>
        /// Output format flags. RefreshOptionsFromXML sets exactly one of them, and PNG takes
        /// precedence over GIF and GIF over JPEG when the settings enable more than one.
        /// </summary>
        bool Output_PNG;
        bool Output_GIF;
        bool Output_JPG = true;
        /// <summary>
        /// Encoder found by MIME type for JPEG or GIF; set to null for PNG, which is saved through
        /// ImageFormat.Png instead.
        /// </summary>
        ImageCodecInfo imageOutputCodec;
        /// <summary>
        /// JPEG quality parameter passed to Save; rebuilt from the configured quality on every JPEG
        /// refresh.
        /// </summary>
        EncoderParameters encoderParams;
        /// <summary>
        /// A second JPEG quality setting of 25, built only by the parameterless constructor.
        /// </summary>
        EncoderParameters encoderParamsDraft;
        /// <summary>
        /// Reused buffer for PNG output; null in JPEG mode, and created with 100 KB initial
        /// capacity when GIF or PNG is chosen and none exists yet.
        /// </summary>
        MemoryStream MStream;
        /// <summary>
        /// Backing value for ActiveClients; this class only stores it.
        /// </summary>
        int lActiveClients;

        public Color MapBkg;
        /// <summary>
        /// Road cover pens, indexed first by zoom 0 to 18 and then by road level 0 to 7 taken from
        /// the low three bits of a road's LType. Level 0 and any unconfigured level stay null and
        /// are not drawn.
        /// </summary>
        public Pen[][] pRoadCover = new Pen[19][];
        /// <summary>
        /// Border pen for each zoom and level, drawn under the cover pen; its width is the cover
        /// width plus twice the configured border width.
        /// </summary>
        public Pen[][] pRoadBorder = new Pen[19][];
        public Pen pRoadCoverDefault;
        /// <summary>
        /// Colour keys for DrawImage: iattrWhite makes pure white transparent, iattrWhiteZone every
        /// colour from (224,224,224) up to white, iattrBlackZone every colour from black up to
        /// (32,32,32).
        /// </summary>
        public ImageAttributes iattrWhite;
        public ImageAttributes iattrWhiteZone;  //Ignore Color Same as background
        public ImageAttributes iattrBlackZone;
        public Brush bCityGreenBrush;
        public Brush bSeaWaterBrush;
        public Brush bTextLabelBrush;
        public Pen pRiverWaterPen;
        public Pen pStateBorderPen;
        public Pen pDistrictBorderPen;
        /// <summary>
        /// Railway pens start with an empty colour and keep it unless the settings supply a colour
        /// and a positive width.
        /// </summary>
        public Pen pRailwayPen_Filling = new Pen(Color.Empty);
        public Pen pRailwayPen_Inner = new Pen(Color.Empty);
        public Brush bBuildingFillBrush;
        public Pen bBuildingBorderPen;
        public Brush bBuilding3dRoofBrush;
        public Brush bBuilding3dLeftSideBrush;
        public Brush bBuilding3dRightSideBrush;
        /// <summary>
        /// Configured JPEG quality, read by RefreshOptionsFromXML and copied by
        /// RefreshOptionsFromObject.
        /// </summary>
        public long JPEGQuality;
        /// <summary>
        /// Quantizer that maps the tile to the web palette for GIF output; null in JPEG and PNG
        /// modes.
        /// </summary>
        private PaletteQuantizer Qt;

        /// <summary>
        /// The canvas is created first because RefreshOptionsFromXML locks on bmp. The encoder and
        /// quantizer set up here are then replaced or cleared by that refresh according to the
        /// configured format.
        /// </summary>
        public MapBuilderXYZ() {
            bmp = new Bitmap(256, 256, PixelFormat.Format24bppRgb);
            G = Graphics.FromImage(bmp);
            G.SmoothingMode = SmoothingMode.AntiAlias;
            G.InterpolationMode = InterpolationMode.HighQualityBicubic;
            G.PixelOffsetMode = PixelOffsetMode.HighQuality;
            G.CompositingQuality = CompositingQuality.HighQuality;
            G.TextRenderingHint = TextRenderingHint.AntiAlias;

            // Picks the first encoder whose MIME type is JPEG; if none is found the codec stays
            // null.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            for (int nIndex = 0; nIndex < codecs.Length; nIndex++)
            {
                if (codecs[nIndex].MimeType == "image/jpeg")
                {
                    imageOutputCodec = codecs[nIndex];
                    break;
                }
            }

            long JPEGQuality = 85;
            EncoderParameter parameter = new EncoderParameter(Encoder.Quality, JPEGQuality);
            encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = parameter;

            JPEGQuality = 25;
            parameter = new EncoderParameter(Encoder.Quality, JPEGQuality);
            encoderParamsDraft = new EncoderParameters(1);
            encoderParamsDraft.Param[0] = parameter;

            // Copies the WPF web palette into GDI+ colours so the quantizer can reduce each tile
            // to that fixed palette.
            ArrayList C = new ArrayList(256);
            for (int i = 0; i < BitmapPalettes.WebPalette.Colors.Count; i++)
            {
                System.Windows.Media.Color c = BitmapPalettes.WebPalette.Colors[i];
                C.Add(Color.FromArgb(c.R, c.G, c.B));
            }
            Qt = new PaletteQuantizer(C);

            RefreshOptionsFromXML();

            ImageAttributes iattrWhite1 = new ImageAttributes();
            iattrWhite1.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);

            // SetColorKey(low, high) makes every pixel whose channels all lie within the range
            // transparent when an image is drawn with these attributes.
            iattrWhite = new ImageAttributes();
            iattrWhiteZone = new ImageAttributes();
            iattrBlackZone = new ImageAttributes();
            iattrWhite.SetColorKey(Color.White, Color.White);
            iattrWhiteZone.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);
            iattrBlackZone.SetColorKey(Color.Black, Color.FromArgb(32,32,32));
        }

        /// <summary>
        /// Builds a builder with the same output format and styles as MB without reading the
        /// settings file. The canvas comes before RefreshOptionsFromObject because that method
        /// locks on it, and MB must already be fully configured, since each of its pens and brushes
        /// is cloned.
        /// </summary>
        public MapBuilderXYZ(MapBuilderXYZ MB)
        {
            bmp = new Bitmap(256, 256, PixelFormat.Format24bppRgb);
            bmpLeft = new Bitmap(256, 256, PixelFormat.Format24bppRgb);
            G = Graphics.FromImage(bmp);
            GLeft = Graphics.FromImage(bmpLeft);
            G.SmoothingMode = SmoothingMode.AntiAlias;
            G.InterpolationMode = InterpolationMode.HighQualityBicubic;
            G.PixelOffsetMode = PixelOffsetMode.HighQuality;
            G.CompositingQuality = CompositingQuality.HighQuality;
            G.TextRenderingHint = TextRenderingHint.AntiAlias;            

            RefreshOptionsFromObject(MB);

            ImageAttributes iattrWhite1 = new ImageAttributes();
            iattrWhite1.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);

            iattrWhite = new ImageAttributes();
            iattrWhiteZone = new ImageAttributes();
            iattrBlackZone = new ImageAttributes();
            iattrWhite.SetColorKey(Color.White, Color.White);
            iattrWhiteZone.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);
            iattrBlackZone.SetColorKey(Color.Black, Color.FromArgb(32, 32, 32));


            // Sets the dash styles on the cloned pens, matching what RefreshOptionsFromXML
            // applies.
            pStateBorderPen.DashStyle = DashStyle.DashDot;
            pDistrictBorderPen.DashStyle = DashStyle.DashDot;
            pRailwayPen_Inner.DashStyle = DashStyle.Dash;
        }

        /// <summary>
        /// Reloads every style and the output format from map_clrs_def.xml under the configured
        /// path while holding the canvas lock, so a render on this instance never runs with
        /// half-updated pens. Each pen and brush is replaced with a new object rather than changed
        /// in place.
        /// </summary>
        public 
        void 
        RefreshOptionsFromXML() 
        {
            lock(bmp)
            {
            
                ConfigFile cfgFullFile = new ConfigFile(ssToolSettings.configurationPath + "map_clrs_def.xml");

                //Output Parameters
                string sOutput_JPG = cfgFullFile.GetSetting("output_jpg/actual", "");
                string sOutput_GIF = cfgFullFile.GetSetting("output_gif/actual", "");
                string sOutput_PNG = cfgFullFile.GetSetting("output_png/actual", "");

                // Only the exact text YES enables a format. PNG is checked first, so PNG plus GIF
                // gives PNG; with neither set, JPEG is used whatever output_jpg says.
                if (sOutput_PNG == "YES") { Output_JPG = false; Output_PNG = true; Output_GIF = false; }
                else if (sOutput_GIF == "YES") { Output_JPG = false; Output_PNG = false; Output_GIF = true; }
                else { Output_JPG = true; Output_PNG = false; Output_GIF = false; }

                if (Output_JPG)
                {
                    // 50 is passed as the default quality; the JPEG encoder takes a value from 0
                    // to 100.
                    JPEGQuality = cfgFullFile.GetSetting("output_jpg/quality", 50);
                    MStream = null;

                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                    for (int nIndex = 0; nIndex < codecs.Length; nIndex++)
                    {
                        if (codecs[nIndex].MimeType == "image/jpeg")
                        {
                            imageOutputCodec = codecs[nIndex];
                            break;
                        }
                    }

                    EncoderParameter parameter = new EncoderParameter(Encoder.Quality, JPEGQuality);
                    encoderParams = new EncoderParameters(1);
                    encoderParams.Param[0] = parameter;

                    Qt = null;
                }
                else if (Output_GIF)
                {
                    if (MStream == null)
                    {
                        MStream = new MemoryStream(100 * 1024);
                    }

                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                    for (int nIndex = 0; nIndex < codecs.Length; nIndex++)
                    {
                        if (codecs[nIndex].MimeType == "image/gif")
                        {
                            imageOutputCodec = codecs[nIndex];
                            break;
                        }
                    }

                    ArrayList C = new ArrayList(256);
                    for (int i = 0; i < BitmapPalettes.WebPalette.Colors.Count; i++)
                    {
                        System.Windows.Media.Color c = BitmapPalettes.WebPalette.Colors[i];
                        C.Add(Color.FromArgb(c.R, c.G, c.B));
                    }
                    Qt = new PaletteQuantizer(C);
                }
                else if (Output_PNG)
                {
                    // PNG is saved with ImageFormat.Png in BuildMap, so no codec is kept.
                    imageOutputCodec = null;
                    if (MStream == null)
                    {
                        MStream = new MemoryStream(100 * 1024);
                    }
                    Qt = null;
                }

                MapBkg = cfgFullFile.GetSetting("background/color", Color.White);

                // The three 3D faces get alpha 200 over the configured colour, so the map beneath
                // shows through slightly.
                bBuilding3dRoofBrush = new SolidBrush(Color.FromArgb(200, cfgFullFile.GetSetting("buildings3d/roof/color", Color.Empty)));
                bBuilding3dLeftSideBrush = new SolidBrush(Color.FromArgb(200, cfgFullFile.GetSetting("buildings3d/left/color", Color.Empty)));
                bBuilding3dRightSideBrush = new SolidBrush(Color.FromArgb(200, cfgFullFile.GetSetting("buildings3d/right/color", Color.Empty)));


                bBuildingFillBrush = new SolidBrush(cfgFullFile.GetSetting("buildings/fill/color", Color.Empty));
                Color clrBuildingBorder = cfgFullFile.GetSetting("buildings/border/color", Color.Empty);
                float fBuildingBorderWidth = cfgFullFile.GetSetting("buildings/border/width", 0f);
                // A border pen is built only for a positive width. Otherwise the pen gets
                // Color.Empty, whose alpha is zero, so drawing with it leaves no mark and BuildMap
                // needs no null check.
                if (fBuildingBorderWidth > 0)
                {
                    bBuildingBorderPen = new Pen(clrBuildingBorder, fBuildingBorderWidth);
                }
                else
                {
                    bBuildingBorderPen = new Pen(Color.Empty);
                }

                bCityGreenBrush = new SolidBrush(cfgFullFile.GetSetting("greenery/fill/color", Color.Green));
                bSeaWaterBrush = new SolidBrush(cfgFullFile.GetSetting("water/fill/color", Color.Green));

                
                // Streams, state borders and district borders follow the same rule: without a
                // positive width the pen has the transparent empty colour.
                Color clrStreamBorder = cfgFullFile.GetSetting("streams/border/color", Color.Empty);
                float fStreamBorderWidth = cfgFullFile.GetSetting("streams/border/width", 0f);
                if (fStreamBorderWidth > 0)
                {
                    pRiverWaterPen = new Pen(clrStreamBorder, fStreamBorderWidth);
                }
                else
                {
                    pRiverWaterPen = new Pen(Color.Empty);
                }

                Color clrStateBorder = cfgFullFile.GetSetting("borders/state/color", Color.Empty);
                float fStateBorderWidth = cfgFullFile.GetSetting("borders/state/width", 0f);
                if (fStateBorderWidth > 0)
                {
                    pStateBorderPen = new Pen(clrStateBorder, fStateBorderWidth);
                }
                else
                {
                    pStateBorderPen = new Pen(Color.Empty);
                }

                Color clrDistrictBorder = cfgFullFile.GetSetting("borders/district/color", Color.Empty);
                float fDistrictBorderWidth = cfgFullFile.GetSetting("borders/district/width", 0f);
                if (fDistrictBorderWidth > 0)
                {
                    pDistrictBorderPen = new Pen(clrDistrictBorder, fDistrictBorderWidth);
                }
                else
                {
                    pDistrictBorderPen = new Pen(Color.Empty);
                }

                Color clrRailway = cfgFullFile.GetSetting("railways/fill/color", Color.Empty);
                // The railway pens are replaced only when both a colour and a positive width are
                // set. Otherwise they keep their earlier value, and on first load that value is a
                // default pen with an empty colour.
                if (clrRailway != Color.Empty)
                {
                    float fRailwayWidth = cfgFullFile.GetSetting("railways/width", 0f);
                    if (fRailwayWidth > 0)
                    {
                        Color clrRailwayInner = cfgFullFile.GetSetting("railways/inner/fill/color", Color.Empty);
                        float fRailwayInnerWidth = cfgFullFile.GetSetting("railways/inner/width", 0f);
                        pRailwayPen_Filling = new Pen(clrRailway, fRailwayWidth);
                        pRailwayPen_Inner = new Pen(clrRailwayInner, fRailwayInnerWidth);
                    }                    
                }


                bTextLabelBrush = new SolidBrush(cfgFullFile.GetSetting("labels_text_def/fill/color", Color.Green));

                // Every zoom gets fresh arrays of eight pens, so levels missing from a new
                // settings file become null instead of keeping pens from an earlier load.
                for (int i = 0; i <= 18; i++)
                {
                    pRoadCover[i] = new Pen[8];
                    pRoadBorder[i] = new Pen[8];
                }
                for (int i = 18; i >= 0; i--)
                {
                    // Setting keys have the form roads/level_J/zoom_I/..., for example
                    // roads/level_3/zoom_15/cover/width; level 0 is never read.
                    string sZoomLevel = "zoom_" + i.ToString();
                    for (int j = 1; j < 8; j++)
                    {
                        string sRoadLevel = "roads/level_" + j.ToString() + "/" + sZoomLevel;

                        Color clrRoadCover = cfgFullFile.GetSetting(sRoadLevel + "/cover/color", Color.Empty);
                        // A cover pen needs a non-empty colour and a positive width. A border pen
                        // additionally needs both of its own, and is never created without a cover
                        // pen.
                        if (clrRoadCover != Color.Empty)
                        {
                            float fRoadCover = cfgFullFile.GetSetting(sRoadLevel + "/cover/width", 0);
                            if (fRoadCover > 0)
                            {
                                pRoadCover[i][j] = new Pen(clrRoadCover, fRoadCover);

                                Color clrRoadBorder = cfgFullFile.GetSetting(sRoadLevel + "/border/color", Color.Empty);
                                if (clrRoadBorder != Color.Empty)
                                {
                                    float fRoadBorder = cfgFullFile.GetSetting(sRoadLevel + "/border/width", 0);
                                    if (fRoadBorder > 0)
                                    {
                                        // The border pen shares the cover's centre line and is
                                        // drawn underneath, so its width must span the cover plus
                                        // a border on each side: cover 6 and border 1 give 8,
                                        // leaving 1 pixel of border visible on each side.
                                        fRoadBorder = fRoadBorder * 2 + fRoadCover;
                                        pRoadBorder[i][j] = new Pen(clrRoadBorder, fRoadBorder);
                                    }
                                }
                            }
                        }
                    }
                }

                // Dash styles are applied after all pens are built, including the transparent ones
                // and any railway pen kept from an earlier load.
                pStateBorderPen.DashStyle = DashStyle.DashDot;
                pDistrictBorderPen.DashStyle = DashStyle.DashDot;
                pRailwayPen_Inner.DashStyle = DashStyle.Dash;
            }
        }

        /// <summary>
        /// Copies output format, JPEG quality and every style from MB under this instance's canvas
        /// lock, not under MB's. Pens and brushes are cloned so this builder draws with its own
        /// GDI+ objects; road pens that are null in MB stay null here.
        /// </summary>
        public 
        void 
        RefreshOptionsFromObject(MapBuilderXYZ MB)
        {
            lock(bmp)
            {
            
                Output_JPG = MB.Output_JPG;
                Output_PNG = MB.Output_PNG;
                Output_GIF = MB.Output_GIF;

                if (Output_JPG)
                {                
                    MStream = null;

                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                    for (int nIndex = 0; nIndex < codecs.Length; nIndex++)
                    {
                        if (codecs[nIndex].MimeType == "image/jpeg")
                        {
                            imageOutputCodec = codecs[nIndex];
                            break;
                        }
                    }

                    // Takes MB's configured quality value, not MB's encoder parameters object.
                    EncoderParameter parameter = new EncoderParameter(Encoder.Quality, MB.JPEGQuality);
                    encoderParams = new EncoderParameters(1);
                    encoderParams.Param[0] = parameter;

                    Qt = null;
                }
                else if (Output_GIF)
                {
                    if (MStream == null)
                    {
                        MStream = new MemoryStream(100 * 1024);
                    }

                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                    for (int nIndex = 0; nIndex < codecs.Length; nIndex++)
                    {
                        if (codecs[nIndex].MimeType == "image/gif")
                        {
                            imageOutputCodec = codecs[nIndex];
                            break;
                        }
                    }

                    ArrayList C = new ArrayList(256);
                    for (int i = 0; i < BitmapPalettes.WebPalette.Colors.Count; i++)
                    {
                        System.Windows.Media.Color c = BitmapPalettes.WebPalette.Colors[i];
                        C.Add(Color.FromArgb(c.R, c.G, c.B));
                    }
                    Qt = new PaletteQuantizer(C);
                }
                else if (Output_PNG)
                {
                    imageOutputCodec = null;
                    if (MStream == null)
                    {
                        MStream = new MemoryStream(100 * 1024);
                    }
                    Qt = null;
                }

                MapBkg = MB.MapBkg;

                // The casts yield null if MB holds a brush that is not a SolidBrush;
                // RefreshOptionsFromXML only creates SolidBrush objects.
                bBuilding3dRoofBrush = MB.bBuilding3dRoofBrush.Clone() as SolidBrush;
                bBuilding3dLeftSideBrush = MB.bBuilding3dLeftSideBrush.Clone() as SolidBrush;
                bBuilding3dRightSideBrush = MB.bBuilding3dRightSideBrush.Clone() as SolidBrush;


                bBuildingFillBrush = MB.bBuildingFillBrush.Clone() as SolidBrush;
                bBuildingBorderPen = MB.bBuildingBorderPen.Clone() as Pen;

                bCityGreenBrush = MB.bCityGreenBrush.Clone() as SolidBrush;
                bSeaWaterBrush = MB.bSeaWaterBrush.Clone() as SolidBrush;

                pRiverWaterPen = MB.pRiverWaterPen.Clone() as Pen;

                pStateBorderPen = MB.pStateBorderPen.Clone() as Pen;
                pDistrictBorderPen = MB.pDistrictBorderPen.Clone() as Pen;

                pRailwayPen_Filling = MB.pRailwayPen_Filling.Clone() as Pen;
                pRailwayPen_Inner = MB.pRailwayPen_Inner.Clone() as Pen;

                bTextLabelBrush = MB.bTextLabelBrush.Clone() as SolidBrush;


                // Fresh arrays here too, so a slot that is null in MB is null here even after an
                // earlier copy.
                for (int i = 18; i >= 0; i--)
                {
                    pRoadCover[i] = new Pen[8];
                    pRoadBorder[i] = new Pen[8];
                    for (int j = 1; j < 8; j++)
                    {
                        if (MB.pRoadCover[i][j] != null) pRoadCover[i][j] = MB.pRoadCover[i][j].Clone() as Pen;
                        if (MB.pRoadBorder[i][j] != null) pRoadBorder[i][j] = MB.pRoadBorder[i][j].Clone() as Pen;
                    }
                }
            }
        }

        /// <summary>
        /// Serves one tile request. It reads language, 3D mode and tile x, y and z from the
        /// request, sets caching and content type, then under the canvas lock clears the tile and
        /// draws greenery, water, streams, railways, flat buildings, road borders, road covers,
        /// road names, borders, large-scale labels, 3D buildings, bank and ATM points and a mark,
        /// in that order, before encoding to the response. Later layers cover earlier ones.
        /// </summary>
        public 
        void
        BuildMap(HttpContext context)
        {
            bwp.integration.culture.Cultures Culture;
            // The lng parameter wins when it is ru, az or en. Any other value or none falls back
            // to the session's uiLanguage, and a missing, zero or unconvertible value means
            // English.
            string strLanguage = context.Request.Params["lng"];
            if (strLanguage == "ru")
                Culture = bwp.integration.culture.Cultures.RU;
            else if (strLanguage == "az")
                Culture = bwp.integration.culture.Cultures.AZ;
            else if (strLanguage == "en")
                Culture = bwp.integration.culture.Cultures.EN;
            else
            {
                int nSessionCulture = 0;
                try
                {
                    // Convert.ToInt32 returns 0 for null; other unconvertible values throw and are
                    // swallowed here, leaving 0.
                    nSessionCulture = Convert.ToInt32(context.Session["uiLanguage"]);
                }
                catch
                {
                }

                if (nSessionCulture == 0)
                    nSessionCulture = (int)bwp.integration.culture.Cultures.EN;

                Culture = (bwp.integration.culture.Cultures)nSessionCulture;
            }

            // The session's 3D flag is read, but the mod parameter then decides alone: 3d turns 3D
            // buildings on, and anything else, including no parameter, turns them off.
            bool MapMode3D = false;
            try
            {
                MapMode3D = Convert.ToBoolean(context.Session["mapMode3D"]);
            }
            catch
            {
            }

            string mapmod = context.Request.Params["mod"];
            if (mapmod == "3d")
                MapMode3D = true;
            else
                MapMode3D = false;


            string stX = context.Request.Params["x"];
            string stY = context.Request.Params["y"];
            string stZ = context.Request.Params["z"];

            // Missing x or y convert to 0, while non-numeric text throws and ends the request with
            // an exception. Convert.ToByte also throws for a z outside 0 to 255.
            int x = Convert.ToInt32(stX);
            int y = Convert.ToInt32(stY);
            byte zL = Convert.ToByte(stZ);

            // Zoom above 18 has no pen row, so no tile is drawn and no caching or content type is
            // set.
            if (zL > 18 || zL < 0)
            {
                return;
            }

            // Tiles may be cached by the browser for 90 days but not by shared caches.
            context.Response.Cache.SetMaxAge(new TimeSpan(90, 0, 0, 0));
            context.Response.Cache.SetCacheability(HttpCacheability.Private);

            if (Output_JPG) context.Response.ContentType = "image/jpeg";
            else if (Output_GIF) context.Response.ContentType = "image/gif";
            else if (Output_PNG) context.Response.ContentType = "image/png";

            // s converts stored coordinates to this zoom: they are in zoom-18 pixels, so a right
            // shift by 18 minus z divides by the scale factor.
            int s = 18 - zL;

            // ls adds 8 for the 256-pixel tile size, so XMin..XMax and YMin..YMax are the tile's
            // bounds in stored units. Example: z 16 and x 10 give s 2, ls 10, XMin 10240, XMax
            // 11264 and sx 2560; a stored X of 10500 lands at 10500 >> 2 minus 2560, pixel 65.
            int ls = 18 - zL + 8;
            int XMin = x << ls;
            int XMax = (x + 1) << ls;
            int YMin = y << ls;
            int YMax = (y + 1) << ls;
            int sx = x << 8;
            int sy = y << 8;

            // Margin in tile pixels added around the query box for roads and every layer after
            // them, so lines, labels and points crossing the tile edge are still fetched.
            const int EXT_VAL = 50;

            // Everything from clearing the canvas to writing the encoded image holds the canvas
            // lock; a refresh cannot swap pens mid-tile, and a second request on this builder
            // waits.
            lock (bmp)
            {
                G.Clear(MapBkg);

                TMS.PolyLineObject[][] p;
                int l, k;

                // Each collection returns arrays of candidate objects, and each object is still
                // tested against the tile box before drawing. The test keeps an object whose
                // bounding box overlaps or touches the tile's.
                p = DataProvider.TMS_Store.Collection_Green.Get_DataByXY(XMin, XMax, YMin, YMax, 18, zL);
                for (l = 0, k = p.Length; l < k; l++)
                {
                    for (var i = 0; i < p[l].Length; i++)
                    {
                        TMS.PolyLineObject OLP = p[l][i];
                        if (OLP.YMin <= YMax && OLP.YMax >= YMin && OLP.XMin <= XMax && OLP.XMax >= XMin)
                        {
                            // Every ring of an object goes into one path, so FillPath's default
                            // alternate fill leaves holes where inner rings lie inside outer ones.
                            GraphicsPath GP = new GraphicsPath();
                            for (int d = 0, c = OLP.Figure.Length; d < c; d++)
                            {
                                TMS.PointI32[] Portion = OLP.Figure[d];
                                int UBound = Portion.Length;
                                Point[] Pts = new Point[UBound];
                                for (int j = 0; j < UBound; j++)
                                {
                                    // The same conversion is used for every layer: shift to this
                                    // zoom, then subtract the tile origin. Results can be negative
                                    // or above 255 for parts outside the tile, and GDI+ clips
                                    // them.
                                    Pts[j].X = (Portion[j].X >> s) - sx;
                                    Pts[j].Y = (Portion[j].Y >> s) - sy;
                                }
                                GP.AddPolygon(Pts);
                            }
                            G.FillPath(bCityGreenBrush, GP);
                            GP.Dispose();
                        }
                    }
                }

                p = DataProvider.TMS_Store.Collection_Water.Get_DataByXY(XMin, XMax, YMin, YMax, 18, zL);
                for (l = 0, k = p.Length; l < k; l++)
                {
                    for (var i = 0; i < p[l].Length; i++)
                    {
                        TMS.PolyLineObject OLP = p[l][i];
                        if (OLP.YMin <= YMax && OLP.YMax >= YMin && OLP.XMin <= XMax && OLP.XMax >= XMin)
                        {
                            GraphicsPath GP = new GraphicsPath();
                            for (int d = 0, c = OLP.Figure.Length; d < c; d++)
                            {
                                TMS.PointI32[] Portion = OLP.Figure[d];
                                int UBound = Portion.Length;
                                Point[] Pts = new Point[UBound];
                                for (int j = 0; j < UBound; j++)
                                {
                                    Pts[j].X = (Portion[j].X >> s) - sx;
                                    Pts[j].Y = (Portion[j].Y >> s) - sy;
                                }
                                GP.AddPolygon(Pts);
                            }
                            G.FillPath(bSeaWaterBrush, GP);
                            // After the fill, the outline is traced with a width-0 pen in the same
                            // brush, which GDI+ draws one pixel wide, so the shape's whole border
                            // carries the water colour.
                            using (Pen pWaterEdge = new Pen(bSeaWaterBrush, 0f)) G.DrawPath(pWaterEdge, GP);
                            GP.Dispose();
                        }
                    }
                }

                // Streams appear only from zoom 9, and each ring is drawn as an open line rather
                // than a filled shape.
                if (zL > 8)
                {
                    p = DataProvider.TMS_Store.Collection_Streams.Get_DataByXY(XMin, XMax, YMin, YMax, 18, zL);
                    for (l = 0, k = p.Length; l < k; l++)
                    {
                        for (var i = 0; i < p[l].Length; i++)
                        {
                            TMS.PolyLineObject OLP = p[l][i];
                            if (OLP.YMin <= YMax && OLP.YMax >= YMin && OLP.XMin <= XMax && OLP.XMax >= XMin)
                            {
                                for (int d = 0, c = OLP.Figure.Length; d < c; d++)
                                {
                                    TMS.PointI32[] Portion = OLP.Figure[d];
                                    int UBound = Portion.Length;
                                    Point[] Pts = new Point[UBound];
                                    for (int j = 0; j < UBound; j++)
                                    {
                                        Pts[j].X = (Portion[j].X >> s) - sx;
                                        Pts[j].Y = (Portion[j].Y >> s) - sy;
                                    }
                                    G.DrawLines(pRiverWaterPen, Pts);
                                }
                            }
                        }
                    }
                }

                // Railways are drawn twice along the same line: the wide filling pen first, then
                // the dashed inner pen on top.
                p = DataProvider.TMS_Store.Collection_Railways.Get_DataByXY(XMin, XMax, YMin, YMax, 18, zL);
                for (l = 0, k = p.Length; l < k; l++)
                {
                    for (var i = 0; i < p[l].Length; i++)
                    {
                        TMS.PolyLineObject OLP = p[l][i];
                        if (OLP.YMin <= YMax && OLP.YMax >= YMin && OLP.XMin <= XMax && OLP.XMax >= XMin)
                        {
                            for (int d = 0, c = OLP.Figure.Length; d < c; d++)
                            {
                                TMS.PointI32[] Portion = OLP.Figure[d];
                                int UBound = Portion.Length;
                                Point[] Pts = new Point[UBound];
                                for (int j = 0; j < UBound; j++)
                                {
                                    Pts[j].X = (Portion[j].X >> s) - sx;
                                    Pts[j].Y = (Portion[j].Y >> s) - sy;
                                }
                                G.DrawLines(pRailwayPen_Filling, Pts);
                                G.DrawLines(pRailwayPen_Inner, Pts);
                            }
                        }
                    }
                }

                // Flat buildings appear from zoom 16 only when 3D mode is off; in 3D mode the
                // extruded buildings are drawn later instead.
                if (MapMode3D == false && zL > 15)
                {
                    TMS.Building[][] B = DataProvider.TMS_Store.Collection_Buildings.Get_DataByXY(XMin, XMax, YMin, YMax, 18);
                    StringFormat format = new StringFormat(StringFormat.GenericTypographic);
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;

                    for (l = 0, k = B.Length; l < k; l++)
                    {
                        for (var j = 0; j < B[l].Length; j++)
                        {
                            TMS.Building B1 = B[l][j];
                            // Buildings whose first ring has fewer than three points are skipped,
                            // as they cannot form a polygon.
                            if (B1.YMin <= YMax && B1.YMax >= YMin && B1.XMin <= XMax && B1.XMax >= XMin && ((TMS.PointI32[])B1.Figure[0]).Length >= 3)
                            {
                                GraphicsPath GP = new GraphicsPath();
                                for (int d = 0, c = B1.Figure.Length; d < c; d++)
                                {
                                    TMS.PointI32[] Portion = B1.Figure[d];
                                    int UBound = Portion.Length;
                                    Point[] Pts = new Point[UBound];
                                    for (int i = 0; i < UBound; i++)
                                    {
                                        Pts[i].X = (Portion[i].X >> s) - sx;
                                        Pts[i].Y = (Portion[i].Y >> s) - sy;
                                    }

                                    GP.AddPolygon(Pts);
                                }
                                G.FillPath(bBuildingFillBrush, GP);
                                G.DrawPath(bBuildingBorderPen, GP);
                                GP.Dispose();


                                // House numbers appear only at zoom 17 and 18, centred on the
                                // middle of the building's bounding box.
                                if (zL > 16)
                                {
                                    string val1 = B1.AddressLocator.HouseNumber;
                                    if (!string.IsNullOrEmpty(val1))
                                    {
                                        int XMin1 = (B1.XMin >> s) - sx;
                                        int XMax1 = (B1.XMax >> s) - sx;
                                        int YMin1 = (B1.YMin >> s) - sy;
                                        int YMax1 = (B1.YMax >> s) - sy;

                                        // Averages the converted box edges: left 40 and right 60
                                        // give 50.
                                        XMax1 += XMin1;
                                        XMax1 >>= 1;
                                        YMax1 += YMin1;
                                        YMax1 >>= 1;

                                        GraphicsPath gpT = new GraphicsPath();
                                        // Style 1 is bold and size 9 is in path units. The white
                                        // 2-pixel outline is drawn first and the grey fill on top,
                                        // leaving a light halo around each number.
                                        using (FontFamily ffNumber = new FontFamily("Arial")) gpT.AddString(val1, ffNumber, 1, 9, new Point(XMax1, YMax1), format);
                                        using (Pen pNumber = new Pen(Brushes.White, 2f)) G.DrawPath(pNumber, gpT);
                                        using (SolidBrush bNumber = new SolidBrush(Color.FromArgb(100, 100, 100))) G.FillPath(bNumber, gpT);
                                        gpT.Dispose();
                                    }
                                }

                            }
                        }
                    }
                    format.Dispose();
                }

                // Roads are collected first so that every border is drawn before any cover;
                // drawing each road's border and cover together would let a later road's border
                // cut across an earlier road's cover where roads meet.
                List<Point[]> Points = new List<Point[]>(64);
                List<TMS.Road_NS> Rds = new List<TMS.Road_NS>(64);

                int genericExtraXMin = EXT_VAL;
                int genericExtraXMax = EXT_VAL;
                int genericExtraYMin = EXT_VAL;
                int genericExtraYMax = EXT_VAL;
                
                // Below zoom 18 the pixel margin is scaled to stored units: at zoom 16, 50 pixels
                // is 200 units. At zoom 18 s is 0 and the shift would change nothing.
                if (zL < 18)
                {
                    genericExtraXMin = EXT_VAL << s;
                    genericExtraXMax = EXT_VAL << s;
                    genericExtraYMin = EXT_VAL << s;
                    genericExtraYMax = EXT_VAL << s;
                }
                

                // The enlarged box is not restored: borders, 3D buildings and points of interest
                // all query from it, and the 3D and POI steps widen it further.
                XMin = XMin - genericExtraXMin;
                XMax = XMax + genericExtraXMax;
                YMin = YMin - genericExtraYMin;
                YMax = YMax + genericExtraYMax;



                // Only the first ring of each road is used as its line, and its converted points
                // are kept at the same index as the road.
                TMS.Road_NS[][] Tmp1 = DataProvider.TMS_Store.Collection_Roads_NS.Get_DataByXY(XMin, XMax, YMin, YMax, 18);
                for (l = 0, k = Tmp1.Length; l < k; l++)
                {
                    for (var i = 0; i < Tmp1[l].Length; i++)
                    {
                        TMS.Road_NS R = Tmp1[l][i];
                        if (R.YMin <= YMax && R.YMax >= YMin && R.XMin <= XMax && R.XMax >= XMin)
                        {
                            TMS.PointI32[] Portion = R.Figure[0];
                            Point[] Pts = new Point[Portion.Length];

                            for (int j = Portion.Length, m = 0; m < j; m++)
                            {
                                Pts[m].X = (Portion[m].X >> s) - sx;
                                Pts[m].Y = (Portion[m].Y >> s) - sy;
                            }

                            Points.Add(Pts);
                            Rds.Add(R);
                        }
                    }
                }

                int Count = Rds.Count;
                for (int i = 0; i < Count; i++)
                {
                    TMS.Road_NS CurRoad = Rds[i];

                    // The low three bits of LType give the level 0 to 7; LType 13, for example,
                    // gives level 5.
                    int intRoadLayer = CurRoad.LType & 7;
                    Pen PenRoadBorder = pRoadBorder[zL][intRoadLayer];
                    if (PenRoadBorder != null)
                    {
                        G.DrawLines(PenRoadBorder, Points[i]);
                    }
                }

                int I;
                for (I = 0; I < Count; I++)
                {
                    TMS.Road_NS CurRoad = Rds[I];

                    int intRoadLayer = CurRoad.LType & 7;
                    Pen PenRoadCover = pRoadCover[zL][intRoadLayer];
                    if (PenRoadCover != null)
                    {
                        G.DrawLines(PenRoadCover, Points[I]);
                    }
                }


                // Road names appear from zoom 13; zoom 17 and 18 use larger, darker text than zoom
                // 13 to 16.
                if (zL > 12)
                {
                    List<CLineSegments> lst = new List<CLineSegments>();
                    CTextOnPath TextOnPath = new CTextOnPath(lst);

                    if (zL > 16)
                    {
                        TextOnPath.BorderPen = new Pen(Color.LightGray, 1f);
                        TextOnPath.TextFont = new Font("Arial", 14, FontStyle.Regular);
                        TextOnPath.FillBrush = new SolidBrush(Color.Black);
                    }
                    else
                    {
                        TextOnPath.BorderPen = new Pen(Color.FromArgb(150, 150, 150), 1f);
                        TextOnPath.TextFont = new Font("Arial", 10, FontStyle.Regular);
                        TextOnPath.FillBrush = new SolidBrush(Color.FromArgb(30, 30, 30));
                    }

                    for (I = 0; I < Count; I++)
                    {
                        TMS.Road_NS CurRoad = Rds[I];
                        // Names are placed along the road's converted line in the language chosen
                        // at the start.
                        if (Points[I] != null)
                        {
                            if (Culture == bwp.integration.culture.Cultures.RU)
                            {
                                TextOnPath.TextOnPathBitmap(Points[I], CurRoad.Name.Name_ru, bmp, G);
                            }
                            else if (Culture == bwp.integration.culture.Cultures.AZ)
                            {
                                TextOnPath.TextOnPathBitmap(Points[I], CurRoad.Name.Name_az, bmp, G);
                            }
                            else
                            {
                                TextOnPath.TextOnPathBitmap(Points[I], CurRoad.Name.Name_en, bmp, G);
                            }
                        }
                    }
                }


                // Borders are drawn over roads and their names. The StateBorder layer type uses
                // the state pen and every other type the district pen, both dash-dot.
                p = DataProvider.TMS_Store.Collection_Borders.Get_DataByXY(XMin, XMax, YMin, YMax, 18, zL);
                for (l = 0, k = p.Length; l < k; l++)
                {
                    for (var i = 0; i < p[l].Length; i++)
                    {
                        TMS.PolyLineObject OLP = p[l][i];
                        if (OLP.YMin <= YMax && OLP.YMax >= YMin && OLP.XMin <= XMax && OLP.XMax >= XMin)
                        {
                            for (int d = 0, c = OLP.Figure.Length; d < c; d++)
                            {
                                TMS.PointI32[] Portion = OLP.Figure[d];
                                int UBound = Portion.Length;
                                Point[] Pts = new Point[UBound];
                                for (int j = 0; j < UBound; j++)
                                {
                                    Pts[j].X = (Portion[j].X >> s) - sx;
                                    Pts[j].Y = (Portion[j].Y >> s) - sy;
                                }
                                if (OLP.LType == (int)TMS.MapLayerTypes.StateBorder)
                                {
                                    G.DrawLines(pStateBorderPen, Pts);
                                }
                                else
                                {
                                    G.DrawLines(pDistrictBorderPen, Pts);
                                }
                            }
                        }
                    }
                }

                // The label brush is the configured labels_text_def colour.
                Brush tempBrushRU1;{
                    tempBrushRU1 = bTextLabelBrush;
                }
                // Label text is placed 2 pixels above the translated origin.
                Point sf = new Point(0, -2);
                FontFamily fontArial = new FontFamily("Arial");

                // Large-scale labels are drawn only at zoom 10 and below, from a list chosen by
                // language and checked against the tile one label at a time.
                if (zL <= 10)
                {
                    List<TextLabel> labels;
                    if (Culture == bwp.integration.culture.Cultures.RU)
                    {
                        labels = DataProvider.TMS_Store.Text_Container_S_1_ru;
                    }
                    else if (Culture == bwp.integration.culture.Cultures.AZ)
                    {
                        labels = DataProvider.TMS_Store.Text_Container_S_1_az;
                    }
                    else
                    {
                        labels = DataProvider.TMS_Store.Text_Container_S_1_en;
                    }

                    for(int i = 0; i < labels.Count; i++)
                    {
                        TextLabel c = labels[i];
                        if (!string.IsNullOrEmpty(c.Text))
                        {
                            // The anchor is the label's second figure point.
                            int _x = (c.Figure[1].X >> s) - sx;
                            int _y = (c.Figure[1].Y >> s) - sy;
                            // The window reaches further than the tile, most of all to the left,
                            // so labels anchored off the tile whose text extends into it are still
                            // drawn.
                            if (_x >= -309 && _x <= 365 && _y >= -29 && _y <= 285)
                            {
                                if (c.Text.Equals("XƏZƏR DƏNİZİ") || c.Text.Equals("КАСПИЙСКОЕ МОРЕ") || c.Text.Equals("Caspian Sea"))
                                {
                                    // The shift halves for each zoom step below 8: at zoom 8 it
                                    // is 170 px, at zoom 7 it is 85. At zoom 9 and 10 it stays
                                    // 170 px, as a negative shift count would be masked to 5 bits.
                                    _x += (170 >> Math.Max(8 - zL, 0));
                                }

                                // Moves the origin to the anchor and rotates by 360 minus
                                // FontAngle, so the text is drawn at the origin in its own frame;
                                // ResetTransform afterwards keeps later layers unaffected.
                                G.TranslateTransform(_x, _y);
                                G.RotateTransform(360 - c.FontAngle);

                                // The font size follows the same halving per zoom step: 28 at zoom
                                // 8 (and 9, 10), 14 at zoom 7, 7 at zoom 6. Labels smaller than 4
                                // are skipped.
                                float emSize = (28 >> Math.Max(8 - zL, 0));

                                if (emSize >= 4)
                                {
                                    GraphicsPath gp1; 
                                    gp1 = new GraphicsPath(); 

                                    // These three spellings of one label are always drawn at size
                                    // 10, whatever the zoom.
                                    if (c.Text.Equals("ERMƏNİSTAN") || c.Text.Equals("ARMENIA") || c.Text.Equals("АРМЕНИЯ"))
                                    {
                                        emSize = 10;
                                    }
                                    gp1.AddString(c.Text, fontArial, 1, emSize, sf, StringFormat.GenericTypographic); 
                                    Pen p1 = new Pen(Color.White, 3f); 
                                    G.FillPath(tempBrushRU1, gp1);
                                    gp1.Reset(); p1.Dispose(); gp1.Dispose();
                                }

                                G.ResetTransform();
                            }
                        }
                    }
                }
                fontArial.Dispose();

                // 3D buildings appear from zoom 16 only when 3D mode is on, after labels, so they
                // cover everything except points of interest and the mark.
                if(MapMode3D == true && zL > 15)
                {
                    // The 3D query box grows another 150 pixels on every side, scaled like the
                    // road margin, so buildings with footprints off the tile whose raised walls or
                    // images reach into it are still drawn.
                    int fix_3d_exp_1 = 150;
                    int fix_3d_exp_2 = 150;
                    int fix_3d_exp_3 = 150;
                    int fix_3d_exp_4 = 150;
                    if (zL < 18)
                    {
                        fix_3d_exp_1 = fix_3d_exp_1 << s;
                        fix_3d_exp_2 = fix_3d_exp_2 << s;
                        fix_3d_exp_3 = fix_3d_exp_3 << s;
                        fix_3d_exp_4 = fix_3d_exp_4 << s;
                    }
                    TMS.Building[][] B = DataProvider.TMS_Store.Collection_Buildings_3D.Get_DataByXY(XMin - fix_3d_exp_1, XMax + fix_3d_exp_2, YMin - fix_3d_exp_3, YMax + fix_3d_exp_4, 18);

                    for (l = 0, k = B.Length; l < k; l++)
                    {
                        for (var j = 0; j < B[l].Length; j++)
                        {
                            TMS.Building B1 = B[l][j];
                            if (B1.YMin <= YMax + fix_3d_exp_4 && B1.YMax >= YMin - fix_3d_exp_3 && B1.XMin <= XMax + fix_3d_exp_2 && B1.XMax >= XMin - fix_3d_exp_1)
                            {
                                // Buildings without an image are extruded from their outline;
                                // buildings with one get the image drawn instead.
                                if (B1.Image == null)
                                {
                                    // Buildings whose bounding box strictly contains either of two
                                    // fixed points are not extruded.
                                    if ((B1.XMin >= 42845500 || B1.XMax <= 42845500 || B1.YMin >= 25313800 || B1.YMax <= 25313800) && (B1.XMin >= 42846300 || B1.XMax <= 42846300 || B1.YMin >= 25313600 || B1.YMax <= 25313600)) 
                                    {
                                        // A storey count of 0 is treated as 1 and written back to
                                        // B1. Height in pixels is storeys shifted by zoom minus
                                        // 15: 2 per storey at zoom 16, 8 at zoom 18, so 5 storeys
                                        // at zoom 17 rise 20 pixels.
                                        if (B1.Storeys == 0) B1.Storeys = 1;
                                        int pix = B1.Storeys << (zL - 15);

                                        for (int d = 0, c = B1.Figure.Length; d < c; d++)
                                        {
                                            TMS.PointI32[] Portion = B1.Figure[d];
                                            int UBound = Portion.Length;
                                            if (UBound >= 3)
                                            {
                                                Point[] Pts = new Point[UBound];
                                                gr_3D_EdgeSpecial[] tmpEg = new gr_3D_EdgeSpecial[Portion.Length];
                                                gr_3D_EdgeSpecial[] tmpEgV = new gr_3D_EdgeSpecial[Portion.Length];

                                                int i;

                                                for (i = 0; i < UBound; i++)
                                                {
                                                    Pts[i].X = (Portion[i].X >> s) - sx;
                                                    Pts[i].Y = (Portion[i].Y >> s) - sy;
                                                }

                                                // Builds each edge of the ring and closes it with an
                                                // edge from the last point back to the first; tmpEg
                                                // holds the footprint edges and tmpEgV the copies
                                                // that are then raised to roof height.
                                                for (i = 0; i < UBound - 1; i++)
                                                {
                                                    tmpEg[i] = new gr_3D_EdgeSpecial(Pts[i].X, Pts[i].Y, Pts[i + 1].X, Pts[i + 1].Y);
                                                    tmpEgV[i] = new gr_3D_EdgeSpecial(Pts[i].X, Pts[i].Y, Pts[i + 1].X, Pts[i + 1].Y);
                                                }

                                                tmpEg[UBound - 1] = new gr_3D_EdgeSpecial(Pts[UBound - 1].X, Pts[UBound - 1].Y, Pts[0].X, Pts[0].Y);
                                                tmpEgV[UBound - 1] = new gr_3D_EdgeSpecial(Pts[UBound - 1].X, Pts[UBound - 1].Y, Pts[0].X, Pts[0].Y);

                                                // SetValid sees the whole edge list, and only edges
                                                // marked Valid get a wall.
                                                for (i = 0; i < UBound; i++)
                                                {
                                                    tmpEg[i].SetValid(tmpEg);
                                                }

                                                // Screen Y grows downward, so subtracting pix lifts
                                                // the raised edges and the roof outline.
                                                for (i = 0; i < UBound; i++)
                                                {
                                                    tmpEgV[i].Y1 -= pix;
                                                    tmpEgV[i].Y2 -= pix;
                                                    Pts[i].Y -= pix;
                                                }
                                                for (i = 0; i < UBound - 1; i++)
                                                {
                                                    if (tmpEg[i].Valid)
                                                    {
                                                        // Each wall is the quadrilateral between a footprint
                                                        // edge and its raised copy; Orientation 1 picks the
                                                        // left-side colour, and any other value the
                                                        // right-side one.
                                                        Point[] pts = new Point[4];
                                                        GraphicsPath gp = new GraphicsPath();
                                                        pts[0] = new Point((int)(tmpEg[i].X1), (int)(tmpEg[i].Y1));
                                                        pts[1] = new Point((int)(tmpEg[i].X2), (int)(tmpEg[i].Y2));
                                                        pts[2] = new Point((int)(tmpEgV[i].X2), (int)(tmpEgV[i].Y2));
                                                        pts[3] = new Point((int)(tmpEgV[i].X1), (int)(tmpEgV[i].Y1));
                                                        gp.AddPolygon(pts);
                                                        if (tmpEg[i].Orientation() == 1)
                                                        {
                                                            G.FillPath(bBuilding3dLeftSideBrush, gp);
                                                        }
                                                        else
                                                        {
                                                            G.FillPath(bBuilding3dRightSideBrush, gp);
                                                        }
                                                        gp.Dispose();
                                                    }
                                                }

                                                // The roof is filled last so it covers the tops of
                                                // the walls.
                                                GraphicsPath gp2 = new GraphicsPath();
                                                gp2.AddPolygon(Pts);
                                                G.FillPath(bBuilding3dRoofBrush, gp2);
                                                gp2.Dispose();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Image size comes from the first two outline points: the Y
                                    // difference gives the height and the X difference the width,
                                    // shifted by 25 minus z, seven more than s. At zoom 17 an X
                                    // difference of 2560 gives a width of 10 pixels.
                                    TMS.PointI32 xy0 = B1.Figure[0][0];
                                    TMS.PointI32 xy1 = B1.Figure[0][1];
                                    int tempXY;
                                    tempXY = (xy1.Y - xy0.Y) >> (25 - zL);
                                    int h1 = tempXY;
                                    tempXY = (xy1.X - xy0.X) >> (25 - zL);
                                    int w1 = tempXY;

                                    // The image is placed with its bottom edge at the first point
                                    // and centred across it horizontally.
                                    int x1 = (xy0.X >> s) - sx - (w1 >> 1);
                                    int y1 = (xy0.Y >> s) - sy - h1;
                                    Rectangle rect1 = new Rectangle(x1, y1, w1, h1);

                                    // GDI+ Image objects do not support use from two threads at
                                    // once, so drawing holds a lock on the image itself;
                                    // iattrWhiteZone turns its near-white pixels transparent.
                                    lock (B1.Image)
                                    {
                                        G.DrawImage(B1.Image, rect1, 0, 0, B1.Image.Width, B1.Image.Height, GraphicsUnit.Pixel, iattrWhiteZone);
                                    }
                                }
                            }
                        }
                    }
                }


                new POIStateTypeSubtype((byte[])context.Session["POI_Vis"]);

                // POI labels are centred horizontally on their anchor and hang below it.
                StringFormat format1 = new StringFormat(StringFormat.GenericTypographic);
                format1.Alignment = StringAlignment.Center;
                format1.LineAlignment = StringAlignment.Near;

                // The POI query box adds 20 pixels to the left, right and bottom and 15 to the
                // top, scaled to stored units like the road margin.
                int exp_1_poi = 20;
                int exp_2_poi = 20;
                int exp_3_poi = 15;
                int exp_4_poi = 20;
                if (zL < 18)
                {
                    exp_1_poi = exp_1_poi << s;
                    exp_2_poi = exp_2_poi << s;
                    exp_3_poi = exp_3_poi << s;
                    exp_4_poi = exp_4_poi << s;
                }

                TMS.POI[][] POIs = DataProvider.TMS_Store.Collection_POIs.Get_DataByXY(XMin - exp_1_poi, XMax + exp_2_poi, YMin - exp_3_poi, YMax + exp_4_poi, 18, zL);

                for (l = 0, k = POIs.Length; l < k; l++)
                {
                    for (var j = 0; j < POIs[l].Length; j++)
                    {
                        TMS.POI P = POIs[l][j];
                        // Only bank and ATM points are drawn, and only when they have a display
                        // record for this zoom.
                        if (P.Type_ == (int)TMS.POIZoomLevels.POITypes.Bank_atm && P.DisplayRecords[zL] != null)
                        {
                            int circle_radius = 3;
                            int poi_pt_dia = 6;
                            int POIPointX = 0;
                            int POIPointY = 0;
                            // Bank points above zoom 7 get a 10-pixel circle, every other case a
                            // 6-pixel one; subtracting the radius centres the circle on the point.
                            if (P.SubType_ == (int)TMS.POIZoomLevels.POISubTypes.Bank_atm_bank && zL > 7)
                            {
                                circle_radius = 5;
                                poi_pt_dia = 10;
                            }

                            POIPointX = (P.Graphics.X >> s) - sx;
                            POIPointY = (P.Graphics.Y >> s) - sy;

                            // Points are drawn inside a window somewhat larger than the tile, so
                            // circles and labels of points just off the edge still show where they
                            // overlap it.
                            if (POIPointX >= -59 && POIPointX <= 315 && POIPointY >= -39 && POIPointY <= 305)
                            {
                                G.FillEllipse(Brushes.Gray, POIPointX - circle_radius, POIPointY - circle_radius, poi_pt_dia, poi_pt_dia);
                                G.DrawEllipse(Pens.Black, POIPointX - circle_radius, POIPointY - circle_radius, poi_pt_dia, poi_pt_dia);

                                // A label is drawn only when the zoom's display record has a font;
                                // family and size come from that font, the style is always bold
                                // and the anchor moves by the record's shifts.
                                if (P.DisplayRecords[zL].LabelFont != null)
                                {
                                    GraphicsPath gpc2 = new GraphicsPath();
                                    if (Culture == bwp.integration.culture.Cultures.AZ)
                                    {
                                        gpc2.AddString(P.Name.Name_az,
                                        P.DisplayRecords[zL].LabelFont.FontFamily,
                                        1,
                                        P.DisplayRecords[zL].LabelFont.Size,
                                        new Point(
                                            POIPointX + P.DisplayRecords[zL].LabelShiftX, 
                                            POIPointY + P.DisplayRecords[zL].LabelShiftY),
                                        format1);
                                    }
                                    else if (Culture == bwp.integration.culture.Cultures.RU)
                                    {
                                        gpc2.AddString(P.Name.Name_ru,
                                        P.DisplayRecords[zL].LabelFont.FontFamily,
                                        1,
                                        P.DisplayRecords[zL].LabelFont.Size,
                                        new Point(
                                            POIPointX + P.DisplayRecords[zL].LabelShiftX,
                                            POIPointY + P.DisplayRecords[zL].LabelShiftY),
                                        format1);
                                    }
                                    else
                                    {
                                        gpc2.AddString(P.Name.Name_en,
                                        P.DisplayRecords[zL].LabelFont.FontFamily,
                                        1,
                                        P.DisplayRecords[zL].LabelFont.Size,
                                        new Point(
                                            POIPointX + P.DisplayRecords[zL].LabelShiftX,
                                            POIPointY + P.DisplayRecords[zL].LabelShiftY),
                                        format1);
                                    }

                                    // The outline in the record's border colour and width goes
                                    // first and the fill on top, giving a halo.
                                    using (Pen pLabel = new Pen(P.DisplayRecords[zL].BorderColor, (float)P.DisplayRecords[zL].BorderDSize)) G.DrawPath(pLabel, gpc2);
                                    using (SolidBrush bLabel = new SolidBrush(P.DisplayRecords[zL].TextColor)) G.FillPath(bLabel, gpc2);
                                    gpc2.Dispose();
                                }
                            }
                        }
                    }
                }

                format1.Dispose();
                // A mark in black at alpha 50 of 255 is drawn starting at the horizontal centre of
                // the top edge.
                Font f1 = new Font("Arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);

                using (SolidBrush bMark = new SolidBrush(Color.FromArgb(50, Color.Black))) G.DrawString("DalneNor.Az", f1, bMark, new PointF(128, 0));
                f1.Dispose();


                // The encoding matches the content type set earlier. JPEG uses the chosen codec
                // and quality; GIF first reduces the tile to the web palette and disposes the
                // reduced copy after saving.
                if (Output_JPG)
                {
                    bmp.Save(context.Response.OutputStream, imageOutputCodec, encoderParams);
                }
                else if (Output_GIF)
                {
                    using (Bitmap bmpGif = Qt.Quantize(bmp)) bmpGif.Save(context.Response.OutputStream, ImageFormat.Gif);
                }
                else if (Output_PNG)
                {
                    // PNG is written to a memory stream first and then copied to the response. The
                    // GDI+ PNG encoder needs a seekable stream, and the response stream is not
                    // seekable. The builder keeps its stream, so it is emptied before each tile.
                    MStream.SetLength(0);
                    bmp.Save(MStream, ImageFormat.Png);
                    MStream.WriteTo(context.Response.OutputStream);
                }
            }
        }

        /// <summary>
        /// Draws a string letter by letter on points sampled every 9 pixels along a polyline,
        /// repeating it after a gap until the samples run out.
        /// </summary>
        void DrawTextAlongLine(Point[] Pts, string S, Graphics G)
        {
            Font F = new Font("Arial", 10, FontStyle.Bold);
            Brush Whi = new SolidBrush(Color.FromArgb(128, 128, 255));

            Point[] Coords = GetCoordArray(Pts);

            int j = 0;
            // Fewer than two samples end the call before anything is drawn.
            if (Coords.Length < 2) return;

            // When the line ends left of where it starts and at a different height, the samples
            // are walked from the end so the letters still run left to right; a right-to-left line
            // with equal Y at both ends is walked forwards.
            if (Coords[0].X > Coords[Coords.Length - 1].X && Coords[0].Y < Coords[Coords.Length - 1].Y || Coords[0].X > Coords[Coords.Length - 1].X && Coords[0].Y > Coords[Coords.Length - 1].Y)
            {
                for (int i = Coords.Length - 1; i >= 0; i--)
                {      
                    // After the last letter, the next sample is spent resetting and 7 more are
                    // skipped: for ABC walked forwards, letters land on samples 0 to 2 and the
                    // string restarts on sample 11.
                    if (j < S.Length) { G.DrawString(S[j].ToString(), F, Whi, Coords[i].X, Coords[i].Y); j++; }
                    else { j = 0; i -= 7; }
                }
            }
            else
            {   
                for (int i = 0; i < Coords.Length; i++)
                {
                    if (j < S.Length) { G.DrawString(S[j].ToString(), F, Whi, Coords[i].X, Coords[i].Y); j++; }
                    else { j = 0; i += 7; }
                }
            }
        }

        /// <summary>
        /// Concatenates the samples of each consecutive segment; a polyline with one point or none
        /// gives an empty array, and the final vertex is never itself a sample.
        /// </summary>
        Point[] GetCoordArray(Point[] Pts)
        {
            List<Point> res = new List<Point>();
            int i;

            for (i = 0; i < Pts.Length - 1; i++)
            {
                res.AddRange(GetCoordArraySegment(Pts[i], Pts[i + 1]));
            }

            return res.ToArray();
        }

        /// <summary>
        /// Returns points from P1 toward P2 at distances 0, 9, 18 and so on while below the segment
        /// length, with coordinates truncated to integers. A 20-pixel segment gives points at 0, 9
        /// and 18, and a zero-length segment gives none.
        /// </summary>
        List<Point> GetCoordArraySegment(Point P1, Point P2)
        {
            List<Point> res = new List<Point>();

            double p = 9; //~font length
            double l = Math.Sqrt((P1.X - P2.X) * (P1.X - P2.X) + (P1.Y - P2.Y) * (P1.Y - P2.Y)); //segment length
            if (l == 0) return res;

            double currDist = 0;
            int ind = 0, cnt = 0;

            while (currDist < l)
            {
                int x = P1.X + (int)((P2.X - P1.X) * currDist / l);
                int y = P1.Y + (int)((P2.Y - P1.Y) * currDist / l);

                res.Add(new Point(x + ind, y + cnt));
                currDist += p;
            }

            return res;
        }


        #region Properties

        /// <summary>
        /// Stores a client count for callers; nothing in this class reads or changes it.
        /// </summary>
        public 
        int 
        ActiveClients 
        {
            get { return lActiveClients; }
            set { lActiveClients = value; }
        }

        #endregion
    }

}
