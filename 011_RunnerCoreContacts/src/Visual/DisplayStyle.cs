namespace Runner.Core.Contacts.Visual
{
    /// <summary>
    /// How a contact is shown: its name and its avatar (a picture file, or letters on a background colour).
    /// </summary>
    public class DisplayStyle
    {
        public string DisplayName { get; set; }

        public string IconPath { get; set; }

        public string IconLetters { get; set; }

        /// <summary>
        /// A colour as <see cref="SixLabors.ImageSharp.Color"/> writes it (hex RRGGBBAA); a random palette colour
        /// at first.
        /// </summary>
        public string IconBackground { get; set; } = IconHelper.GetColor();
    }
}
