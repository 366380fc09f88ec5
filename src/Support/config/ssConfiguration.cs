/*
 * Reads options from plain-text configuration files and from app settings, and runs a timer that
 * reloads map drawing options from XML. The timer starts when the class is first used, fires at
 * once and then fires every ConfigurationRefreshRate milliseconds.
 */
using System;
using System.IO;
using Support.sup;
using System.Configuration;
using System.Threading;

namespace Support.config
{
public static class ssConfiguration
{
    private static System.Threading.Timer Tmr;
    private static int i;

    static ssConfiguration()
    {
        Tmr = new Timer(new TimerCallback(TimerProcess));
        // A zero period makes System.Threading.Timer fire only once, and TimerProcess then returns
        // without refreshing.
        Tmr.Change(0, ssToolSettings.ConfigurationRefreshRate);
    }

    private static void TimerProcess(Object state)
    {
        if (ssToolSettings.ConfigurationRefreshRate == 0) return;

        RequestHandling.MapBuilderManagerXYZ.RefreshOptionsFromXML();
    }
    
    /// <summary>
    /// A missing or empty value gives an empty array. Otherwise the value is split on Separator
    /// with empty pieces dropped, so a,,b gives two items.
    /// </summary>
    public static string[] GetOptionStrings(string ConfFile, string Group, string Option, char Separator, string[] Default)
    {
        string s = GetOptionString(ConfFile, Group, Option, "");

        return (string.IsNullOrEmpty(s)) ? ( new string[0]) : s.Split(new char[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Scans the file line by line, skipping blank lines and lines starting with '#'. Options are
    /// matched only after a line equal to Group, unless Group is "Anywhere"; from then on every
    /// later line is searched, even under other group headers. The first line whose first word
    /// equals Option returns the rest of that line trimmed, e.g. "Port 8080" gives 8080; a bare
    /// option gives an empty string. If no line matches, Default is returned.
    /// </summary>
    public static string GetOptionString(string ConfFile, string Group, string Option, string Default)
    {
        string retVal, line;
        string[] parts;
        bool BelowGroup;

        retVal = Default;

        using (StreamReader SR = File.OpenText(ConfFile))
        {
            BelowGroup = (Group == "Anywhere");
            while ((line = SR.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(line)) continue;
                
                line = line.Trim();
                if (line.Length < 1 || line[0] == '#') continue;
                
                if (line == Group)
                {
                    BelowGroup = true;
                    continue;
                }

                if (BelowGroup == false) continue;
                
                parts = line.Trim().Split(' ');

                if (parts[0] == Option)
                {
                    retVal = "";
                    for (int i = 1; i < parts.Length; i++) retVal += " " + parts[i];
                    retVal = retVal.Trim(); 
                    break;
                }
            }
            SR.Close();
        }

        return retVal;
    }

    /// <summary>
    /// Parses with the current culture. A missing option parses Default's own text, and any parse
    /// failure returns Default.
    /// </summary>
    public static double GetOptionDouble(string ConfFile, string Group, string Option, double Default)
    {
        double retVal = Default;
        string s = GetOptionString(ConfFile, Group, Option, retVal.ToString());
        
        try
        {
            retVal = double.Parse(s);
        }
        catch
        {
            retVal = Default;
        }
        
        return retVal;
    }

    public static int GetOptionIntExp(string ConfFile, string Group, string Option)
    {
        string s = GetOptionString(ConfFile, Group, Option, "");
        return Support.sup.Transformations.String2IntExp(s); 
    }

    /// <summary>
    /// Returns null when the key is absent from appSettings.
    /// </summary>
    public static string getStringParameter(string Name)
    {
        return ConfigurationManager.AppSettings[Name];
    }

}
}
