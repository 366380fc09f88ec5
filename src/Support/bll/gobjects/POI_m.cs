/*
 * Holds a point of interest with its integer position, type and contact fields.
 */
using System;

namespace Support.bll.gobjects
{
public struct POI_m
{
    public int ID;
    public int X;
    public int Y;
    public int Type;
    public string Name, Street, House;
    public string Postal, Phone, Fax, Email;
    public string Photo;
    
    public POI_m(int ID, int X, int Y, int Type, 
        string Name, string Street, string House, 
        string Postal, string Phone, string Fax, 
        string Email, string Photo)
    {
        this.ID = ID;
        this.X = X;
        this.Y = Y;
        this.Type = Type;
        this.Name = Name;
        this.Street = Street;
        this.House = House;
        this.Postal = Postal;
        this.Phone = Phone;
        this.Fax = Fax;
        this.Email = Email;
        this.Photo = Photo;
    }

    /// <summary>
    /// Squared distance in 1024-unit steps, with each delta divided as integers: 2047 becomes 1 and
    /// -1500 becomes -1.
    /// </summary>
    public double DistanceQ(int X, int Y)
    {
        double dx = (this.X - X) / 1024;
        double dy = (this.Y - Y) / 1024;

        return dx * dx + dy * dy;
    }


}
}
