/*
 * Dock document that holds an arbitrary Tag as a styled property and turns a close request into a
 * Closed event.
 */
using Avalonia;
using Dock.Model.Avalonia.Controls;
using System;

namespace Studio.Controls
{
    public class StudioDockDocument : Document
    {
        #region Variables

        public static readonly StyledProperty<object> TagProperty =
            AvaloniaProperty.Register<StudioDockDocument, object>(nameof(Tag));

        #endregion

        #region Events

        public event EventHandler Closed;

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

        #region Functions

        /// <summary>
        /// Raises Closed for any listeners, then returns false, the value through which Dock's
        /// OnClose declines the close itself.
        /// </summary>
        public override bool OnClose()
        {
            this.Closed?.Invoke(this, EventArgs.Empty);
            return false;
        }

        #endregion
    }
}
