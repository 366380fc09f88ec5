/*
 * Holds on/off switches for eight map layers and stores them in a binary stream. The reading
 * constructor and Save use the same field order, one boolean per layer, so a saved state reads
 * back unchanged.
 */
namespace Support.bll
{
    using System.IO;


    public struct LayersState
    {
        public bool IsAccomodationOn;
        public bool IsEatingOutOn;
        public bool IsTransportOn;
        public bool IsAttractionsOn;
        public bool IsEntertainmentOn;
        public bool IsShoppingOn;
        public bool IsServicesOn;
        public bool IsReligionOn;

        /// <summary>
        /// The integer argument is never read; calling this overload sets every layer on.
        /// </summary>
        public LayersState(int i)
        {
            IsAccomodationOn = true;
            IsEatingOutOn = true;
            IsTransportOn = true;
            IsAttractionsOn = true;
            IsEntertainmentOn = true;
            IsShoppingOn = true;
            IsServicesOn = true;
            IsReligionOn = true;
        }

        /// <summary>
        /// Reads the flags in exactly the order Save writes them, so reordering either side breaks
        /// existing stored data.
        /// </summary>
        public LayersState(BinaryReader br)
        {
            IsAccomodationOn = br.ReadBoolean();
            IsEatingOutOn = br.ReadBoolean();
            IsTransportOn = br.ReadBoolean();
            IsAttractionsOn = br.ReadBoolean();
            IsEntertainmentOn = br.ReadBoolean();
            IsShoppingOn = br.ReadBoolean();
            IsServicesOn = br.ReadBoolean();
            IsReligionOn = br.ReadBoolean();
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(IsAccomodationOn);
            bw.Write(IsEatingOutOn);
            bw.Write(IsTransportOn);
            bw.Write(IsAttractionsOn);
            bw.Write(IsEntertainmentOn);
            bw.Write(IsShoppingOn);
            bw.Write(IsServicesOn);
            bw.Write(IsReligionOn);
        }
    }
}
