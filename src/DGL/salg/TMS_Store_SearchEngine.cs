namespace DGL.salg
{
    /// <summary>
    /// The map's text search; for now it only keeps the synonyms file WebCoordinator names.
    /// </summary>
    public class TMS_Store_SearchEngine
    {
        public string Synonyms_FileName;
    }
}
