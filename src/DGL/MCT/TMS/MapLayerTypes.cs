namespace DGL.MCT.TMS
{
    /// <summary>
    /// LType of a border line: a state border, anything else is drawn as a district border.
    /// </summary>
    public enum MapLayerTypes
    {
        StateBorder = 1
    }
}
