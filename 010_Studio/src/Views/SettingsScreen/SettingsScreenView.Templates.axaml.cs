/*
 * Builds in code the data templates used by the settings screen. There is an icon selector filled
 * from four flag resources, a language row template that pairs an icon with text, and templates
 * that map extension view models to their views. The row template looks up the
 * "LanguageIconTemplateSelector" resource each time a row is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using PluginInstaller.ViewModels;
using Studio.ViewModels.SettingsScreen;

namespace Studio.Views.SettingsScreen
{
	public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
	{
		private LanguageIconTemplateSelector CreateLanguageIconTemplateSelector()
		{
			// If a resource is missing, its property is left null rather than throwing, because
			// casting null succeeds.
			return new LanguageIconTemplateSelector
			{
				RussiaIconTemplate = (IDataTemplate)this.FindResource("IconData.RussiaIconTemplate")!,
				UnitedKingdomIconTemplate = (IDataTemplate)this.FindResource("IconData.UnitedKingdomIconTemplate")!,
				SpainIconTemplate = (IDataTemplate)this.FindResource("IconData.SpainIconTemplate")!,
				BrazilIconTemplate = (IDataTemplate)this.FindResource("IconData.BrazilIconTemplate")!
			};
		}

		private IDataTemplate CreateLanguageItemTemplate()
		{
			return new FuncDataTemplate<object>(
				(_, nameScope) =>
				{
					var iconPresenter = new ContentControl
					{
						Name = "IconPresenter",
						HorizontalAlignment = HorizontalAlignment.Left,
						VerticalAlignment = VerticalAlignment.Center,
						ContentTemplate = (IDataTemplate?)this.FindResource("LanguageIconTemplateSelector")
					};
					// An empty Binding binds to the item itself, so the selector receives the
					// language value.
					iconPresenter.Bind(ContentControl.ContentProperty, new Binding());
					// Registering the name lets code find this presenter through the row's name
					// scope.
					nameScope.Register("IconPresenter", iconPresenter);

					var textBlock = new TextBlock
					{
						Margin = new Thickness(4, 0, 0, 0),
						HorizontalAlignment = HorizontalAlignment.Left,
						VerticalAlignment = VerticalAlignment.Center
					};
					// The same item is displayed as the label text.
					textBlock.Bind(TextBlock.TextProperty, new Binding());

					return new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { iconPresenter, textBlock }
					};
				});
		}

		private static IDataTemplate CreateExtensionTemplate()
		{
			// Each item gets a new view instance.
			return new FuncDataTemplate<ExtensionViewModel>((_, _) => new ExtensionView());
		}

		private static IDataTemplate CreateSeleniumExtensionProviderTemplate()
		{
			return new FuncDataTemplate<SeleniumExtensionProviderViewModel>((_, _) => new SeleniumExtensionView());
		}
	}
}
