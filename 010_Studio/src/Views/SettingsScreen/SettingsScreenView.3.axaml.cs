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
        // Each combo box is paired with the enum whose display values fill it, so the item order
        // follows that enum type.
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
    }

private async Task HandleSelectDirectoryInteraction(InteractionContext<Unit, string?> context)
{
    var options = new FolderPickerOpenOptions() { AllowMultiple = false };

    var result = await this.GetWindow().StorageProvider.OpenFolderPickerAsync(options);
    // The picker allows one folder. A cancelled picker, an empty result, or a folder without a
    // local path all yield null.
    string? handlePath = result?.Count > 0
        ? result[0].TryGetLocalPath()
        : null;
        
    context.SetOutput(handlePath);
}
    
    /// <summary>
    /// With no name scope, every lookup leaves its field null rather than throwing.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        TopCloseButton = this.FindNameScope()?.Find<EvvivioUiKitButton>("TopCloseButton");
        GoogleExtensionPresenter = this.FindNameScope()?.Find<ContentPresenter>("GoogleExtensionPresenter");
        MozillaExtensionPresenter = this.FindNameScope()?.Find<ContentPresenter>("MozillaExtensionPresenter");
        YandexExtensionPresenter = this.FindNameScope()?.Find<ContentPresenter>("YandexExtensionPresenter");
        SeleniumExtensionPresenter = this.FindNameScope()?.Find<ContentPresenter>("SeleniumExtensionPresenter");
        LanguageComboBox = this.FindNameScope()?.Find<ComboBox>("LanguageComboBox");
        AutoSaveOnRadioButton = this.FindNameScope()?.Find<CheckBox>("AutoSaveOnRadioButton");
        AutoSaveIntegerUpDown = this.FindNameScope()?.Find<NumericUpDown>("AutoSaveIntegerUpDown");
        AutoProjectAnalysisCheckBox = this.FindNameScope()?.Find<CheckBox>("AutoProjectAnalysisCheckBox");
        ScriptViewVariantComboBox = this.FindNameScope()?.Find<ComboBox>("ScriptViewVariantComboBox");
        CommentsDisplayComboBox = this.FindNameScope()?.Find<ComboBox>("CommentsDisplayComboBox");
        StringsDisplayModeStackPanel = this.FindNameScope()?.Find<StackPanel>("StringsDisplayModeStackPanel");
        StringsDisplayModeComboBox = this.FindNameScope()?.Find<ComboBox>("StringsDisplayModeComboBox");
        CommentsHeightIntegerUpDown = this.FindNameScope()?.Find<NumericUpDown>("CommentsHeightIntegerUpDown");
        LogModeComboBox = this.FindNameScope()?.Find<ComboBox>("LogModeComboBox");
        LogClearingModeCheckBox = this.FindNameScope()?.Find<CheckBox>("LogClearingModeCheckBox");
        highileOnDebugStackPanel = this.FindNameScope()?.Find<StackPanel>("highileOnDebugStackPanel");
        highliteOnDebugCheckBox = this.FindNameScope()?.Find<CheckBox>("highliteOnDebugCheckBox");
        highlitingMilleconds = this.FindNameScope()?.Find<NumericUpDown>("highlitingMilleconds");
        CollapseStudioModeComboBox = this.FindNameScope()?.Find<ComboBox>("CollapseStudioModeComboBox");
        PauseOnScriptExceptionModeComboBox = this.FindNameScope()?.Find<ComboBox>("PauseOnScriptExceptionModeComboBox");
        PauseOnScriptExceptionHandlingModePanel = this.FindNameScope()?.Find<StackPanel>("PauseOnScriptExceptionHandlingModePanel");
        PauseOnScriptExceptionHandlingModeComboBox = this.FindNameScope()?.Find<ComboBox>("PauseOnScriptExceptionHandlingModeComboBox");
        formatMasterUploadArhivePanel = this.FindNameScope()?.Find<StackPanel>("formatMasterUploadArhivePanel");
        uploadMasterFormatArchiveCombobox = this.FindNameScope()?.Find<ComboBox>("uploadMasterFormatArchiveCombobox");
        scriptDirectoryPathTextBox = this.FindNameScope()?.Find<TextBox>("scriptDirectoryPathTextBox");
        selectScriptDirectoryButton = this.FindNameScope()?.Find<Button>("selectScriptDirectoryButton");
        projectDirectoryPathTextBox = this.FindNameScope()?.Find<TextBox>("projectDirectoryPathTextBox");
        selectProjectDirectoryButton = this.FindNameScope()?.Find<Button>("selectProjectDirectoryButton");
        BottomCloseButton = this.FindNameScope()?.Find<EvvivioUiKitButton>("BottomCloseButton");
    }

    /// <summary>
    /// The output is set only after the message box closes, so whoever raised the interaction waits
    /// until the user confirms.
    /// </summary>
    private IObservable<Unit> HandleShowLanguageChangedInteraction(InteractionContext<Unit, Unit> context)
    {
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
