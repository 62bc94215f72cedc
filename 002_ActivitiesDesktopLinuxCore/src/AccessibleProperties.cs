using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// The properties of org.a11y.atspi.Accessible, as read by Accessible.GetPropertiesAsync; a
    /// property the reply leaves out keeps its default.
    /// </summary>
    internal record AccessibleProperties
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public (string, ObjectPath) Parent { get; set; }
        public int ChildCount { get; set; }
        public string Locale { get; set; }
        public string AccessibleId { get; set; }
        public string HelpText { get; set; }
    }
}
