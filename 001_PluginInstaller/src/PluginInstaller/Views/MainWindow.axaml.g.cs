#pragma warning disable 1591

namespace PluginInstaller.Views {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Styling;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.Templates;
    using PluginInstaller.Controls;
    using System.Reactive.Disposables;
    using ReactiveUI;
    using PluginInstaller.ViewModels;
    
    
    public class MainWindow : Avalonia.ReactiveUI.ReactiveWindow<PluginInstaller.ViewModels.MainWindowViewModel> {
        
        internal PluginInstaller.Controls.BusyIndicator busyIndicator;
        
        internal Avalonia.Controls.Presenters.ContentPresenter GoogleExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter MozillaExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter YandexExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter JavaExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumChromeExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumFirefoxExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumYandexExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumEdgeChromiunExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumEdgeExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumInternetExplorerExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter SeleniumOperaExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter RemoteDesktopExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter CitrixWorkspaceExtensionPresenter;
        
        internal Avalonia.Controls.Presenters.ContentPresenter CitrixRemoteExecutorExtensionPresenter;
        
        public MainWindow() {
            this.InitializeComponent(true);
            this.WhenActivated(disposableRegistration => {
                this.ExtensionPresenterBinding(disposableRegistration);
                this.ExtensionPresenterVisibleBinding(disposableRegistration);
                this.OneWayBind(ViewModel, vm => vm.IsInstalling, v => v.busyIndicator.IsBusy).DisposeWith(disposableRegistration);
            });
        }

        private void ExtensionPresenterBinding(CompositeDisposable d)
        {
            this.OneWayBind(ViewModel, vm => vm.GoogleChromeExtensionVM, v => v.GoogleExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.MozillaFirefoxExtensionVM, v => v.MozillaExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.YandexBrowserExtensionVM, v => v.YandexExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.JavaExtensionVM, v => v.JavaExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumGoogleChromeExtensionVM, v => v.SeleniumChromeExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumMozillaFirefoxExtensionVM, v => v.SeleniumFirefoxExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumYandexExtensionVM, v => v.SeleniumYandexExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumEdgeChromiunExtensionVM, v => v.SeleniumEdgeChromiunExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumEdgeExtensionVM, v => v.SeleniumEdgeExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumInternetExplorerExtensionVM, v => v.SeleniumInternetExplorerExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumOperaExtensionVM, v => v.SeleniumOperaExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.WindowsRdpExtensionVM, v => v.RemoteDesktopExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CitrixExtensionVM, v => v.CitrixWorkspaceExtensionPresenter.Content).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CitrixRemoteExecutorExtensionVM, v => v.CitrixRemoteExecutorExtensionPresenter.Content).DisposeWith(d);
        }

        private void ExtensionPresenterVisibleBinding(CompositeDisposable d)
        {
            this.OneWayBind(ViewModel, vm => vm.GoogleChromeExtensionVM, v => v.GoogleExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.MozillaFirefoxExtensionVM, v => v.MozillaExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.YandexBrowserExtensionVM, v => v.YandexExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.JavaExtensionVM, v => v.JavaExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumGoogleChromeExtensionVM, v => v.SeleniumChromeExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumMozillaFirefoxExtensionVM, v => v.SeleniumFirefoxExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumYandexExtensionVM, v => v.SeleniumYandexExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumEdgeChromiunExtensionVM, v => v.SeleniumEdgeChromiunExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumEdgeExtensionVM, v => v.SeleniumEdgeExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumInternetExplorerExtensionVM, v => v.SeleniumInternetExplorerExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SeleniumOperaExtensionVM, v => v.SeleniumOperaExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.WindowsRdpExtensionVM, v => v.RemoteDesktopExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CitrixExtensionVM, v => v.CitrixWorkspaceExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CitrixRemoteExecutorExtensionVM, v => v.CitrixRemoteExecutorExtensionPresenter.IsVisible, (extensionVm) => extensionVm.ExtensionProvider != null).DisposeWith(d);
        }
        
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml)
            {
            AvaloniaXamlLoader.Load(this);
}
            this.busyIndicator = this.FindControl<PluginInstaller.Controls.BusyIndicator>("busyIndicator");
            this.GoogleExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("GoogleExtensionPresenter");
            this.MozillaExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("MozillaExtensionPresenter");
            this.YandexExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("YandexExtensionPresenter");
            this.JavaExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("JavaExtensionPresenter");
            this.SeleniumChromeExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumChromeExtensionPresenter");
            this.SeleniumFirefoxExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumFirefoxExtensionPresenter");
            this.SeleniumYandexExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumYandexExtensionPresenter");
            this.SeleniumEdgeChromiunExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumEdgeChromiunExtensionPresenter");
            this.SeleniumEdgeExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumEdgeExtensionPresenter");
            this.SeleniumInternetExplorerExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumInternetExplorerExtensionPresenter");
            this.SeleniumOperaExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("SeleniumOperaExtensionPresenter");
            this.RemoteDesktopExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("RemoteDesktopExtensionPresenter");
            this.CitrixWorkspaceExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("CitrixWorkspaceExtensionPresenter");
            this.CitrixRemoteExecutorExtensionPresenter = this.FindControl<Avalonia.Controls.Presenters.ContentPresenter>("CitrixRemoteExecutorExtensionPresenter");
        }
    }
}

#pragma warning restore 1591
