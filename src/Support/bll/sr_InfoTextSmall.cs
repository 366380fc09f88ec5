/*
 * Pairs a display text with a URL; either may stay null.
 */
namespace Support.bll
{
public class sr_InfoTextSmall
{
    public string Text;
    public string URL;

    public sr_InfoTextSmall() { }

    public sr_InfoTextSmall(string Text, string URL)
    {
        this.Text = Text;
        this.URL = URL;
    }


}
}
