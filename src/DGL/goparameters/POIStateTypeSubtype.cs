namespace DGL.goparameters
{
    /// <summary>
    /// Which POI layers (keys 1..11) a visitor has switched on; all are off until set. Any other
    /// key is off.
    /// </summary>
    public class POIStateTypeSubtype
    {
        const byte KeyCount = 11;

        bool[] On = new bool[KeyCount + 1];

        public POIStateTypeSubtype()
        {
        }

        /// <summary> State[i] != 0 switches key i + 1 on; a null or short array leaves the rest off </summary>
        public POIStateTypeSubtype(byte[] State)
        {
            for (int i = 0; State != null && i < State.Length && i < KeyCount; i++)
                On[i + 1] = State[i] != 0;
        }

        public void setStatus(byte Key, bool Status)
        {
            if (Key >= 1 && Key <= KeyCount) On[Key] = Status;
        }

        public bool getStatus(byte Key)
        {
            return Key >= 1 && Key <= KeyCount && On[Key];
        }

        /// <summary> keys 1..11 as a string of '1' (on) and '0' (off), the form of the pois parameter </summary>
        public string getTypesStatus()
        {
            char[] S = new char[KeyCount];
            for (int i = 0; i < KeyCount; i++) S[i] = On[i + 1] ? '1' : '0';
            return new string(S);
        }
    }
}
