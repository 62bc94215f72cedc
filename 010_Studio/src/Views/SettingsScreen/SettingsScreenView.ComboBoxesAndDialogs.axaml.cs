/*
 * Sets up the settings screen's combo boxes and item templates, and answers the folder-picker and
 * language-changed interactions. InitializeComboBoxes fills each combo with its enum's display
 * values and defers template creation until the view joins the logical tree. InitializeTemplates
 * then runs a single time. The interaction handlers show a dialog on the window from GetWindow and
 * hand the result back through the interaction context.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.ReactiveUI;
using VALVINOR.Engine.Enums;
using VALVINOR.Enums;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.Localization;
using Studio.Settings;
using Studio.ViewModels.SettingsScreen;
using UI.Controls;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;

namespace Studio.Views.SettingsScreen;

public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
{
    private void InitializeComboBoxes()
    {
        // Each pair ties a combo box to the enum type whose display values become its items.
        var combos = new[]
        {
            (LanguageComboBox, typeof(Language)),
            (ScriptViewVariantComboBox, typeof(ScriptViewVariant)),
            (LogModeComboBox, typeof(StatusLog)),
            (StringsDisplayModeComboBox, typeof(StringsDisplayMode)),
            (CollapseStudioModeComboBox, typeof(CollapseMode)),
            (PauseOnScriptExceptionModeComboBox, typeof(PauseOnScriptExceptionMode)),
            (PauseOnScriptExceptionHandlingModeComboBox, typeof(PauseOnScriptExceptionHandlingMode)),
            (uploadMasterFormatArchiveCombobox, typeof(UploadMasterFormatArchive)),
            (CommentsDisplayComboBox, typeof(CommentsDisplayMode))
        };
        
        foreach (var (combo, enumType) in combos)
        {
            combo.ItemsSource = EnumHelper.GetDisplayValues(enumType);
        }

        // The factories look up the application's resources, which the view reaches once it is in the tree.
        AttachedToLogicalTree += InitializeTemplates;
    }

    /// <summary>
    /// The templates the markup only holds placeholders for.
    /// </summary>
    private void InitializeTemplates(object? sender, Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        // Unsubscribing first means the templates are built only on the first attachment; later
        // re-attachments would otherwise rebuild and reassign them.
        AttachedToLogicalTree -= InitializeTemplates;
        // Written into the view's own resources, replacing any entry already under this key.
        Resources["LanguageIconTemplateSelector"] = CreateLanguageIconTemplateSelector();
        LanguageComboBox.ItemTemplate = CreateLanguageItemTemplate();
        // The chained assignment gives all three presenters one shared template instance.
        GoogleExtensionPresenter.ContentTemplate = MozillaExtensionPresenter.ContentTemplate =
            YandexExtensionPresenter.ContentTemplate = CreateExtensionTemplate();
        SeleniumExtensionPresenter.ContentTemplate = CreateSeleniumExtensionProviderTemplate();
    }

private async Task HandleSelectDirectoryInteraction(IInteractionContext<Unit, string?> context)
{
    var options = new FolderPickerOpenOptions() { AllowMultiple = false };

    var result = await this.GetWindow().StorageProvider.OpenFolderPickerAsync(options);
    // A cancelled picker yields a null or empty list, giving null output; TryGetLocalPath can also
    // return null for a folder without a local path.
    context.SetOutput(result?.Count > 0 ? result[0].TryGetLocalPath() : null);
}
    
    private IObservable<Unit> HandleShowLanguageChangedInteraction(IInteractionContext<Unit, Unit> context)
    {
        // The button result is discarded; the context receives Unit only after the box closes, and
        // SubscribeOn starts the dialog on the UI thread.
        return Observable
            .FromAsync(() => MessageBoxes.ShowAsync(
                this.GetWindow(),
                Messages.MessageBox_SettingsScreen_LanguageChanged,
                this.GetWindow().Title ?? string.Empty,
                ButtonEnum.Ok,
                Icon.None))
            .SubscribeOn(RxApp.MainThreadScheduler)
            .Select(_ => Unit.Default)
            .Do(context.SetOutput);
    }

    /// <summary>
    /// Shows the same message box as a plain task, without an interaction context, and returns the
    /// button pressed.
    /// </summary>
    private Task<ButtonResult> ShowLanguageChangedMessageAsync()
    {
        return MessageBoxes.ShowAsync(
            this.GetWindow(),
            Messages.MessageBox_SettingsScreen_LanguageChanged,
            this.GetWindow().Title ?? string.Empty,
            ButtonEnum.Ok,
            Icon.None);
    }
}
