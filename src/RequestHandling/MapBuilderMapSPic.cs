/*
 * Renders map pictures as PNG images with GDI+ for web requests and for callers that want the
 * bytes. BuildMap reads the command in "cm": "status" answers with plain text, "getpic" draws a
 * picture centred on coordinates or on a POI, and "rprpic" draws the route kept in the session
 * through DrawMap, which GetRouteImgMap also uses. Map objects from DataProvider.TMS_Store carry
 * level-18 integer coordinates. Every layer maps them to pixels by subtracting the picture's
 * top-left corner in level-18 units and shifting right by 18 minus the zoom. The instance field G
 * holds the Graphics of the picture being drawn, so one instance must finish a render before it
 * starts another.
 */
#pragma warning disable 1591

namespace RequestHandling
{
	using System;
	using System.Web;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Collections.Generic;
	using System.IO;

	using DGL.GEO.TMS;

	using sme.DataProviderClasses;

	using Support.sup;
	using ImageManipulation;

	using DGL.MCT.TMS;
	using bwp.integration.culture;
	using DGL.goparameters;
	using Support.bll.graphics3;
	using Extra;

	using dorsafen.bll;

	/// <summary>
	/// Builds map pictures from the shared TMS_Store data. It reuses one set of drawing tools,
	/// created in the constructor, for every picture it renders.
	/// </summary>
	public class MapBuilderMapSPic
	{
		private Bitmap bmp;
		/// <summary>
		/// Graphics of the picture currently being drawn. BuildMap and DrawMap assign it at the
		/// start of a render and dispose it at the end, so it is only valid during a render.
		/// </summary>
		private Graphics G;
		/// <summary>
		/// Supplies the background colour, brushes, pens and image attributes. It also holds the
		/// road pen tables, which are indexed first by zoom and then by road type.
		/// </summary>
		MapDrawingToolsMapSPic MapDrawingTools;

		/// <summary>
		/// Backing value for ActiveClients. In the code shown it is only read or written through
		/// that property.
		/// </summary>
		int lActiveClients;

		PaletteQuantizer Qt;

		public MapBuilderMapSPic() 
		{
			// Creates the drawing tools once per builder, so every picture this instance renders
			// uses the same pens and brushes.
			MapDrawingTools = new MapDrawingToolsMapSPic(); 
		}

		/// <summary>
		/// Reads the centre (cx, cy) and zoom (cz or cs) from the request. It returns false only
		/// when cx or cy is present but does not parse. When cs or cz fails to parse, it is quietly
		/// treated as absent. A missing cx or cy leaves that coordinate at 0.
		/// </summary>
		private bool GetXYZ(HttpContext context, out double X, out double Y, out byte Z)
		{
			string Str_cX = GetRequestParametrAsString(context.Request, "cx");
			string Str_cY = GetRequestParametrAsString(context.Request, "cy");
			string Str_cS = GetRequestParametrAsString(context.Request, "cs");
			string Str_cZ = GetRequestParametrAsString(context.Request, "cz");

			bool Result = true;

			X = 0;
			Y = 0;
			
			int iScale = 0;
			int iZ = 0;

			// An empty string means the parameter was missing or sent more than once (see
			// GetRequestParametrAsString), so X keeps its default of 0.
			if(Str_cX != "")
			{
				try
				{
					X = Transformations.String2DoubleEx(Str_cX);
				}
				catch(Exception)
				{
					Result = false;
				}
			}

			if(Str_cY != "")
			{
				try
				{
					Y = Transformations.String2DoubleEx(Str_cY);
				}
				catch(Exception)
				{
					Result = false;
				}
			}


			if(Str_cS != "")
			{
				try
				{
					iScale = int.Parse(Str_cS);
				}
				catch(Exception) {}
			}
			// A non-zero scale is clamped to the range 8..22. For example, cs=5 becomes 8 and
			// cs=30 becomes 22. A zero scale, whether missing or unparseable, is left at 0.
			if(iScale != 0)
			{
				if(iScale < 8) iScale = 8;
				if(iScale > 22) iScale = 22;
			}

			if(Str_cZ != "")
			{
				try
				{
					iZ = int.Parse(Str_cZ);
				}
				catch(Exception) {}
			}
			// A non-zero cz is clamped to the range 4..18. When cz is given it takes precedence
			// over cs.
			if(iZ != 0)
			{
				if(iZ < 4) iZ = 4;
				if(iZ > 18) iZ = 18;
			}

			// When only a scale is known, the zoom is 26 minus the scale. For example, cs=10 gives
			// Z=16, and the clamped limits 8..22 map to zooms 18..4. When neither cz nor cs is
			// usable, Z stays 0.
			if(iZ == 0 && iScale != 0)
			{
				iZ = 26 - iScale;
			}

			// iZ is 0 or lies in 4..18 at this point, so the conversion to byte cannot overflow.
			Z = Convert.ToByte(iZ);
			
			if(Result) return true;
			else return false;
		}

		/// <summary>
		/// Reads the picture height h and width w. It returns false if either value is present but
		/// not an integer. The out values are still normalised even when it returns false.
		/// </summary>
		private bool GetHW(HttpContext context, out int H, out int W)
		{
			string Str_cH = GetRequestParametrAsString(context.Request, "h");
			string Str_cW = GetRequestParametrAsString(context.Request, "w");

			bool Result = true;

			H = 0;
			W = 0;

			if(Str_cH != "")
			{
				try
				{
					H = int.Parse(Str_cH);
				}
				catch(Exception)
				{
					Result = false;
				}
			}
			if(Str_cW != "")
			{
				try
				{
					W = int.Parse(Str_cW);
				}
				catch(Exception)
				{
					Result = false;
				}
			}
						
			// Negative sizes are turned positive before the range test, so h=-250 is treated as
			// 250.
			if(H < 0) H = -H;
			if(W < 0) W = -W;
			// Values outside the allowed range are replaced by the maximum, not clamped to the
			// nearest limit. So h=10 and h=900 both become 400, and a missing h (0) also becomes
			// 400. Width follows the same rule with the range 16..600.
			if(H < 16 || H > 400) H = 400;
			if(W < 16 || W > 600) W = 600;
			return Result;
		}

		/// <summary>
		/// Handles one map request and writes the response directly to context.Response. Unknown or
		/// missing "cm" values produce no output. Language and 3D mode are worked out first because
		/// both the "getpic" and "rprpic" branches need them.
		/// </summary>
		public void BuildMap(HttpContext context)
		{
			Cultures cult;
			string cult_s = GetRequestParametrAsString(context.Request, "lng");
			// The "lng" parameter wins. Otherwise the session's uiLanguage is read as an int. If
			// that value is missing, unconvertible or 0, the language falls back to US_en. Any
			// other integer is cast to Cultures without a range check.
			if(cult_s == "ru") cult = Cultures.RU_ru;
			else if(cult_s == "az") cult = Cultures.AZ_az;
			else if(cult_s == "en") cult = Cultures.US_en;
			else
			{
				int c_id=0;
				try
				{
					c_id = Convert.ToInt32(context.Session["uiLanguage"]);
				}
				catch {}
				if(c_id == 0) c_id = (int)Cultures.US_en;
				cult = (Cultures)c_id;
			}


			//Get Mode (3d or no)
			bool M3D=false;
			try
			{
				// The 3D flag comes from the session value mapMode3D. If the value is missing or
				// cannot be converted, the flag stays false.
				M3D = Convert.ToBoolean(context.Session["mapMode3D"]);
			}
			catch {}
			string mod = GetRequestParametrAsString(context.Request, "mod");
			// A non-empty "mod" parameter overrides the session value. Only the exact value "3d"
			// turns 3D on; any other non-empty value turns it off.
			if(mod != "") M3D = mod=="3d";

			
			string cm = GetRequestParametrAsString(context.Request, "cm");
			// "status" acts as a liveness check. It writes a short text reply and returns without
			// touching any map data.
			if(cm == "status")
			{
				context.Response.ContentType="text/text";
				context.Response.Write("Up !!!");
				return;
			}
			else if(cm == "getpic")
			{
				string got = GetRequestParametrAsString(context.Request, "got");
				string goid = GetRequestParametrAsString(context.Request, "goid");
				
				bool goF = false;
				double X;
				double Y;
				byte p_Z;
				// With got=POI, the picture is centred on a stored POI instead of on cx/cy. If
				// goid is not an integer, or no POI has that ID_Index, the method returns without
				// writing a response.
				if(got == "POI")
				{
					int _goid = -1;
					try
					{
						_goid = Int32.Parse(goid);
					}
					catch(Exception)
					{
						return;
					}
					POI FindPOI = null;
					// This is a linear scan over every stored POI that stops at the first ID_Index
					// match. With duplicate IDs, the earliest one in the array is used.
					for(int i=0; i<DataProvider.TMS_Store.Collection_POIs.POIs.Length; i++)
					{
						if(DataProvider.TMS_Store.Collection_POIs.POIs[i].ID_Index == _goid)
						{
							FindPOI = DataProvider.TMS_Store.Collection_POIs.POIs[i];
							break;
						}
					}
					if(FindPOI == null) return;

					//Z
					string cz = GetRequestParametrAsString(context.Request, "cz");
					// A missing cz gives zoom 17. An unparseable cz leaves -1, which the clamp
					// below raises to 4.
					int Z = -1;
					if(cz != "")
					{
						try
						{
							Z = Int32.Parse(cz);
						}
						catch(Exception) {}
					}
					else
					{
						Z = 17;
					}
					if(Z < 4) Z = 4;
					if(Z > 18) Z = 18;

					// POI coordinates are level-18 pixels. After the clamp Z is in 4..18, so shift
					// is 0..14, and shifting right by it gives pixels at zoom Z. For example, Z=16
					// gives shift 2, and X=100000 becomes 25000. The else branch runs only at
					// Z=18, where the shift is 0.
					int shift = 18 - Z;
					
					if(shift > 0)
					{
						X = FindPOI.Graphics.X>>shift;
						Y = FindPOI.Graphics.Y>>shift;
					}
					else
					{
						X = FindPOI.Graphics.X<<shift;
						Y = FindPOI.Graphics.Y<<shift;
					}

					p_Z = Convert.ToByte(Z);

					// goF marks that X and Y are already pixel values at zoom Z, so the projection
					// step further down is skipped.
					goF = true;
				}
				else
				{
					// For any other "got" value the centre comes from cx/cy/cz/cs. Malformed
					// coordinates end the request with no output.
					if(!GetXYZ(context, out X, out Y, out p_Z)) return;
				}

				int H;
				int W;
				bool Res = GetHW(context, out H, out W);
				// If either size failed to parse, both dimensions fall back to a 300×200 picture.
				// This replaces the 600/400 defaults that GetHW set.
				if(!Res)
				{
					H = 200;
					W = 300;
				}
				int iX = 0;
				int iY = 0;
				if(!goF)
				{
					// When both values are below 180, they are taken as degrees and projected to
					// pixels at zoom p_Z. Otherwise they are taken as spherical Mercator metres.
					if(X < 180 && Y < 180)
					{
						TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref X, ref Y, ref iX, ref iY, p_Z);
					}
					else
					{
						TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref X, ref Y, ref iX, ref iY, p_Z);
					}
				}
				else
				{
					iX = Convert.ToInt32(X);
					iY = Convert.ToInt32(Y);
				}
				// These are the picture edges in zoom-p_Z pixels, half the size on each side of
				// the centre. An odd size loses one pixel; for example, W=301 gives a 300-pixel
				// span.
				int Left = iX-(W>>1);
				int Right = iX+(W>>1);
				int Upper = iY-(H>>1);
				int Lower = iY+(H>>1);
				
				// This factor converts between zoom-p_Z pixels and level-18 units. For example, at
				// p_Z=16 the factor is 2, so Left=1000 becomes LeftOrigPic=4000. The stored data
				// is queried and clipped in those units.
				int shiftzoomfactor = 18-p_Z;
				
				int LeftOrigPic = Left<<shiftzoomfactor;
				int RightOrigPic = Right<<shiftzoomfactor;
				int UpperOrigPic = Upper<<shiftzoomfactor;
				int LowerOrigPic = Lower<<shiftzoomfactor;

				// A 24-bit RGB bitmap has no alpha channel, so the result is fully opaque. The
				// later Clear sets the background colour.
				Bitmap bmp = new Bitmap(W,H, PixelFormat.Format24bppRgb);

				G=Graphics.FromImage(bmp);
				
				G.SmoothingMode     = SmoothingMode.AntiAlias;
				G.InterpolationMode = InterpolationMode.HighQualityBicubic;
				G.PixelOffsetMode   = PixelOffsetMode.HighQuality;
				G.CompositingQuality= CompositingQuality.HighQuality;
				G.TextRenderingHint = TextRenderingHint.AntiAlias;
				
				// Every layer is drawn and the PNG is written inside this block. The bitmap is
				// disposed only after the response has been written.
				lock(bmp)
				{
					G.Clear(MapDrawingTools.MapBkg);
				
					// Green areas come first, so every later layer paints over them. Each returned
					// object is tested again against the window by its bounding box and skipped if
					// they do not overlap.
					PolyLineObject[][] Green = DataProvider.TMS_Store.Collection_Green.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
					for(int i=0; i<Green.Length; i++)
					{
						for(int j=0; j<Green[i].Length; j++)
						{
							PolyLineObject P = Green[i][j];
							if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
							{
								GraphicsPath GP = new GraphicsPath();
								// All rings of one object go into a single path. GraphicsPath
								// fills with the alternate rule by default, so an inner ring that
								// lies inside an outer one is left unfilled.
								for(int k=0; k<P.Figure.Length; k++)
								{
									PointI32[] Poly = P.Figure[k];
									int ptsCount = Poly.Length;
									Point[] ptsPoly = new Point[ptsCount];
									for(int l=0; l<ptsCount; l++)
									{
										// This projects a level-18 point into the picture. For
										// example, X=4100 with LeftOrigPic=4000 and factor 2 gives
										// (4100-4000)>>2 = 25 px from the left edge.
										ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
										ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
									}
									GP.AddPolygon(ptsPoly);
								}
								G.FillPath(MapDrawingTools.bCityGreenBrush, GP);
								GP.Dispose();
							}
						}
					}
					
					//=========
					PolyLineObject[][] Water = DataProvider.TMS_Store.Collection_Water.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
					for(int i=0; i<Water.Length; i++)
					{
						for(int j=0; j<Water[i].Length; j++)
						{
							PolyLineObject P = Water[i][j];
							if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
							{
								GraphicsPath GP = new GraphicsPath();
								for(int k=0; k<P.Figure.Length; k++)
								{
									PointI32[] Poly = P.Figure[k];
									int ptsCount = Poly.Length;
									Point[] ptsPoly = new Point[ptsCount];
									for(int l=0; l<ptsCount; l++)
									{
										ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
										ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
									}
									GP.AddPolygon(ptsPoly);
								}
								G.FillPath(MapDrawingTools.bSeaWaterBrush, GP);
								// A zero-width pen draws a one-pixel outline. Tracing the edge
								// with the water brush makes the border match the fill.
								using(Pen pWaterEdge = new Pen(MapDrawingTools.bSeaWaterBrush, 0)) G.DrawPath(pWaterEdge, GP);
								GP.Dispose();
							}
						}
					}

					//=========
					if(p_Z > 8)
					{
						PolyLineObject[][] waters = DataProvider.TMS_Store.Collection_Streams.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
						for(int i=0; i< waters.Length; i++)
						{
							for(int j=0; j< waters[i].Length; j++)
							{
								PolyLineObject P = waters[i][j];
								if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
								{
									for(int k=0; k< P.Figure.Length; k++)
									{
										PointI32[] Poly = P.Figure[k];
										int ptsCount = Poly.Length;
										Point[] ptsPoly = new Point[ptsCount];
										for(int l=0; l<ptsCount; l++)
										{
											ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
											ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
										}
										G.DrawLines(MapDrawingTools.pRiverWaterPen, ptsPoly);
									}
								}
							}
						}
					}
				
					//=========
					PolyLineObject[][] Railways = DataProvider.TMS_Store.Collection_Railways.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
					for(int i=0; i<Railways.Length; i++)
					{
						for(int j=0; j<Railways[i].Length; j++)
						{
							PolyLineObject P = Railways[i][j];
							if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
							{
								for(int k=0; k<P.Figure.Length; k++)
								{
									PointI32[] Poly = P.Figure[k];
									int ptsCount = Poly.Length;
									Point[] ptsPoly = new Point[ptsCount];
									for(int l=0; l<ptsCount; l++)
									{
										ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
										ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
									}
									// Railways are drawn only when the filling pen exists. The
									// inner pen is drawn over the filling pen on the same points,
									// one figure at a time.
									if(MapDrawingTools.pRailwayPen_Filling != null)
									{
										G.DrawLines(MapDrawingTools.pRailwayPen_Filling, ptsPoly);
										G.DrawLines(MapDrawingTools.pRailwayPen_Inner, ptsPoly);
									}
								}
							}
						}
					}
					
					//=========
					if(!M3D && p_Z > 15)
					{
						Building[][] Buildings = DataProvider.TMS_Store.Collection_Buildings.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
						for(int i=0; i<Buildings.Length; i++)
						{
							for(int j=0; j<Buildings[i].Length; j++)
							{
								Building P = Buildings[i][j];
								if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic && P.Figure[0].Length >= 3)
								{
									GraphicsPath GP = new GraphicsPath();
									for(int k=0; k<P.Figure.Length; k++)
									{
										PointI32[] Poly = P.Figure[k];
										int ptsCount = Poly.Length;
										Point[] ptsPoly = new Point[ptsCount];
										for(int l=0; l<ptsCount; l++)
										{
											ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
											ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
										}
										GP.AddPolygon(ptsPoly);
									}
									G.FillPath(MapDrawingTools.bBuildingFillBrush, GP);
									G.DrawPath(MapDrawingTools.bBuildingBorderPen, GP);
									GP.Dispose();
								}
							}
						}
					}

					//=========
					List<Point[]> ll = new List<Point[]>(64);
					List<Road_NS> Roads_DATA = new List<Road_NS>(64);
					{
						Road_NS[][] Roads = DataProvider.TMS_Store.Collection_Roads_NS.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
						for(int i=0; i<Roads.Length; i++)
						{
							for(int j=0; j<Roads[i].Length; j++)
							{
								Road_NS P = Roads[i][j];
								if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
								{

									PointI32[] Poly = P.Figure[0];
									Point[] ptPoly = new Point[Poly.Length];
									for(int l=0; l<Poly.Length; l++)
									{
										ptPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
										ptPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
									}
									ll.Add(ptPoly);
									Roads_DATA.Add(P);

								}
							}
						}


					}
					// All road borders are drawn before any cover. This lets a later road's cover
					// paint over an earlier road's border where roads cross.
					int CntRoads = Roads_DATA.Count;
					for(int i=0; i<CntRoads; i++)
					{
						Road_NS R = Roads_DATA[i];
						// Pens are picked by zoom and by the low three bits of LType (0..7). A
						// null entry means that road type is not drawn at this zoom.
						Pen pTemp = MapDrawingTools.pRoadBorder[(int)p_Z][(R.LType & 7)];
						if(pTemp != null) G.DrawLines(pTemp, ll[i]);
					}
					for(int i=0; i<CntRoads; i++)
					{
						Road_NS R = Roads_DATA[i];
						Pen pTemp = MapDrawingTools.pRoadCover[(int)p_Z][(R.LType & 7)];
						if(pTemp != null) G.DrawLines(pTemp, ll[i]);
					}
					//=========
					if(p_Z > 12)
					{
						List<CLineSegments> LS_List = new List<CLineSegments>();
						CTextOnPath tBitmapOnP = new CTextOnPath(LS_List);
						tBitmapOnP.BorderPen = new Pen(Color.LightGray, 1);
						if(p_Z > 16)
						{
							tBitmapOnP.TextFont = new Font("Arial", 14, FontStyle.Bold);
							tBitmapOnP.FillBrush = new SolidBrush(Color.FromArgb(60,60,60));
						}
						else
						{
							tBitmapOnP.TextFont = new Font("Arial", 10, FontStyle.Bold);
							tBitmapOnP.FillBrush = new SolidBrush(Color.Black);
						}
						for(int i=0; i<CntRoads; i++)
						{
							if(ll[i] != null)
							{
								Road_NS RR = Roads_DATA[i];
								// The road name follows the request language. Any culture other
								// than RU_ru and AZ_az gets the English name.
								if(cult == Cultures.RU_ru)
								{
									tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_ru, bmp, G);
								}
								else if(cult == Cultures.AZ_az)
								{
									tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_az, bmp, G);
								}
								else
								{
									tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_en, bmp, G);
								}
							}
						}
					}
					//=========
					PolyLineObject[][] Borders = DataProvider.TMS_Store.Collection_Borders.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
					for(int i=0; i< Borders.Length; i++)
					{
						for(int j=0; j< Borders[i].Length; j++)
						{
							PolyLineObject P = Borders[i][j];
							if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
							{
								for(int k=0; k< P.Figure.Length; k++)
								{
									PointI32[] Poly = P.Figure[k];
									int ptsCount = Poly.Length;
									Point[] ptsPoly = new Point[ptsCount];
									for(int l=0; l<ptsCount; l++)
									{
										ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
										ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
									}

									// Borders are drawn after roads so that they stay visible.
									// LType 1 uses the state pen, and every other value uses the
									// district pen.
									if(P.LType == 1)
										G.DrawLines(MapDrawingTools.pStateBorderPen, ptsPoly);
									else
										G.DrawLines(MapDrawingTools.pDistrictBorderPen, ptsPoly);
								}
							}
						}
					}
					//=========
					Brush bStateTextBrush = MapDrawingTools.bTextLabelBrush;
					// The text path is placed 2 px above the anchor point in the label's rotated
					// frame.
					Point pStr = new Point(0, -2);
					FontFamily fontFamily = new FontFamily("Arial");
					// Region labels are drawn only at zooms up to 10. Each label's anchor is its
					// Figure[1] point, and any culture other than ru or az uses the English list.
					if(p_Z <= 10)
					{
						//==========================
						List<TextLabel> Txts;
						if(cult == Cultures.RU_ru) Txts = DataProvider.TMS_Store.Text_Container_S_1_ru;
						else if(cult == Cultures.AZ_az) Txts = DataProvider.TMS_Store.Text_Container_S_1_az;
						else if(cult == Cultures.US_en) Txts = DataProvider.TMS_Store.Text_Container_S_1_en;
						else Txts = DataProvider.TMS_Store.Text_Container_S_1_en;
						int TL_Count = Txts.Count;
						for(int i=0; i<TL_Count;i++)
						{
							TextLabel tl = Txts[i];
							if(!string.IsNullOrEmpty(tl.Text))
							{
								int  lX = (tl.Figure[1].X-LeftOrigPic)>>shiftzoomfactor;
								int lY = (tl.Figure[1].Y-UpperOrigPic)>>shiftzoomfactor;
								// Labels are kept only if the anchor lies within about 110 px
								// horizontally and 30 px vertically of the picture.
								if(lX > -110 && lX < (W+110) && lY > -30 && lY < (H+30))
								{
									// The anchor becomes the origin and the text is turned by 360
									// minus FontAngle around it. ResetTransform afterwards clears
									// both changes so that the next label starts from identity.
									G.TranslateTransform(lX, lY);
									G.RotateTransform(360-(float)tl.FontAngle);
									// The font size halves per zoom step below 8: Z=8 (and 9, 10)
									// gives 28, Z=7 gives 14, Z=6 gives 7, and Z=5 gives 3, which
									// is under the 4 pt minimum so the label is skipped.
									float sF = (float)(28>>Math.Max(8-p_Z, 0));
									if(sF >= 4.0f)
									{
										GraphicsPath Pathx = new GraphicsPath();
										// Labels whose text exactly equals one of these three
										// strings always use size 10, whatever the zoom-derived
										// size is.
										if(tl.Text.Equals("ERMƏNİSTAN") || tl.Text.Equals("ARMENIA") || tl.Text.Equals("АРМЕНИЯ"))
										{
											sF = 10;
										}
										Pathx.AddString(tl.Text, fontFamily, (int)FontStyle.Bold, sF, pStr, StringFormat.GenericTypographic);
										Pen bP = new Pen(Color.White, 3);
										G.FillPath(bStateTextBrush, Pathx);
										Pathx.Reset();
										bP.Dispose();
										Pathx.Dispose();
									}
									G.ResetTransform();
								}
							}
						}
						//==========================
					}
					fontFamily.Dispose();

					//=========
					if(M3D && p_Z > 15)
					{
						Building[][] Buildings = DataProvider.TMS_Store.Collection_Buildings_3D.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
						// The vertical overlap test is widened by SpY level-18 units on each side,
						// for example 256 at zoom 16, so that more buildings near the top and
						// bottom edges are kept.
						int SpY = 1<<(p_Z-8);
						for(int i=0; i<Buildings.Length; i++)
						{
							for(int j=0; j<Buildings[i].Length; j++)
							{
								Building P = Buildings[i][j];
								if(P.YMin <= LowerOrigPic+SpY && P.YMax >= UpperOrigPic-SpY && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
								{
									// Buildings without an Image are extruded from their outline.
									// Buildings with an Image are drawn as a scaled picture
									// instead.
									if(P.Image == null)
									{
										// A building is extruded only if its bounding box contains
										// neither of two fixed level-18 points.
										if( (P.XMin >= 42845500 || P.XMax <= 42845500 || P.YMin >= 25313800 || P.YMax <= 25313800) &&
											(P.XMin >= 42846300 || P.XMax <= 42846300 || P.YMin >= 25313600 || P.YMax <= 25313600)  )
										{
											// A zero storey count is raised to 1 on the stored
											// object itself, so the change persists for later
											// requests.
											if(P.Storeys == 0) P.Storeys = 1;
											// This is the extrusion height in pixels. For example,
											// 5 storeys give 10 px at zoom 16 and 40 px at zoom
											// 18.
											int Y_low = P.Storeys << (p_Z-15);
											for(int k=0; k<P.Figure.Length; k++)
											{
												PointI32[] Poly = P.Figure[k];
												int ptsCount = Poly.Length;
												if(ptsCount < 3) continue;
												Point[] ptsPoly = new Point[ptsCount];
												// Each ring gives one edge per side, including the
												// closing edge from the last point back to the
												// first. Edg_Roof and Edg_Low start as identical
												// copies.
												gr_3D_EdgeSpecial[] Edg_Roof = new gr_3D_EdgeSpecial[Poly.Length];
												gr_3D_EdgeSpecial[] Edg_Low = new gr_3D_EdgeSpecial[Poly.Length];
												for(int l=0; l<ptsCount; l++)
												{
													ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
													ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
												}
												for(int l=0; l<ptsCount-1; l++)
												{
													Edg_Roof[l] = new gr_3D_EdgeSpecial(ptsPoly[l].X, ptsPoly[l].Y, ptsPoly[l+1].X, ptsPoly[l+1].Y);
													Edg_Low[l] = new gr_3D_EdgeSpecial(ptsPoly[l].X, ptsPoly[l].Y, ptsPoly[l+1].X, ptsPoly[l+1].Y);
												}
												Edg_Roof[ptsCount-1] = new gr_3D_EdgeSpecial(ptsPoly[ptsCount-1].X, ptsPoly[ptsCount-1].Y, ptsPoly[0].X, ptsPoly[0].Y);
												Edg_Low[ptsCount-1] = new gr_3D_EdgeSpecial(ptsPoly[ptsCount-1].X, ptsPoly[ptsCount-1].Y, ptsPoly[0].X, ptsPoly[0].Y);
												// Edg_Roof keeps the outline position and gets its
												// Valid flag from SetValid against the whole edge
												// set. Edg_Low and the outline points are moved up
												// by Y_low.
												for(int l=0; l<ptsCount; l++)
												{
													Edg_Roof[l].SetValid(Edg_Roof);
													Edg_Low[l].Y1 -= Y_low;
													Edg_Low[l].Y2 -= Y_low;
													ptsPoly[l].Y -= Y_low;
												}
												for(int l=0; l<ptsCount-1; l++)
												{
													if(Edg_Roof[l].Valid)
													{
														// Each wall is a quadrilateral joining an Edg_Roof
														// edge at the outline to the matching Edg_Low edge
														// Y_low pixels higher, with its corners in order.
														Point[] ptsPoly3d = new Point[4];
														GraphicsPath GP = new GraphicsPath();
														ptsPoly3d[0] = new Point((int)Edg_Roof[l].X1, (int)Edg_Roof[l].Y1);
														ptsPoly3d[1] = new Point((int)Edg_Roof[l].X2, (int)Edg_Roof[l].Y2);
														ptsPoly3d[2] = new Point((int)Edg_Low[l].X2, (int)Edg_Low[l].Y2);
														ptsPoly3d[3] = new Point((int)Edg_Low[l].X1, (int)Edg_Low[l].Y1);
														GP.AddPolygon(ptsPoly3d);
														// An Orientation of 1 gets the left-side brush, and
														// any other value gets the right-side brush, so
														// walls facing different ways are shaded
														// differently.
														if(Edg_Roof[l].Orientation() == 1)
															G.FillPath(MapDrawingTools.bBuilding3dLeftSideBrush, GP);
														else
															G.FillPath(MapDrawingTools.bBuilding3dRightSideBrush, GP);
														GP.Dispose();
													}
												}
												// The raised outline is filled after the walls, so
												// the top face covers the upper ends of the walls.
												GraphicsPath GP2 = new GraphicsPath();
												GP2.AddPolygon(ptsPoly);
												G.FillPath(MapDrawingTools.bBuilding3dRoofBrush, GP2);
												GP2.Dispose();
											}
										}
									}
									else
									{
										// The image size comes from the first two points of the
										// first ring, shifted by 25 minus the zoom. The Y
										// difference sets the height and the X difference sets the
										// width. For example, at zoom 17 an X difference of 5120
										// gives 5120>>8 = 20 px.
										int BldSizeX = (P.Figure[0][1].Y - P.Figure[0][0].Y) >> (25-p_Z);
										int BldSizeY = (P.Figure[0][1].X - P.Figure[0][0].X) >> (25-p_Z);

										// The image is centred horizontally on the first point,
										// and its bottom edge sits at that point's row.
										int disX = ((P.Figure[0][0].X - LeftOrigPic) >> shiftzoomfactor) - (BldSizeY>>1);
										int disY = ((P.Figure[0][0].Y - UpperOrigPic) >> shiftzoomfactor) - BldSizeX;

										Rectangle Rect_P = new Rectangle(disX, disY, BldSizeY, BldSizeX);
										// The Image object is locked while it is drawn because the
										// same stored object can be reached by every request.
										lock(P.Image) G.DrawImage(P.Image, Rect_P, 0, 0, P.Image.Width, P.Image.Height, GraphicsUnit.Pixel, MapDrawingTools.iattrWhiteZone);
									}
								}
							}
						}
					}

					//===========================================================
					StringFormat StrFormat1 = new StringFormat(StringFormat.GenericTypographic);
					StrFormat1.Alignment = StringAlignment.Center;
					StrFormat1.LineAlignment = StringAlignment.Near;
					POIStateTypeSubtype TypeSubtype = new POIStateTypeSubtype();
					// "pois" is a string of flags; character i-1 switches display key i on when it
					// is '1'. Only keys 1..11 are set, so any characters after the eleventh are
					// ignored. Without the parameter, all eleven keys are on.
					string status = "11111111111";

					if(!string.IsNullOrEmpty(context.Request.QueryString["pois"]))
					{
						status = context.Request.QueryString["pois"];
					}
					
					for (byte i = 1; i <= status.Length && i < 12; i++)
					{
						TypeSubtype.setStatus(i, status[i-1] == '1');
					}

					// POIs are fetched once and walked in three passes. Type 30 subtype 2 comes
					// first, then POIs whose key is switched on, and type 20 last so that it ends
					// up on top.
					POI[][] QueryDataReaderPOI = DataProvider.TMS_Store.Collection_POIs.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);

					int sizeFirst =QueryDataReaderPOI.Length;

					for(int i=0; i<sizeFirst; i++)
					{
						for(int j=0; j<QueryDataReaderPOI[i].Length; j++)
						{
							POI _POI = QueryDataReaderPOI[i][j];
							
							// Type 30 subtype 2 POIs are drawn whenever they have a display record
							// for this zoom, whatever the "pois" flags say.
							if(_POI.Type_ == 30 && _POI.SubType_ == 2 && _POI.DisplayRecords[p_Z] != null)
							{
								int _XsisplayRecord = (_POI.Graphics.X-LeftOrigPic)>>shiftzoomfactor;
								int _YsisplayRecord = (_POI.Graphics.Y-UpperOrigPic)>>shiftzoomfactor;
								
								// A POI whose point falls outside 0..W by 0..H is skipped. Its
								// icon or label could still have reached into the picture.
								if(_XsisplayRecord < 0 || _XsisplayRecord > W || _YsisplayRecord < 0 || _YsisplayRecord > H)
									continue;

								if(_POI.DisplayRecords[p_Z].Image != null)
								{
									lock(_POI.DisplayRecords[p_Z].Image)
									{
										int iW = _POI.DisplayRecords[p_Z].Image.Width;
										int iH = _POI.DisplayRecords[p_Z].Image.Height;

										// The icon is drawn at its natural size, centred on the
										// POI point.
										Rectangle _Rect = new Rectangle(_XsisplayRecord-(iW>>1), _YsisplayRecord-(iH>>1), iW, iH);
										G.DrawImage(_POI.DisplayRecords[p_Z].Image, _Rect, 0, 0, iW, iH, GraphicsUnit.Pixel, MapDrawingTools.iattrWhite);  
									}									
								}
								if(_POI.DisplayRecords[p_Z].LabelFont != null)
								{
									GraphicsPath GP = new GraphicsPath();
									if(cult == Cultures.AZ_az)
									{
										// The name is split on spaces into at most three parts.
										// With three parts, the first two words stay on line one
										// and the rest goes to line two, so "Old Town Gate Tower"
										// becomes "Old Town" and "Gate Tower". With fewer parts,
										// every space becomes a line break.
										string[] tmpstr = _POI.Name.Name_az.Split(" ".ToCharArray(), 3);
										string  tstr;
										if(tmpstr.Length > 2)
										  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
										else
										  tstr = _POI.Name.Name_az.Replace(' ','\n');
										GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
									}
									else if(cult == Cultures.RU_ru)
									{
										string[] tmpstr = _POI.Name.Name_ru.Split(" ".ToCharArray(), 3);
										string  tstr;
										if(tmpstr.Length > 2)
										  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
										else
										  tstr = _POI.Name.Name_ru.Replace(' ','\n');
										GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
									}
									else
									{
										string[] tmpstr = _POI.Name.Name_en.Split(" ".ToCharArray(), 3);
										string  tstr;
										if(tmpstr.Length > 2)
										  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
										else
										  tstr = _POI.Name.Name_en.Replace(' ','\n');
										GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
									}

									// The outline pen is drawn before the fill, so only the outer
									// half of the border stroke shows around the glyphs.
									using(Pen pLabel = new Pen(_POI.DisplayRecords[p_Z].BorderColor, (float)_POI.DisplayRecords[p_Z].BorderDSize)) G.DrawPath(pLabel, GP);
									using(SolidBrush bLabel = new SolidBrush(_POI.DisplayRecords[p_Z].TextColor)) G.FillPath(bLabel, GP);
									GP.Dispose();
								}
							}
							
							// This pass draws any POI whose display key is switched on by the
							// "pois" flags. The point test includes the picture edges W and H.
							if(_POI.DisplayRecords[p_Z] != null && TypeSubtype.getStatus(_POI.DisplayRecords[p_Z].Key))
							{

								int _XsisplayRecord = (_POI.Graphics.X-LeftOrigPic)>>shiftzoomfactor;
								int _YsisplayRecord = (_POI.Graphics.Y-UpperOrigPic)>>shiftzoomfactor;
								
								if(_XsisplayRecord >= 0 && _XsisplayRecord <= W && _YsisplayRecord >= 0 && _YsisplayRecord <= H)
								{

									if(_POI.DisplayRecords[p_Z].Image != null)
									{
										lock(_POI.DisplayRecords[p_Z].Image)
										{
											int iW = _POI.DisplayRecords[p_Z].Image.Width;
											int iH = _POI.DisplayRecords[p_Z].Image.Height;

											Rectangle _Rect = new Rectangle(_XsisplayRecord-(iW>>1), _YsisplayRecord-(iH>>1), iW, iH);
											G.DrawImage(_POI.DisplayRecords[p_Z].Image, _Rect, 0, 0, iW, iH, GraphicsUnit.Pixel, MapDrawingTools.iattrWhite);  
										}
									}
									if(_POI.DisplayRecords[p_Z].LabelFont != null)
									{
										GraphicsPath GP = new GraphicsPath();
										if(cult == Cultures.AZ_az)
										{
											string[] tmpstr = _POI.Name.Name_az.Split(" ".ToCharArray(), 3);
											string  tstr;
											if(tmpstr.Length > 2)
											  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
											else
											  tstr = _POI.Name.Name_az.Replace(' ','\n');
											GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}
										else if(cult == Cultures.RU_ru)
										{
											string[] tmpstr = _POI.Name.Name_ru.Split(" ".ToCharArray(), 3);
											string  tstr;
											if(tmpstr.Length > 2)
											  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
											else
											  tstr = _POI.Name.Name_ru.Replace(' ','\n');
											GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}
										else
										{
											string[] tmpstr = _POI.Name.Name_en.Split(" ".ToCharArray(), 3);
											string  tstr;
											if(tmpstr.Length > 2)
											  tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
											else
											  tstr = _POI.Name.Name_en.Replace(' ','\n');
											GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}

										// Labels in this pass are filled without an outline.
										using(SolidBrush bLabel = new SolidBrush(_POI.DisplayRecords[p_Z].TextColor)) G.FillPath(bLabel, GP);
										GP.Dispose();
									}
								}
							}
						}
					}

					for(int i=0; i<sizeFirst; i++)
					{
						for(int j=0; j<QueryDataReaderPOI[i].Length; j++)
						{
							POI _POI = QueryDataReaderPOI[i][j];
							// Type 20 POIs are drawn last and are not filtered by the flags. Their
							// names are used as they are, without line wrapping.
							if(_POI.Type_ == 20 && _POI.DisplayRecords[p_Z] != null)
							{
								int _XsisplayRecord = (_POI.Graphics.X-LeftOrigPic)>>shiftzoomfactor;
								int _YsisplayRecord = (_POI.Graphics.Y-UpperOrigPic)>>shiftzoomfactor;
								if(_XsisplayRecord >= 0 && _XsisplayRecord <= W && _YsisplayRecord >= 0 && _YsisplayRecord <= H)
								{
									if(_POI.DisplayRecords[p_Z].Image != null)
									{
										lock(_POI.DisplayRecords[p_Z].Image)
										{
											int iW = _POI.DisplayRecords[p_Z].Image.Width;
											int iH = _POI.DisplayRecords[p_Z].Image.Height;
											Rectangle _Rect = new Rectangle(_XsisplayRecord-(iW>>1), _YsisplayRecord-(iH>>1), iW, iH);
											G.DrawImage(_POI.DisplayRecords[p_Z].Image, _Rect, 0, 0, iW, iH, GraphicsUnit.Pixel, MapDrawingTools.iattrWhite);  
										}
									}


									if(_POI.DisplayRecords[p_Z].LabelFont != null)
									{
										GraphicsPath GP = new GraphicsPath();
										if(cult == Cultures.AZ_az)
										{
											GP.AddString(_POI.Name.Name_az, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}
										else if(cult == Cultures.RU_ru)
										{
											GP.AddString(_POI.Name.Name_ru, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}
										else
										{
											GP.AddString(_POI.Name.Name_en, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
										}

										using(Pen pLabel = new Pen(_POI.DisplayRecords[p_Z].BorderColor, (float)_POI.DisplayRecords[p_Z].BorderDSize)) G.DrawPath(pLabel, GP);
										using(SolidBrush bLabel = new SolidBrush(_POI.DisplayRecords[p_Z].TextColor)) G.FillPath(bLabel, GP);
										GP.Dispose();
									}


								}
							}
						}
					}
					//===================================
					if(string.IsNullOrEmpty(context.Request.QueryString["pois"]))
					{
						int midX = bmp.Width>>1;
						int midY = bmp.Height>>1;
						Rectangle desRect_res = new Rectangle(midX-12, midY-32, 22, 32);
						using(Image imgResult = Image.FromFile(context.Server.MapPath("../img/map_icno/result1.png"))) G.DrawImage(imgResult, desRect_res, 0, 0, 22, 32, GraphicsUnit.Pixel);
					}
					//===================================

				

					context.Response.Cache.SetMaxAge(new TimeSpan(0,1,0));
					context.Response.ContentType = "image/png";
					
					// GDI+ needs a seekable stream to encode PNG, so the image is encoded into
					// memory first and then copied to the response.
					MemoryStream Screet = new MemoryStream(20*1024); 
					bmp.Save(Screet, ImageFormat.Png);
					Screet.WriteTo(context.Response.OutputStream);
					StrFormat1.Dispose();
					G.Dispose();
				}
				bmp.Dispose();
			}
			else if(cm == "rprpic")
			{
				// The route picture needs GraphicalMarkers in the session. Without it, the request
				// ends with no output.
				GraphicalMarkers RD = context.Session["GraphicalMarkers"] as GraphicalMarkers;
				if(RD == null) return;
				List<PointI32> Flags = new List<PointI32>();
				// Flags are ordered start, intermediates, finish. DrawMap draws flag i with image
				// file number i+1, so the start flag uses "flag1.png".
				Flags.Add(RD.StartFlag);
				for(int i=0; i<RD.IntermFlags.Count; i++)
				{
					Flags.Add(RD.IntermFlags[i]);
				}
				Flags.Add(RD.FinishFlag);
				PointI32[] Route = RD.route_2_PointArray();
				Bitmap bmp;
				// Route pictures always use a fixed 800×500 size. DrawMap picks the zoom so the
				// route fits.
				DrawMap(out bmp, 800, 500, Route, Flags.ToArray(), M3D, cult, context.Server.MapPath("../img/map_icno/flag"));

				context.Response.Cache.SetMaxAge(new TimeSpan(0,1,0));
				context.Response.ContentType = "image/png";
						
				MemoryStream Screet = new MemoryStream(20*1024); 
				bmp.Save(Screet, ImageFormat.Png);
				Screet.WriteTo(context.Response.OutputStream);
				bmp.Dispose();
			}

		}


		/// <summary>
		/// Produces the same 800×500 route picture as the "rprpic" command and returns it as PNG
		/// bytes instead of writing it to a response.
		/// </summary>
		public byte[] GetRouteImgMap(PointI32[] Route, PointI32[] flags, bool mMap3D, Cultures CurrentLanguage, string pathOfImages)
		{
			Bitmap bmp;
			DrawMap(out bmp, 800, 500, Route, flags, mMap3D, CurrentLanguage, pathOfImages);
			MemoryStream Screet = new MemoryStream(); 
			bmp.Save(Screet, ImageFormat.Png);
			bmp.Dispose();
			return Screet.ToArray();
		}

		/// <summary>
		/// Draws a route picture whose zoom and window are chosen so that the whole route fits,
		/// then draws the same layers as BuildMap. The finished bitmap is returned through bmp, and
		/// the caller must dispose it.
		/// </summary>
		private void DrawMap(out Bitmap bmp, int bmpWidth, int bmpHigh, PointI32[] Route, PointI32[] flags, bool mMap3D, Cultures CurrentLanguage, string path)
		{
			//Get Limit
			int MinX = int.MaxValue;
			int MaxX = int.MinValue;
			int MinY = int.MaxValue;
			int MaxY = int.MinValue;

			//Get Limit
			for(int i=0; i<Route.Length; i++)
			{
				if(MinX > Route[i].X) MinX = Route[i].X;
				if(MaxX < Route[i].X) MaxX = Route[i].X;
				if(MinY > Route[i].Y) MinY = Route[i].Y;
				if(MaxY < Route[i].Y) MaxY = Route[i].Y;
			}

			//Extend Border
			int W = (MaxX - MinX) + 200;
			int H = (MaxY - MinY) + 200;

			int Z = 0;
			// This finds the smallest shift at which the padded box fits the picture. For example,
			// a route 3000×1000 wide pads to 3200×1200; shift 1 gives 1600 > 800, and shift 2
			// gives 800×300, which fits 800×500. So Z=2.
			for(; ((W >> Z) > bmpWidth || (H >> Z) > bmpHigh) && Z <= 18; Z++) { }

			//To Mid
			W = (MaxX - MinX) >> 1;
			H = (MaxY - MinY) >> 1;

			//Create Drawing Main Objects
			bmp = new Bitmap(bmpWidth, bmpHigh, PixelFormat.Format24bppRgb);

			G = Graphics.FromImage(bmp);
					
			G.SmoothingMode     = SmoothingMode.AntiAlias;
			G.InterpolationMode = InterpolationMode.HighQualityBicubic;
			G.PixelOffsetMode   = PixelOffsetMode.HighQuality;
			G.CompositingQuality= CompositingQuality.HighQuality;
			G.TextRenderingHint = TextRenderingHint.AntiAlias;
			G.Clear(MapDrawingTools.MapBkg);

			//Calc Left and Z-Rank
			int shiftzoomfactor = Z;

			// The zoom is 18 minus the fitting shift, so the example above renders at zoom 16.
			int p_Z = 18-shiftzoomfactor;

			// The picture size is converted back to level-18 units and halved, then the route's
			// half extent is subtracted. The remainder is the padding added on each side. In the
			// example, 800<<2=3200, half is 1600, and 1600-1500 leaves 100 padding horizontally.
			bmpWidth <<= shiftzoomfactor;
			bmpHigh <<= shiftzoomfactor;

			//Calc CenterX and CenterY
			bmpWidth >>= 1;
			bmpHigh >>= 1;

			//Calc Left, Right, Upper, Lower
			bmpWidth -= W;
			bmpHigh -= H;
			// The route box is widened by the padding on each side so the route sits in the
			// middle. In the example, 100 is added on each side, giving 3200 units, which is 800
			// px at shift 2.
			MinX -= bmpWidth;
			MaxX += bmpWidth;
			MinY -= bmpHigh;
			MaxY += bmpHigh;

			int LeftOrigPic = MinX;
			int RightOrigPic = MaxX;
			int UpperOrigPic = MinY;
			int LowerOrigPic = MaxY;
					

			/***** Render Zone ****/
			PolyLineObject[][] Green = DataProvider.TMS_Store.Collection_Green.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
			for(int i=0; i<Green.Length; i++)
			{
				for(int j=0; j<Green[i].Length; j++)
				{
					PolyLineObject P = Green[i][j];
					if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
					{
						GraphicsPath GP = new GraphicsPath();
						for(int k=0; k<P.Figure.Length; k++)
						{
							PointI32[] Poly = P.Figure[k];
							int ptsCount = Poly.Length;
							Point[] ptsPoly = new Point[ptsCount];
							for(int l=0; l<ptsCount; l++)
							{
								ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
								ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
							}
							GP.AddPolygon(ptsPoly);
						}
						G.FillPath(MapDrawingTools.bCityGreenBrush, GP);
						GP.Dispose();
					}
				}
			}
						
			//=========
			PolyLineObject[][] Water = DataProvider.TMS_Store.Collection_Water.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
			for(int i=0; i<Water.Length; i++)
			{
				for(int j=0; j<Water[i].Length; j++)
				{
					PolyLineObject P = Water[i][j];
					if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
					{
						GraphicsPath GP = new GraphicsPath();
						for(int k=0; k<P.Figure.Length; k++)
						{
							PointI32[] Poly = P.Figure[k];
							int ptsCount = Poly.Length;
							Point[] ptsPoly = new Point[ptsCount];
							for(int l=0; l<ptsCount; l++)
							{
								ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
								ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
							}
							GP.AddPolygon(ptsPoly);
						}
						G.FillPath(MapDrawingTools.bSeaWaterBrush, GP);
						using(Pen pWaterEdge = new Pen(MapDrawingTools.bSeaWaterBrush, 0)) G.DrawPath(pWaterEdge, GP);
						GP.Dispose();
					}
				}
			}

			//=========
			if(p_Z > 8)
			{
				PolyLineObject[][] waters = DataProvider.TMS_Store.Collection_Streams.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
				for(int i=0; i< waters.Length; i++)
				{
					for(int j=0; j< waters[i].Length; j++)
					{
						PolyLineObject P = waters[i][j];
						if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
						{
							for(int k=0; k< P.Figure.Length; k++)
							{
								PointI32[] Poly = P.Figure[k];
								int ptsCount = Poly.Length;
								Point[] ptsPoly = new Point[ptsCount];
								for(int l=0; l<ptsCount; l++)
								{
									ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
									ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
								}
								G.DrawLines(MapDrawingTools.pRiverWaterPen, ptsPoly);
							}
						}
					}
				}
			}
					
			//=========
			PolyLineObject[][] Railways = DataProvider.TMS_Store.Collection_Railways.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
			for(int i=0; i<Railways.Length; i++)
			{
				for(int j=0; j<Railways[i].Length; j++)
				{
					PolyLineObject P = Railways[i][j];
					if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
					{
						for(int k=0; k<P.Figure.Length; k++)
						{
							PointI32[] Poly = P.Figure[k];
							int ptsCount = Poly.Length;
							Point[] ptsPoly = new Point[ptsCount];
							for(int l=0; l<ptsCount; l++)
							{
								ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
								ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
							}
							if(MapDrawingTools.pRailwayPen_Filling != null)
							{
								G.DrawLines(MapDrawingTools.pRailwayPen_Filling, ptsPoly);
								G.DrawLines(MapDrawingTools.pRailwayPen_Inner, ptsPoly);
							}
						}
					}
				}
			}
					
			//=========
			if(!mMap3D && p_Z > 15)
			{
				// Flat buildings are drawn only in 2D mode at zooms 16..18 and need at least three
				// points in the first ring.
				Building[][] Buildings = DataProvider.TMS_Store.Collection_Buildings.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
				for(int i=0; i<Buildings.Length; i++)
				{
					for(int j=0; j<Buildings[i].Length; j++)
					{
						Building P = Buildings[i][j];
						if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic && P.Figure[0].Length >= 3)
						{
							GraphicsPath GP = new GraphicsPath();
							for(int k=0; k<P.Figure.Length; k++)
							{
								PointI32[] Poly = P.Figure[k];
								int ptsCount = Poly.Length;
								Point[] ptsPoly = new Point[ptsCount];
								for(int l=0; l<ptsCount; l++)
								{
									ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
									ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
								}
								GP.AddPolygon(ptsPoly);
							}
							G.FillPath(MapDrawingTools.bBuildingFillBrush, GP);
							G.DrawPath(MapDrawingTools.bBuildingBorderPen, GP);
							GP.Dispose();
						}
					}
				}
			}

			//=========
			List<Point[]> ll = new List<Point[]>(64);
			List<Road_NS> Roads_DATA = new List<Road_NS>(64);
			{
				Road_NS[][] Roads = DataProvider.TMS_Store.Collection_Roads_NS.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
				for(int i=0; i<Roads.Length; i++)
				{
					for(int j=0; j<Roads[i].Length; j++)
					{
						Road_NS P = Roads[i][j];
						if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
						{

							PointI32[] Poly = P.Figure[0];
							Point[] ptPoly = new Point[Poly.Length];
							for(int l=0; l<Poly.Length; l++)
							{
								ptPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
								ptPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
							}
							ll.Add(ptPoly);
							Roads_DATA.Add(P);

						}
					}
				}


			}
			// Road borders are drawn first, then covers, so covers paint over borders where roads
			// cross.
			int CntRoads = Roads_DATA.Count;
			for(int i=0; i<CntRoads; i++)
			{
				Road_NS R = Roads_DATA[i];
				Pen pTemp = MapDrawingTools.pRoadBorder[(int)p_Z][(R.LType & 7)];
				if(pTemp != null) 
					G.DrawLines(pTemp, ll[i]);
			}
			for(int i=0; i<CntRoads; i++)
			{
				Road_NS R = Roads_DATA[i];
				Pen pTemp = MapDrawingTools.pRoadCover[(int)p_Z][(R.LType & 7)];
				if(pTemp != null) 
					G.DrawLines(pTemp, ll[i]);
			}
			//=========
			if(p_Z > 12)
			{
				List<CLineSegments> LS_List = new List<CLineSegments>();
				CTextOnPath tBitmapOnP = new CTextOnPath(LS_List);
				tBitmapOnP.BorderPen = new Pen(Color.LightGray, 1);
				if(p_Z > 16)
				{
					tBitmapOnP.TextFont = new Font("Arial", 14, FontStyle.Bold);
					tBitmapOnP.FillBrush = new SolidBrush(Color.FromArgb(60,60,60));
				}
				else
				{
					tBitmapOnP.TextFont = new Font("Arial", 10, FontStyle.Bold);
					tBitmapOnP.FillBrush = new SolidBrush(Color.Black);
				}
				for(int i=0; i<CntRoads; i++)
				{
					if(ll[i] != null)
					{
						Road_NS RR = Roads_DATA[i];
						if(CurrentLanguage == Cultures.RU_ru)
						{
							tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_ru, bmp, G);
						}
						else if(CurrentLanguage == Cultures.AZ_az)
						{
							tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_az, bmp, G);
						}
						else
						{
							tBitmapOnP.TextOnPathBitmap(ll[i], RR.Name.Name_en, bmp, G);
						}
					}
				}
			}
					
			//=========
			PolyLineObject[][] Borders = DataProvider.TMS_Store.Collection_Borders.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);
			for(int i=0; i< Borders.Length; i++)
			{
				for(int j=0; j< Borders[i].Length; j++)
				{
					PolyLineObject P = Borders[i][j];
					if(P.YMin <= LowerOrigPic && P.YMax >= UpperOrigPic && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
					{
						for(int k=0; k< P.Figure.Length; k++)
						{
							PointI32[] Poly = P.Figure[k];
							int ptsCount = Poly.Length;
							Point[] ptsPoly = new Point[ptsCount];
							for(int l=0; l<ptsCount; l++)
							{
								ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
								ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
							}

							if(P.LType == 1)
								G.DrawLines(MapDrawingTools.pStateBorderPen, ptsPoly);
							else
								G.DrawLines(MapDrawingTools.pDistrictBorderPen, ptsPoly);
						}
					}
				}
			}
					
			//=========

			Pen roadPen = new Pen(Color.FromArgb(128, 255, 0, 0), 6);

			for(int i=1; i<Route.Length; i++)
			{
				// A segment is drawn only when its two ends differ, so consecutive duplicate
				// points are skipped.
				if(Route[i-1].X != Route[i].X || Route[i-1].Y != Route[i].Y)
				{
					G.DrawLine(roadPen, (Route[i-1].X-LeftOrigPic)>>shiftzoomfactor, (Route[i-1].Y-UpperOrigPic)>>shiftzoomfactor, (Route[i].X-LeftOrigPic)>>shiftzoomfactor, (Route[i].Y-UpperOrigPic)>>shiftzoomfactor);
				}
			}
			roadPen.Dispose();

			//=========
			Brush bStateTextBrush = MapDrawingTools.bTextLabelBrush;
			Point pStr = new Point(0, -2);
			FontFamily fontFamily = new FontFamily("Arial");

			if(p_Z <= 10)
			{
				//==========================
				List<TextLabel> Txts;
				if(CurrentLanguage == Cultures.RU_ru) Txts = DataProvider.TMS_Store.Text_Container_S_1_ru;
				else if(CurrentLanguage == Cultures.AZ_az) Txts = DataProvider.TMS_Store.Text_Container_S_1_az;
				else if(CurrentLanguage == Cultures.US_en) Txts = DataProvider.TMS_Store.Text_Container_S_1_en;
				else Txts = DataProvider.TMS_Store.Text_Container_S_1_en;
				int TL_Count = Txts.Count;
				for(int i=0; i<TL_Count;i++)
				{
					TextLabel tl = Txts[i];
					if(!string.IsNullOrEmpty(tl.Text))
					{
						int  iX = (tl.Figure[1].X-LeftOrigPic)>>shiftzoomfactor;
						int iY = (tl.Figure[1].Y-UpperOrigPic)>>shiftzoomfactor;
						// Labels are kept when their anchor lies within 110 px horizontally and 30
						// px vertically of the bitmap's edges.
						if(iX > -110 && iX < (bmp.Width+110) && iY > -30 && iY < (bmp.Height+30))
						{
							G.TranslateTransform(iX, iY);
							G.RotateTransform(360-(float)tl.FontAngle);
							// The size shrinks by half for each zoom step below 8. Labels that end
							// up below 4 are skipped.
							float sF = (float)(28>>Math.Max(8-p_Z, 0));
							if(sF >= 4.0f)
							{
								GraphicsPath Pathx = new GraphicsPath();
								if(tl.Text.Equals("ERMƏNİSTAN") || tl.Text.Equals("ARMENIA") || tl.Text.Equals("АРМЕНИЯ"))
								{
									sF = 10;
								}
								Pathx.AddString(tl.Text, fontFamily, (int)FontStyle.Bold, sF, pStr, StringFormat.GenericTypographic);
								Pen bP = new Pen(Color.White, 3);
								G.FillPath(bStateTextBrush, Pathx);
								Pathx.Reset();
								bP.Dispose();
								Pathx.Dispose();
							}
							G.ResetTransform();
						}
					}
				}
				//==========================
			}
			fontFamily.Dispose();
					
			//=========
			if(mMap3D && p_Z > 15)
			{
				// Buildings in 3D are handled as in BuildMap: outlines are extruded by storeys,
				// and buildings with a picture are drawn as scaled images.
				Building[][] Buildings = DataProvider.TMS_Store.Collection_Buildings_3D.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18);
				int SpY = 1<<(p_Z-8);
				for(int i=0; i<Buildings.Length; i++)
				{
					for(int j=0; j<Buildings[i].Length; j++)
					{
						Building P = Buildings[i][j];
						if(P.YMin <= LowerOrigPic+SpY && P.YMax >= UpperOrigPic-SpY && P.XMin <= RightOrigPic && P.XMax >= LeftOrigPic)
						{
							if(P.Image == null)
							{
								if( (P.XMin >= 42845500 || P.XMax <= 42845500 || P.YMin >= 25313800 || P.YMax <= 25313800) &&
									(P.XMin >= 42846300 || P.XMax <= 42846300 || P.YMin >= 25313600 || P.YMax <= 25313600)  )
								{
									if(P.Storeys == 0) P.Storeys = 1;
									int Y_low = P.Storeys << (p_Z-15);
									for(int k=0; k<P.Figure.Length; k++)
									{
										PointI32[] Poly = P.Figure[k];
										int ptsCount = Poly.Length;
										if(ptsCount < 3) continue;
										Point[] ptsPoly = new Point[ptsCount];
										gr_3D_EdgeSpecial[] Edg_Roof = new gr_3D_EdgeSpecial[Poly.Length];
										gr_3D_EdgeSpecial[] Edg_Low = new gr_3D_EdgeSpecial[Poly.Length];
										for(int l=0; l<ptsCount; l++)
										{
											ptsPoly[l].X = (Poly[l].X-LeftOrigPic)>>shiftzoomfactor;
											ptsPoly[l].Y = (Poly[l].Y-UpperOrigPic)>>shiftzoomfactor;
										}
										for(int l=0; l<ptsCount-1; l++)
										{
											Edg_Roof[l] = new gr_3D_EdgeSpecial(ptsPoly[l].X, ptsPoly[l].Y, ptsPoly[l+1].X, ptsPoly[l+1].Y);
											Edg_Low[l] = new gr_3D_EdgeSpecial(ptsPoly[l].X, ptsPoly[l].Y, ptsPoly[l+1].X, ptsPoly[l+1].Y);
										}
										Edg_Roof[ptsCount-1] = new gr_3D_EdgeSpecial(ptsPoly[ptsCount-1].X, ptsPoly[ptsCount-1].Y, ptsPoly[0].X, ptsPoly[0].Y);
										Edg_Low[ptsCount-1] = new gr_3D_EdgeSpecial(ptsPoly[ptsCount-1].X, ptsPoly[ptsCount-1].Y, ptsPoly[0].X, ptsPoly[0].Y);
										for(int l=0; l<ptsCount; l++)
										{
											Edg_Roof[l].SetValid(Edg_Roof);
											Edg_Low[l].Y1 -= Y_low;
											Edg_Low[l].Y2 -= Y_low;
											ptsPoly[l].Y -= Y_low;
										}
										for(int l=0; l<ptsCount-1; l++)
										{
											if(Edg_Roof[l].Valid)
											{
												Point[] ptsPoly3d = new Point[4];
												GraphicsPath GP = new GraphicsPath();
												ptsPoly3d[0] = new Point((int)Edg_Roof[l].X1, (int)Edg_Roof[l].Y1);
												ptsPoly3d[1] = new Point((int)Edg_Roof[l].X2, (int)Edg_Roof[l].Y2);
												ptsPoly3d[2] = new Point((int)Edg_Low[l].X2, (int)Edg_Low[l].Y2);
												ptsPoly3d[3] = new Point((int)Edg_Low[l].X1, (int)Edg_Low[l].Y1);
												GP.AddPolygon(ptsPoly3d);
												if(Edg_Roof[l].Orientation() == 1)
													G.FillPath(MapDrawingTools.bBuilding3dLeftSideBrush, GP);
												else
													G.FillPath(MapDrawingTools.bBuilding3dRightSideBrush, GP);
												GP.Dispose();
											}
										}
										GraphicsPath GP2 = new GraphicsPath();
										GP2.AddPolygon(ptsPoly);
										G.FillPath(MapDrawingTools.bBuilding3dRoofBrush, GP2);
										GP2.Dispose();
									}
								}
							}
							else
							{
								int BldSizeX = (P.Figure[0][1].Y - P.Figure[0][0].Y) >> (25-p_Z);
								int BldSizeY = (P.Figure[0][1].X - P.Figure[0][0].X) >> (25-p_Z);

								int disX = ((P.Figure[0][0].X - LeftOrigPic) >> shiftzoomfactor) - (BldSizeY>>1);
								int disY = ((P.Figure[0][0].Y - UpperOrigPic) >> shiftzoomfactor) - BldSizeX;

								Rectangle Rect_P = new Rectangle(disX, disY, BldSizeY, BldSizeX);
								lock(P.Image) G.DrawImage(P.Image, Rect_P, 0, 0, P.Image.Width, P.Image.Height, GraphicsUnit.Pixel, MapDrawingTools.iattrWhiteZone);
							}
						}
					}
				}
			}

			//===================================
			StringFormat StrFormat1 = new StringFormat(StringFormat.GenericTypographic);
			StrFormat1.Alignment = StringAlignment.Center;
			StrFormat1.LineAlignment = StringAlignment.Near;

			// Only two POI passes run here, type 30 subtype 2 and then type 20. There is no key
			// filter, so other POI types are not drawn.
			POI[][] QueryDataReaderPOI = DataProvider.TMS_Store.Collection_POIs.Get_DataByXY(LeftOrigPic, RightOrigPic, UpperOrigPic, LowerOrigPic, 18, p_Z);

			int sizeFirst =QueryDataReaderPOI.Length;

			
			for(int i=0; i<sizeFirst; i++)
			{
				for(int j=0; j<QueryDataReaderPOI[i].Length; j++)
				{
					POI _POI = QueryDataReaderPOI[i][j];
								
					if(_POI.Type_ == 30 && _POI.SubType_ == 2 && _POI.DisplayRecords[p_Z] != null)
					{
						int _XsisplayRecord = (_POI.Graphics.X-LeftOrigPic)>>shiftzoomfactor;
						int _YsisplayRecord = (_POI.Graphics.Y-UpperOrigPic)>>shiftzoomfactor;

						// Visibility is tested in level-18 units against the window bounds,
						// including the edges.
						if(_POI.Graphics.Y <= LowerOrigPic && _POI.Graphics.Y >= UpperOrigPic && _POI.Graphics.X <= RightOrigPic && _POI.Graphics.X >= LeftOrigPic)
						{
							if(_POI.DisplayRecords[p_Z].Image != null)
							{
								lock(_POI.DisplayRecords[p_Z].Image)
								{
									int iW = _POI.DisplayRecords[p_Z].Image.Width;
									int iH = _POI.DisplayRecords[p_Z].Image.Height;

									Rectangle _Rect = new Rectangle(_XsisplayRecord-(iW>>1), _YsisplayRecord-(iH>>1), iW, iH);
									G.DrawImage(_POI.DisplayRecords[p_Z].Image, _Rect, 0, 0, iW, iH, GraphicsUnit.Pixel, MapDrawingTools.iattrWhite);  
								}									
							}
							if(_POI.DisplayRecords[p_Z].LabelFont != null)
							{
								GraphicsPath GP = new GraphicsPath();
								if(CurrentLanguage == Cultures.AZ_az)
								{
									string[] tmpstr = _POI.Name.Name_az.Split(" ".ToCharArray(), 3);
									string  tstr;
									if(tmpstr.Length > 2)
										tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
									else
										tstr = _POI.Name.Name_az.Replace(' ','\n');
									GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}
								else if(CurrentLanguage == Cultures.RU_ru)
								{
									string[] tmpstr = _POI.Name.Name_ru.Split(" ".ToCharArray(), 3);
									string  tstr;
									if(tmpstr.Length > 2)
										tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
									else
										tstr = _POI.Name.Name_ru.Replace(' ','\n');
									GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}
								else
								{
									string[] tmpstr = _POI.Name.Name_en.Split(" ".ToCharArray(), 3);
									string  tstr;
									if(tmpstr.Length > 2)
										tstr = tmpstr[0]+" "+tmpstr[1]+"\n"+tmpstr[2];
									else
										tstr = _POI.Name.Name_en.Replace(' ','\n');
									GP.AddString(tstr, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}

								using(Pen pLabel = new Pen(_POI.DisplayRecords[p_Z].BorderColor, (float)_POI.DisplayRecords[p_Z].BorderDSize)) G.DrawPath(pLabel, GP);
								using(SolidBrush bLabel = new SolidBrush(_POI.DisplayRecords[p_Z].TextColor)) G.FillPath(bLabel, GP);
								GP.Dispose();
							}
						}
					}
				}
			}


			for(int i=0; i<sizeFirst; i++)
			{
				for(int j=0; j<QueryDataReaderPOI[i].Length; j++)
				{
					POI _POI = QueryDataReaderPOI[i][j];
					if(_POI.Type_ == 20 && _POI.DisplayRecords[p_Z] != null)
					{
						int _XsisplayRecord = (_POI.Graphics.X-LeftOrigPic)>>shiftzoomfactor;
						int _YsisplayRecord = (_POI.Graphics.Y-UpperOrigPic)>>shiftzoomfactor;

						if(_POI.Graphics.Y <= LowerOrigPic && _POI.Graphics.Y >= UpperOrigPic && _POI.Graphics.X <= RightOrigPic && _POI.Graphics.X >= LeftOrigPic)
						{
							if(_POI.DisplayRecords[p_Z].Image != null)
							{
								lock(_POI.DisplayRecords[p_Z].Image)
								{
									int iW = _POI.DisplayRecords[p_Z].Image.Width;
									int iH = _POI.DisplayRecords[p_Z].Image.Height;
									Rectangle _Rect = new Rectangle(_XsisplayRecord-(iW>>1), _YsisplayRecord-(iH>>1), iW, iH);
									G.DrawImage(_POI.DisplayRecords[p_Z].Image, _Rect, 0, 0, iW, iH, GraphicsUnit.Pixel, MapDrawingTools.iattrWhite);  
								}
							}


							if(_POI.DisplayRecords[p_Z].LabelFont != null)
							{
								GraphicsPath GP = new GraphicsPath();
								if(CurrentLanguage == Cultures.AZ_az)
								{
									GP.AddString(_POI.Name.Name_az, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}
								else if(CurrentLanguage == Cultures.RU_ru)
								{
									GP.AddString(_POI.Name.Name_ru, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}
								else
								{
									GP.AddString(_POI.Name.Name_en, _POI.DisplayRecords[p_Z].LabelFont.FontFamily, (int)FontStyle.Bold, _POI.DisplayRecords[p_Z].LabelFont.Size, new Point(_XsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftX, _YsisplayRecord+_POI.DisplayRecords[p_Z].LabelShiftY), StrFormat1);  
								}

								using(Pen pLabel = new Pen(_POI.DisplayRecords[p_Z].BorderColor, (float)_POI.DisplayRecords[p_Z].BorderDSize)) G.DrawPath(pLabel, GP);
								using(SolidBrush bLabel = new SolidBrush(_POI.DisplayRecords[p_Z].TextColor)) G.FillPath(bLabel, GP);
								GP.Dispose();
							}


						}
					}
				}
			}
			//===================================
			for(int i = 0; i < flags.Length; i++)
			{
				int gx = 0;
				int gy = 0;
				double lon = flags[i].X;
				double lat = flags[i].Y;
				TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref lon, ref lat, ref gx, ref gy, 18);

				int midX = (gx - LeftOrigPic)>>shiftzoomfactor;
				int midY = (gy - UpperOrigPic)>>shiftzoomfactor;
				// Each 22×32 flag icon is drawn with its bottom edge at the flag's point.
				Rectangle desRect_res = new Rectangle(midX-12, midY-32, 22, 32);
				using(Image imgFlag = Image.FromFile(path+(i+1)+".png")) G.DrawImage(imgFlag, desRect_res, 0, 0, 22, 32, GraphicsUnit.Pixel);
			}
			// The Graphics is disposed here, but the bitmap stays alive for the caller.
			StrFormat1.Dispose();
			G.Dispose();
		}

		private void DrawTextAlongLine(Point[] Pts, string S, Graphics G)
		{
			Font monoFont = new Font("Times New Roman", 10, FontStyle.Bold);
			Brush bru = new SolidBrush(Color.FromArgb(128, 128, 255));
			Point[] Points = GetCoordArray(Pts);
			int Pos = 0;
			if (Points.Length < 2) return;
			if(Points[0].X > Points[Points.Length-1].X && Points[0].Y < Points[Points.Length-1].Y ||
				Points[0].X > Points[Points.Length-1].X && Points[0].Y > Points[Points.Length-1].Y)
			{
				for(int i=Points.Length-1; i>=0; i--)
				{
					if(Pos < S.Length)
					{
						G.DrawString(S[Pos].ToString(), monoFont, bru, Points[i].X, Points[i].Y);
						Pos++;
					}
					else
					{
						Pos = 0;
						i-=7;
					}
				}
			}
			else
			{
				for(int i=0; i<Points.Length; i++)
				{
					if(Pos < S.Length)
					{
						G.DrawString(S[Pos].ToString(), monoFont, bru, Points[i].X, Points[i].Y);
						Pos++;
					}
					else
					{
						Pos = 0;
						i+=7;
					}
				}
			}
		}

		private Point[] GetCoordArray(Point[] Pts)
		{
			List<Point> List = new List<Point>();
			for(int i=0; i<Pts.Length-1; i++)
			{
				List.AddRange(GetCoordArraySegment(Pts[i], Pts[i+1]));
			}
			return List.ToArray();
		}

		private List<Point> GetCoordArraySegment(Point P1, Point P2)
		{
			List<Point> Result = new List<Point>();
			double D = 9;
			double RD = System.Math.Sqrt((double)((P1.X-P2.X)*(P1.X-P2.X)+(P1.Y-P2.Y)*(P1.Y-P2.Y)));
			if(RD == 0) return Result;
			double i=0;
			int disX=0;
			int disY=0;
			while(i < RD)
			{
				int tempX = P1.X+(int)((P2.X-P1.X)*i/RD);
				int tempY = P1.Y+(int)((P2.Y-P1.Y)*i/RD);
				Result.Add(new Point(tempX+disX, tempY+disY));
				i+= D;
			}
			return Result;
		}
		
		/// <summary>
		/// Request.Params merges the query string, form, cookies and server variables. The trimmed
		/// value is returned only when the key appears exactly once. A missing or repeated key
		/// gives "", so "?cx=1&amp;cx=2" reads as if cx were absent.
		/// </summary>
		private string GetRequestParametrAsString(HttpRequest Request, string Key)
		{
			string[] ss = Request.Params.GetValues(Key);
			if(ss != null && ss.Length == 1)
			{
				return ss[0].Trim();
			}
			else return "";
		}
				
		/// <summary>
		/// Plain read and write access to lActiveClients, with no locking.
		/// </summary>
		public int ActiveClients
		{
			get {return lActiveClients;}
			set {lActiveClients = value;}
		}

	}
}
