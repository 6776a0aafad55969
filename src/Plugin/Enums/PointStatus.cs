namespace Plugin.App.Enums
{
    /// <summary>
    /// Состояние точки на сервере EvoKitchen.
    /// </summary>
    public enum PointStatus
    {
        /// <summary>
        /// First member, so it is the enum's default value.
        /// </summary>
        Unconfigured,
        Normal,
        Stopped,
        Boosted
    }
}
