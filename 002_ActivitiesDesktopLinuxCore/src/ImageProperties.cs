namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// The properties of org.a11y.atspi.Image, as read by Image.GetPropertiesAsync.
    /// </summary>
    internal record ImageProperties
    {
        public string ImageDescription { get; set; }
        public string ImageLocale { get; set; }
    }
}
