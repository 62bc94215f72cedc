/*
 * Settings for a message box: button visibility and a timeout value.
 */
namespace Runner.Core.Models.Connections
{
    public class MessageBoxModel
    {
        public bool IsVisibleMessageBoxButton { get; set; }
        public int Timeout { get; set; }
    }
}
