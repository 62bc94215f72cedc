// Stand-in for MessageBox.Avalonia (served only for Avalonia 12): MessageBoxManager.GetMessageBoxStandard and
// the three ways the callers show the box, on Avalonia 11.
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static MessageBoxStandard GetMessageBoxStandard(string title, string text, ButtonEnum @enum = ButtonEnum.Ok,
            Icon icon = Icon.None, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
        {
            return new MessageBoxStandard(title, text, @enum, icon, windowStartupLocation);
        }
    }

    /// <summary>
    /// A message box with a caption, a text, an optional icon and a row of buttons; each Show method
    /// completes with the button it was closed with.
    /// </summary>
    public sealed class MessageBoxStandard
    {
        private readonly string _title;
        private readonly string _text;
        private readonly ButtonEnum _buttons;
        private readonly Icon _icon;
        private readonly WindowStartupLocation _location;

        internal MessageBoxStandard(string title, string text, ButtonEnum buttons, Icon icon, WindowStartupLocation location)
        {
            _title = title;
            _text = text;
            _buttons = buttons;
            _icon = icon;
            _location = location;
        }

        /// <summary>
        /// A dialog of the desktop main window while that is shown, otherwise a window of its own.
        /// </summary>
        public Task<ButtonResult> ShowAsync()
        {
            var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            return mainWindow is { IsVisible: true } ? ShowWindowDialogAsync(mainWindow) : Show(null, false);
        }

        /// <summary>
        /// Modal to the owner; without an owner a window of its own.
        /// </summary>
        public Task<ButtonResult> ShowWindowDialogAsync(Window? owner) => Show(owner, true);

        /// <summary>
        /// Over the owner and owned by it, but not modal.
        /// </summary>
        public Task<ButtonResult> ShowAsPopupAsync(Window? owner) => Show(owner, false);

        private Task<ButtonResult> Show(Window? owner, bool modal)
        {
            var result = ButtonResult.None;
            var window = new Window
            {
                Title = _title,
                CanResize = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : _location
            };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
            buttons.Children.AddRange(ButtonDefinition.For(_buttons).Select(definition =>
            {
                var button = new Button { Content = definition.Name, MinWidth = 70, HorizontalContentAlignment = HorizontalAlignment.Center };
                button.Click += (_, _) =>
                {
                    result = definition.Result;
                    window.Close();
                };
                return button;
            }));

            var body = new DockPanel { Margin = new Thickness(16), MinWidth = 260, MaxWidth = 560 };
            DockPanel.SetDock(buttons, Dock.Bottom);
            body.Children.Add(buttons);
            if (_icon != Icon.None)
            {
                // No icon files: a coloured round mark, red for an error, orange for a warning.
                var mark = new Border
                {
                    Width = 32, Height = 32, CornerRadius = new CornerRadius(16), Margin = new Thickness(0, 0, 12, 12),
                    VerticalAlignment = VerticalAlignment.Top,
                    Background = _icon == Icon.Error ? Brushes.Firebrick : Brushes.DarkOrange,
                    Child = new TextBlock { Text = "!", Foreground = Brushes.White, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                };
                DockPanel.SetDock(mark, Dock.Left);
                body.Children.Add(mark);
            }
            body.Children.Add(new SelectableTextBlock { Text = _text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            window.Content = body;

            var closed = new TaskCompletionSource<ButtonResult>();
            window.Closed += (_, _) => closed.TrySetResult(result);
            if (owner is null)
                window.Show();
            else if (modal)
                window.ShowDialog(owner);
            else
                window.Show(owner);
            return closed.Task;
        }
    }
}
