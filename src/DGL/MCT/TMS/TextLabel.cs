namespace DGL.MCT.TMS
{
    /// <summary>
    /// A country or sea name drawn at small zooms: the text is anchored at Figure[1] (zoom-18
    /// pixels) and turned FontAngle degrees counter-clockwise.
    /// </summary>
    public class TextLabel
    {
        public string Text;
        public PointI32[] Figure;
        public float FontAngle;

        public TextLabel(string Text, PointI32[] Figure, float FontAngle)
        {
            this.Text = Text;
            this.Figure = Figure;
            this.FontAngle = FontAngle;
        }
    }

    /// <summary>
    /// A public transport route, known by its number ("5", "12a") in each language.
    /// </summary>
    public class PTR
    {
        public MultiLangName Name;

        public PTR(MultiLangName Name)
        {
            this.Name = Name;
        }
    }
}
