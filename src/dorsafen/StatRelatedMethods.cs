namespace dorsafen
{
    /// <summary>
    /// Tags passed to WebCoordinator.StartWebRequest by the picture handlers.
    /// </summary>
    public static class StatRelatedMethods
    {
        public const int BaseMapCaptcha = 2;
        public const int BaseMapBoth = 3;
    }
}
