/*
 * Carries an ID, double X and Y coordinates, a logo Image, and name, street, house, postal, phone,
 * fax and email strings, with no behaviour of its own.
 */
#region Using

using System;
using System.Drawing;
using System.Data.SqlClient;


using Support;
using Support.dal;



using Support.config;

#endregion

namespace Support.bll.gobjects {
public struct POI_v2
{
    public int ID;
    public double X;
    public double Y;
    public Image Logo;
    public String Name;
    public String Street;
    public String House;
    public String Postal;
    public String Phone;
    public string Fax;
    public string Email;
}

}
