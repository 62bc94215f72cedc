/*
 * Builds a window without showing it: white, 800×500 with a 300×200 minimum, hosting an
 * ObjectExplorerView bound to the given view model. It takes the application's StudioWindow theme
 * when that resource is found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools.ObjectBrowser;

namespace Studio.Helpers;

internal static class ObjectBrowserWindowCreator
{
    internal static Window Create(ObjectExplorerViewModel viewModel, Window? owner = null)
    {
        var view = new ObjectExplorerView
        {
            ViewModel = viewModel,
        };

        var objectBrowserWindow = new Window
        {
            Background = Brushes.White,
            WindowState = WindowState.Normal,
            UseLayoutRounding = true,
            Width = 800,
            Height = 500,
            MinWidth = 300,
            MinHeight = 200,
            Content = view,
            Theme = (ControlTheme?)Application.Current?.FindResource("StudioWindow")
        };

        // Escape closes whichever window raised the event, which is this one.
        objectBrowserWindow.KeyDown += (s, e) =>
        {
            if (e.Key == Key.Escape)
            {
                (s as Window)?.Close();
            }
        };

        // The owner only chooses the start position and is not assigned as Owner here. For
        // CenterOwner to take effect, the caller must set ownership when it shows the window.
        if (owner == null)
        {
            objectBrowserWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        else
        {
            objectBrowserWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        return objectBrowserWindow;
    }
}
