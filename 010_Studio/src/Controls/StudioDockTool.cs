/*
 * Dock tool pane that adds a Tag styled property for attaching arbitrary data, stored through the
 * property system like the document's Tag.
 */
using Avalonia;
using Dock.Model.Avalonia.Controls;

namespace Studio.Controls
{
    public class StudioDockTool : Tool
    {
        #region Variables

        public static readonly StyledProperty<object> TagProperty =
            AvaloniaProperty.Register<StudioDockTool, object> (nameof(Tag));


        #endregion

        #region Properties
        public object Tag
        {
            get
            {
                return GetValue(TagProperty);
            }
            set
            {
                SetValue(TagProperty, value);
            }
        }
        #endregion
    }
}
