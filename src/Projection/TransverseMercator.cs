/*
 * Converts points between geographic degrees and Transverse Mercator metres on an ellipsoid. The
 * base Projection returns points unchanged. TransverseMercator copies ellipsoid and grid settings
 * from a TMProjectionParameters in its constructor, derives eccentricities and meridian-arc
 * coefficients once, and reuses that state for every ProjectPoint and GlobilizePoint call. Forward
 * projection sums series in powers of the longitude offset from the central meridian. The inverse
 * refines a footpoint latitude with a fixed number of steps, then applies inverse series.
 * Geographic points carry longitude in X and latitude in Y; projected points carry easting in X
 * and northing in Y.
 */
using System;

using BRIVIVEL.Base.Figures;

namespace Projection
{
	/// <summary>
	/// Identity projection: both directions hand back the same point, leaving its coordinates as
	/// they are.
	/// </summary>
	public class Projection
	{
		public virtual PointD ProjectPoint ( PointD GeoPoint )
		{
			return GeoPoint;
		}

		public virtual PointD GlobilizePoint ( PointD GeoPoint )
		{
			return GeoPoint;
		}
	}

	public sealed class TransverseMercator : Projection
	{
		private static double PI = 3.141592653589793;
		private static double PI_OVER  = PI / 2.0;
  
		/// <summary>
		/// These initial values are replaced by Set_Transverse_Mercator_Parameters, which the only
		/// constructor calls. The public conversions therefore always use values derived from the
		/// supplied parameters.
		/// </summary>
		private double TranMerc_a      = 6378137.0;
		private double TranMerc_b      = 6.3567523142e+006;
		private double TranMerc_es     = 0.00669437999014138;
		private double TranMerc_ebs          = 0.00673949675658690;
		private double TranMerc_Scale_Factor = 1.0;
		private double TranMerc_ap           = 6367449.14580080;
		private double TranMerc_bp           = 16038.5086968610;
		private double TranMerc_cp           = 16.8326133343340;
		private double TranMerc_dp           = 0.0219844042737570;
		private double TranMerc_ep           = 3.1148371319283E-005;
		private double TranMerc_Origin_Lat   = 0.0; 
		private double TranMerc_Origin_Long  = 0.0; 
		private double TranMerc_False_Northing = 0.0;
		private double TranMerc_False_Easting  = 0.0;

		/// <summary>
		/// Meridian arc length in metres from the equator to Latitude in radians, as a sine series
		/// with coefficients ap to ep. At Latitude 0 every term is 0, so the arc is 0.
		/// </summary>
		private double SPHTMD (double Latitude)
		{
		  return (double) (TranMerc_ap * Latitude 
			- TranMerc_bp * System.Math.Sin (2.0 * Latitude)
			+ TranMerc_cp *  System.Math.Sin (4.0 * Latitude)
			- TranMerc_dp *  System.Math.Sin (6.0 * Latitude)
			+ TranMerc_ep *  System.Math.Sin (8.0 * Latitude));
		}

		/// <summary>
		/// Radius of curvature in the prime vertical, a / sqrt(1 - es sin²φ). At the equator the
		/// root is 1, so the result equals a.
		/// </summary>
		private double SPHSN (double Latitude)
		{
		  return (double) (TranMerc_a / System.Math.Sqrt (1.0 - TranMerc_es * System.Math.Pow (System.Math.Sin (Latitude), 2.0)));
		}

		/// <summary>
		/// Meridian radius of curvature, a(1 - es) / DENOM³. The inverse conversion uses it as the
		/// rate of change of SPHTMD when refining a latitude. At Latitude 0 it equals a(1 - es).
		/// </summary>
		private double SPHSR (double Latitude)
		{
		  return (double) (TranMerc_a * (1.0 - TranMerc_es) / System.Math.Pow (DENOM (Latitude), 3.0));
		}

		private double DENOM (double Latitude)
		{
		  return (double) System.Math.Sqrt (1.0 - TranMerc_es * System.Math.Pow (System.Math.Sin (Latitude), 2.0));
		}

		/// <summary>
		/// Derives all projection state from the two semi-axes and the grid settings, and returns 0
		/// in every case. Eccentricities come from a² and b², and the arc coefficients come from n
		/// = (a - b)/(a + b). Origin, false offsets and scale are stored last.
		/// </summary>
		private long Set_Transverse_Mercator_Parameters(double a, 
														double b, 
							                            double Origin_Latitude, 
                                                        double Central_Meridian, 
                                                        double False_Easting, 
                                                        double False_Northing, 
														double Scale_Factor )
		{
		  TranMerc_a = a;
		  TranMerc_b = b;
		  TranMerc_Origin_Lat = 0.0;
		  TranMerc_Origin_Long = 0.0;
		  TranMerc_False_Northing = 0.0;
		  TranMerc_False_Easting = 0.0;
		  TranMerc_Scale_Factor = 1.0;
		  
		  double c;
		  double n;
		  double n2;
		  double n3;
		  double n4;
		  
		  double a2 = a*a;
		  double b2 = b*b;

		  /* Eccentricity Squared */
		  TranMerc_es = (a2 - b2) / a2;
		  /* Second Eccentricity Squared */
		  TranMerc_ebs = (a2 - b2) / b2;
		  
		  /* Compute Meridional Parameters */

		  /* compute constant c */
		  c = (a - b) / ( a + b);
		  /* compute constant n */
		  n = c; 
		  n2 = n *n;
		  n3 = n2 * n;
		  n4 = n3 * n;
		  // Series coefficients for the meridian arc. With b equal to a, n is 0, so ap = a and bp
		  // through ep are all 0. SPHTMD then reduces to a·φ, the arc of a circle.
		  TranMerc_ap = a * ( 1.0 - c + (5 *  ( n2 - n3) / 4.0) + ( 81.0 *  ( n4 - ( n4 * n) ) / 64.0)  );
		  TranMerc_bp = ( 3 * a * (c - n2 + 7.0 *  ( n3 - n4 ) / 8.0 + 55 * (n4 * n) / 64.0)) / 2.0;
		  TranMerc_cp = ( 15 * a * (n2 - n3 + 3 * ( n4 - n4 * n)/4))/16.0;
		  TranMerc_dp = ( 35 * a * (n3 - n4 + 11 *  n4  * n/16.0 ))/48.0;
		  TranMerc_ep = ( 315 * a * (n4 - n4* n ))/512.0;

		  /* Set Origin Latitude */
		  TranMerc_Origin_Lat = Origin_Latitude;

		  /* Scale Meridian to -180 to 180 */
		  if (Central_Meridian > PI)
			Central_Meridian = Central_Meridian - 2.0 * PI;

		  // Just above, a Central_Meridian greater than PI was shifted down by 2π; for example, 4
		  // rad becomes about -2.28 rad. Values below -PI are kept as given.
		  TranMerc_Origin_Long = Central_Meridian ;
		  TranMerc_False_Northing = False_Northing;
		  TranMerc_False_Easting = False_Easting;
		  TranMerc_Scale_Factor = Scale_Factor;
		  return 0;
		}
		
		/*
		 * The function Convert_Geodetic_To_Transverse_Mercator converts geodetic (latitude and
		 * longitude) coordinates to Transverse Mercator projection (easting and northing)
		 * coordinates, according to the current ellipsoid parameters. It always returns 0.
		 *
		 *    Latitude       : Latitude in radians                   (input)
		 *    Longitude      : Longitude in radians                  (input)
		 *    Easting        : Easting/X in meters                   (output)
		 *    Northing       : Northing/Y in meters                  (output)
		 */
		private long Convert_Geodetic_To_Transverse_Mercator (double Latitude, double Longitude, ref double Easting, ref double Northing)
		{
		  double c;  /* cos(Latitude) */
		  double c2;
		  double c3;
		  double c5;
		  double c7;
		  double delta_Long;  /* Delta Longitude */

		  // Longitude above PI is moved into range first. The offset from the central meridian is
		  // then wrapped into [-PI, PI]. For example, longitude 3.0 with origin -3.0 gives an
		  // offset of 6.0, which wraps to about -0.283, so points across the antimeridian stay
		  // close to the central meridian.
		  if (Longitude > PI)
		    Longitude -= 2.0 * PI;

		  delta_Long = Longitude - TranMerc_Origin_Long;
		  
		  if (delta_Long > PI)
			delta_Long -= 2.0 * PI;
		  if (delta_Long < -PI)
			delta_Long += 2.0 * PI;

		  if (System.Math.Abs(delta_Long) < -8.0)
			delta_Long = 0.0;
		  
		  double s;  /* sin(Latitude)  */
		  double t;  /* Tan(Latitude) */
		  double t2;
		  double t3;
		  double t4;
		  double t5;
		  double t6;
		  double n1;  /* Nu prime, Radius of curvature in the east-west prime vertical plane*/
		  double g;   /* Scaled meridian distance from the origin latitude */
		  double g1;  /* Meridian distance arc to the Latitude*/
		  double g2;  /* Meridian distance arc origin latitude */

		  s = System.Math.Sin (Latitude);
		  c = System.Math.Cos (Latitude);
		  c2 = c * c;
		  c3 = c2 * c;
		  c5 = c3 * c2;
		  c7 = c5 * c2;

		  t = System.Math.Tan (Latitude);
		  t2 = t * t;
		  t3 = t2 * t;
		  t4 = t3 * t;
		  t5 = t4 * t;
		  t6 = t5 * t;

		  double ets;
		  double ets2;
		  double ets3;
		  double ets4;
		  // e'² cos²φ term shared by the northing and easting series. It is recomputed per point
		  // because it depends on latitude.
		  ets = TranMerc_ebs * c2;  /* End Second Squared */
		  ets2 = ets * ets;
		  ets3 = ets2 * ets;
		  ets4 = ets3 * ets;

		  n1 = SPHSN (Latitude);

		  /*  Compute the northing coordinate  */
		  g1 = SPHTMD (Latitude);
		  // g is the scaled meridian distance from the origin latitude. For a point at the origin
		  // latitude with a zero longitude offset, g and all the series terms vanish, and Northing
		  // equals the false northing.
		  g2 = SPHTMD (TranMerc_Origin_Lat);
		  g = (g1 - g2) * TranMerc_Scale_Factor;

		  double ns1;
		  double ns2;
		  double ns3;
		  double ns4;
		  ns1 = n1 * s * c * TranMerc_Scale_Factor / 2.0;
		  ns2 = n1 * s * c3 * TranMerc_Scale_Factor * (5.0 - t2 + 9.0 * ets + 4.0 * ets2) / 24.0;
		  ns3 = n1 * s * c5 * TranMerc_Scale_Factor * (61.0 - 58.0 * t2 + t4 + 270.0 * ets - 330.0 * t2 * ets + 445.0 * ets2 + 324.0 * ets3
			   - 680.0 * t2 * ets2 + 88.0 * ets4 - 600.0 * t2 * ets3 - 192.0 * t2 * ets4) / 720.0;
		  ns4 = n1 * s * c7 * TranMerc_Scale_Factor * (1385.0 - 3111.0 * t2 + 543.0 * t4 - t6) / 40320.0;

		  // Northing adds even powers of the longitude offset and Easting odd powers. A point on
		  // the central meridian therefore gets an Easting exactly equal to the false easting.
		  Northing = TranMerc_False_Northing + g
			  + System.Math.Pow (delta_Long, 2.0) * ns1
			  + System.Math.Pow (delta_Long, 4.0) * ns2
			  + System.Math.Pow (delta_Long, 6.0) * ns3
			  + System.Math.Pow (delta_Long, 8.0) * ns4;

		  /*  Compute the easting coordinate  */
		  double es1;
		  double es2;
		  double es3;
		  double es4;
		  es1 = n1 * c * TranMerc_Scale_Factor;
		  es2 = n1 * c3 * TranMerc_Scale_Factor * (1.0 - t2 + ets) / 6.0;
		  es3 = n1 * c5 * TranMerc_Scale_Factor * (5.0 - 18.0 * t2 + t4 + 14.0 * ets - 58.0 * t2 * ets + 13.0 * ets2 + 4.0 * ets3
			   - 64.0 * t2 * ets2 - 24.0 * t2 * ets3) / 120.0;
		  es4 = n1 * c7 * TranMerc_Scale_Factor * (61.0 - 479.0 * t2 + 179.0 * t4 - t6) / 5040.0;

		  Easting = TranMerc_False_Easting
			  + delta_Long * es1
			  + System.Math.Pow (delta_Long, 3.0) * es2
			  + System.Math.Pow (delta_Long, 5.0) * es3
			  + System.Math.Pow (delta_Long, 7.0) * es4;

		  return (0);
		}

		/*
		 * The function Convert_Transverse_Mercator_To_Geodetic converts Transverse Mercator
		 * projection (easting and northing) coordinates to geodetic (latitude and longitude)
		 * coordinates, according to the current ellipsoid and Transverse Mercator projection
		 * parameters. It always returns 0.
		 *
		 *    Easting        : Easting/X in meters                     (input)
		 *    Northing       : Northing/Y in meters                    (input)
		 *    Latitude       : Latitude in radians                     (output)
		 *    Longitude      : Longitude in radians                    (output)
		 */
		private long Convert_Transverse_Mercator_To_Geodetic (double Easting, double Northing, ref double Latitude, ref double Longitude)
		{
		  double c;   /* Cos(Latitude) */
		  
		  double g;   /* True Meridional Distance */
		  double g1;  /* Radius of curvature in the meridian */ 
		  double g2;  /* Meridional Distance of the current latitude estimate */
		  
		  double t;   /* Tan(Latitude) */
		  double t2;
		  double t4;

		  double l;  /* Change in longitude (Longitude - Origin_Longitude) */

		  double lat;  /* Footpoint Latitude value */
		  
		  double n;   /* Nu, Radius of Curvature in the east-west prime vertical plane */

		  int count;

		  /*  Get the true meridional distance  */
		  g = SPHTMD (TranMerc_Origin_Lat) + (Northing - TranMerc_False_Northing) / TranMerc_Scale_Factor;
		  
		  /*  Compute footpoint latitude  */
		  g1 = SPHSR (0.0);
		  // The starting guess divides the true meridian distance by the meridian radius at the
		  // equator. Each of the five passes then adds (g - arc(lat)) / radius(lat). The number of
		  // passes is fixed and no convergence test is made.
		  lat = g / g1;
		  
		  for (count = 0; count < 5; count++) 
		  {
			  g2 = SPHTMD(lat);
			  g1 = SPHSR(lat);
			  lat = lat + ( (g - g2) / g1 );
		  }
		  
		  g1 = SPHSR(lat);
		  n = SPHSN (lat);
		  c = System.Math.Cos (lat);
		  t = System.Math.Tan (lat);

		  t2 = t * t;
		  t4 = t2 * t2;
		  double et;
		  double et2;
		  double et3;
		  double et4;
		  et = TranMerc_ebs * System.Math.Pow (c, 2.0);
		  et2 = et * et;
		  et3 = et2 * et;
		  et4 = et3 * et;

		  double d;
		  // Easting offsets under 0.0001 m count as zero. A point on the central meridian then
		  // gets the footpoint latitude and exactly the origin longitude, before the wrapping
		  // below.
		  d = Easting - TranMerc_False_Easting;
		  if ( System.Math.Abs(d) < 0.0001) 
			  d = 0.0;

		  /*  Compute latitude  */
		  double ts;
		  double ts2;
		  double ts3;
		  double ts4;
		  ts = t / (2.0 * g1 * n * System.Math.Pow (TranMerc_Scale_Factor, 2.0));
		  ts2 = t * (5.0 + 3.0 * t2 + et - 4.0 * System.Math.Pow (et, 2.0) - 9.0 * t2 * et) / (24.0 * g1 * System.Math.Pow (n, 3.0) * System.Math.Pow (TranMerc_Scale_Factor, 4.0));
		  ts3 = t * (61.0 + 90.0 * t2 + 46.0 * et + 45.0 * t4 - 252.0 * t2 * et - 3.0 * et2 + 100.0 * et3 - 66.0 * t2 * et2 - 90.0 * t4 * et + 88.0 * et4 + 225.0 * t4 * et2 + 84.0 * t2 * et3 - 192.0 * t2 * et4) / (720.0 * g1 * System.Math.Pow (n, 5.0) * System.Math.Pow (TranMerc_Scale_Factor, 6.0));
		  ts4 = t * (1385.0 + 3633.0 * t2 + 4095.0 * t4 + 1575.0 * System.Math.Pow (t, 6.0)) / (40320.0 * g1 * System.Math.Pow (n, 7.0) * System.Math.Pow (TranMerc_Scale_Factor, 8.0));

		  // Latitude takes even powers of the easting offset d and longitude takes odd powers,
		  // both with alternating signs, mirroring the forward series.
		  Latitude = lat - System.Math.Pow (d, 2.0) * ts + System.Math.Pow (d, 4.0) * ts2 - System.Math.Pow (d, 6.0) * ts3 + System.Math.Pow (d, 8.0) * ts4;

		  /*  Compute longitude  */
		  double ds;
		  double ds2;
		  double ds3;
		  double ds4;
		  ds = 1.0 / (n * c * TranMerc_Scale_Factor);
		  ds2 = (1.0 + 2.0 * t2 + et) /
			(6.0 * System.Math.Pow (n, 3.0) * c * System.Math.Pow (TranMerc_Scale_Factor, 3.0));
		  ds3 = (5.0 + 6.0 * et + 28.0 * t2 - 3.0 * et2 +
				8.0 * t2 * et + 24.0 * t4 - 4.0 * et3 +
					 4.0 * t2 * et2 + 24.0 * t2 * et3) /
					 (120.0 * System.Math.Pow (n, 5.0) * c *
					  System.Math.Pow (TranMerc_Scale_Factor, 5.0));
		  ds4 = (61.0 + 662.0 * t2 + 1320.0 * t4 + 720.0 * System.Math.Pow (t, 6.0)) /
			(5040.0 * System.Math.Pow (n, 7.0) * c * System.Math.Pow (TranMerc_Scale_Factor, 7.0));
		  l = d * ds - System.Math.Pow (d, 3.0) * ds2 + System.Math.Pow (d, 5.0) * ds3 - System.Math.Pow (d, 7.0) * ds4;
		  
		  Longitude = TranMerc_Origin_Long + l;

		  // Each pass reflects Latitude across the pole and turns Longitude by half a revolution.
		  // For example, 110° with Longitude 0.5 rad becomes 70° with 0.5 + PI ≈ 3.64 rad, which
		  // exceeds PI and is reduced to about -2.64 rad.
		  while (Latitude > (90*PI/180))
		  {
			  // 90    ->90
			  // 110   ->70
			  // 90.1  -> 89.9
			  // 100.1 ->79.9

			  Latitude = PI - Latitude;
			  Longitude = Longitude + PI;
			  if (Longitude > PI)
     			Longitude = Longitude - 2.0 * PI;
		  }

		  // Mirror case below the south pole: -100° becomes -(-100° + 180°) = -80°, with the same
		  // half-turn of Longitude.
		  while (Latitude < (-90*PI/180))
		  {
			  Latitude = -(Latitude + PI);
			  Longitude = Longitude + PI;
			  if (Longitude > PI)
     			Longitude = Longitude - 2.0 * PI;
		  }

		  // Final range check: only values above 2π or below -PI are shifted by a full turn, so a
		  // Longitude between PI and 2π is returned as it is.
		  if (Longitude > 2*PI) 
			Longitude = Longitude - (2*PI);

		  if (Longitude < -PI) 
			Longitude = Longitude + (2*PI);

		  return (0);
		}
  
		/// <summary>
		/// Passes the central meridian already in radians. Origin_Latitude is passed as stored, and
		/// the series read it as radians.
		/// </summary>
		public TransverseMercator(TMProjectionParameters PP)
		{
			Set_Transverse_Mercator_Parameters(PP.a, PP.b, PP.Origin_Latitude, PP.Central_Meridian_R, PP.False_Easting, PP.False_Northing, PP.Scale_Factor);
		}

        /// <summary>
        /// X is read as longitude and Y as latitude, both in degrees, and converted to radians.
        /// With sAzerbaijanParameters, a point at 47.5° east on the equator has a zero longitude
        /// offset and zero arc, so it maps to (500000, -4000000).
        /// </summary>
        public override PointD ProjectPoint(PointD GeoPoint)
		{
			double longitude = GeoPoint.X * System.Math.PI / 180;
			double latitude = GeoPoint.Y * System.Math.PI / 180;

			double easting = 0.0, northing = 0.0;

			this.Convert_Geodetic_To_Transverse_Mercator(latitude, longitude, ref easting, ref northing);
            
			PointD projectedGeoPoint = new PointD(easting, northing);

			return projectedGeoPoint;
		}

        /// <summary>
        /// Reverse of ProjectPoint: X is easting and Y is northing in metres. The result holds
        /// longitude in X and latitude in Y, in degrees.
        /// </summary>
        public override PointD GlobilizePoint(PointD GeoPoint)
		{
			double longitude = 0.0;
			double latitude = 0.0;

			this.Convert_Transverse_Mercator_To_Geodetic(GeoPoint.X, GeoPoint.Y,  ref latitude, ref longitude);

            
			PointD globilizedGeoPoint = new PointD(longitude * 180 / System.Math.PI, latitude * 180 / System.Math.PI);

			return globilizedGeoPoint;
		}
	}

	/// <summary>
	/// Settings read once by the TransverseMercator constructor. The values are copied there, so
	/// later changes to an instance do not alter a projection already built.
	/// </summary>
	public class TMProjectionParameters
	{
		public double Origin_Latitude = 0;
		/// <summary>
		/// Central meridian in radians. The parameterless constructor leaves it at 0.
		/// </summary>
		public double Central_Meridian_R;

		public double a = 6.378137e+006;
		public double b = 6.3567523142e+006;
		public double False_Easting = 50000;
		public double False_Northing = -4.35e+006;
		public double Scale_Factor = 1.0;
        
		/// <summary>
		/// Preset with central meridian 47.5° and scale 0.9996. It replaces the class defaults for
		/// false easting and false northing.
		/// </summary>
		public static TMProjectionParameters sAzerbaijanParameters()
		{
			TMProjectionParameters azerbaijanTMProjectionParameters = new TMProjectionParameters(47.5);
			azerbaijanTMProjectionParameters.False_Easting = 500000;
			azerbaijanTMProjectionParameters.False_Northing = -4000000;
			azerbaijanTMProjectionParameters.Scale_Factor = 0.9996;
            return azerbaijanTMProjectionParameters;
		}

		public TMProjectionParameters()
		{
		}

		/// <summary>
		/// Takes degrees and stores radians; for example, 47.5 becomes about 0.829.
		/// </summary>
		public TMProjectionParameters(double Central_Meridian)
		{
			this.Central_Meridian_R = Central_Meridian * System.Math.PI / 180;
		}
	}
}
