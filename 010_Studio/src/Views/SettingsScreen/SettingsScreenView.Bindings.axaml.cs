/*
 * Wires each control of the settings screen to its view model property once the view is activated.
 * Enum settings appear in combo boxes as display strings and are converted both ways, while
 * whole-number settings pass through decimal for the up-down controls. Further one-way bindings
 * enable, disable or hide controls depending on other settings. Commands and interactions connect
 * the close and directory buttons, the language change notice and the directory picker. Every
 * binding is added to the activation disposable, so all of them are released together when the
 * view deactivates.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using VALVINOR.Enums;
using ReactiveUI;
using Studio.Settings;
using Studio.ViewModels.SettingsScreen;
using UI.Extensions;
#pragma warning disable CS0169

namespace Studio.Views.SettingsScreen
{
    public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
    {
        /// <summary>
        /// The component and combo boxes are set up before WhenActivated registers its callback, so
        /// the named controls the bindings reach for already exist when activation runs.
        /// </summary>
        public SettingsScreenView()
        {
            InitializeComponent();
            InitializeComboBoxes();
            // The callback runs on each activation and receives a disposable that is disposed on
            // deactivation; because every binding calls DisposeWith(d), a later activation builds
            // fresh bindings instead of stacking them on old ones.
            this.WhenActivated(d =>
            {
                // Combo box items are strings, so the enum goes out through GetDisplayValue and
                // the selected string is cast back and turned into the enum by
                // ConvertFromDisplayValue; the same pattern repeats for the other enum combo boxes
                // below.
                this.Bind(ViewModel,
                        vm => vm.Language,
                        v => v.LanguageComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<Language>()
                    )
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.StatusLog,
                        v => v.LogModeComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<StatusLog>()
                    )
                    .DisposeWith(d);
                // Only the "on" radio button is bound; the view model property follows its
                // IsChecked state.
                this.Bind(ViewModel,
                        vm => vm.EnableAutoSave,
                        v => v.AutoSaveOnRadioButton.IsChecked)
                    .DisposeWith(d);
                // The interval field is editable only while auto save is enabled.
                this.OneWayBind(ViewModel,
                        vm => vm.EnableAutoSave,
                        v => v.AutoSaveIntegerUpDown.IsEnabled)
                    .DisposeWith(d);
                // The up-down control takes a decimal value, while the view model keeps an int.
                // Convert.ToInt32 rounds a fractional value to the nearest whole number, with
                // halves going to even, so 2.5 gives 2 and 3.5 gives 4.
                this.Bind(ViewModel,
                        vm => vm.AutoSaveIntervalSeconds,
                        v => v.AutoSaveIntegerUpDown.Value,
                        interval => Convert.ToDecimal(interval),
                        value => Convert.ToInt32(value)
                    )
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.EnableAutoProjectAnalysis,
                        v => v.AutoProjectAnalysisCheckBox.IsChecked)
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.ScriptViewVariant,
                        v => v.ScriptViewVariantComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<ScriptViewVariant>()
                    )
                    .DisposeWith(d);
                // The strings display panel is visible only when the script view variant is
                // Strings and is hidden for every other variant.
                this.OneWayBind(ViewModel, vm => vm.ScriptViewVariant,
                        v => v.StringsDisplayModeStackPanel.IsVisible,
                        mode => mode == ScriptViewVariant.Strings)
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.StringsDisplayMode,
                        v => v.StringsDisplayModeComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<StringsDisplayMode>()
                    )
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.CollapseMode,
                        v => v.CollapseStudioModeComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<CollapseMode>()
                    )
                    .DisposeWith(d);
                // A check box stands in for a two-value enum: OnNewDebug shows as checked and any
                // other mode as unchecked. In the other direction, checked writes OnNewDebug and
                // unchecked writes Disabled.
                this.Bind(ViewModel, vm => vm.LogClearingMode,
                        v => v.LogClearingModeCheckBox.IsChecked,
                        mode => mode == LogClearingMode.OnNewDebug,
                        isChecked => isChecked!.Value ? LogClearingMode.OnNewDebug : LogClearingMode.Disabled)
                    .DisposeWith(d);
                // These two engine enums are written with their full namespace, the only ones here
                // that are not taken from the imported namespaces.
                this.Bind(ViewModel,
                        vm => vm.PauseOnScriptException,
                        v => v.PauseOnScriptExceptionModeComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<VALVINOR.Engine.Enums.PauseOnScriptExceptionMode>()
                    )
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.PauseOnScriptExceptionHandlingMode,
                        v => v.PauseOnScriptExceptionHandlingModeComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o)
                            .ConvertFromDisplayValue<VALVINOR.Engine.Enums.PauseOnScriptExceptionHandlingMode>()
                    )
                    .DisposeWith(d);
                // The handling mode matters only when pausing is on, so its combo box is disabled
                // exactly while the pause mode is Disabled.
                this.OneWayBind(ViewModel,
                        vm => vm.PauseOnScriptException,
                        v => v.PauseOnScriptExceptionHandlingModeComboBox.IsEnabled,
                        mode => mode != VALVINOR.Engine.Enums.PauseOnScriptExceptionMode.Disabled)
                    .DisposeWith(d);
                this.Bind(ViewModel,
                        vm => vm.UploadMasterFormatArchive,
                        v => v.uploadMasterFormatArchiveCombobox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string)o).ConvertFromDisplayValue<UploadMasterFormatArchive>())
                    .DisposeWith(d);
                // Highlighting during debug is toggled by a check box, and the milliseconds field
                // below is enabled only while it is checked.
                this.Bind(ViewModel,
                        vm => vm.EnableHighliteOnDebug,
                        v => v.highliteOnDebugCheckBox.IsChecked)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel,
                        vm => vm.EnableHighliteOnDebug,
                        v => v.highlitingMilleconds.IsEnabled)
                    .DisposeWith(d);

                // Same decimal to int conversion as the auto save interval, with the same rounding
                // of fractional input.
                this.Bind(ViewModel,
                        vm => vm.HighlitingMilleconds,
                        v => v.highlitingMilleconds.Value,
                        vmValue => Convert.ToDecimal(vmValue),
                        value => Convert.ToInt32(value)
                        )
                    .DisposeWith(d);

                // Each browser and Selenium extension view model is placed as the content of its
                // own presenter, and this is a one-way binding, so the view never writes the
                // content back.
                this.OneWayBind(ViewModel, 
                        vm => vm.GoogleChromeExtensionVM, 
                        v => v.GoogleExtensionPresenter.Content)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, 
                        vm => vm.MozillaFirefoxExtensionVM, 
                        v => v.MozillaExtensionPresenter.Content)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, 
                        vm => vm.YandexBrowserExtensionVM, 
                        v => v.YandexExtensionPresenter.Content)
                    .DisposeWith(d);
                
                this.OneWayBind(ViewModel, 
                        vm => vm.SeleniumExtensionVM, 
                        v => v.SeleniumExtensionPresenter.Content)
                    .DisposeWith(d);

                // Comments mode uses the same string conversion as the other enum combo boxes.
                this.Bind(ViewModel,
                        vm => vm.CommentsDisplayMode,
                        v => v.CommentsDisplayComboBox.SelectedItem,
                        e => e.GetDisplayValue(),
                        o => ((string) o).ConvertFromDisplayValue<CommentsDisplayMode>()
                        )
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.CommentsHeight,
                        v => v.CommentsHeightIntegerUpDown.Value,
                        interval => Convert.ToDecimal(interval),
                        value => Convert.ToInt32(value)
                        )
                    .DisposeWith(d);

                // Enabling the height field depends on two settings at once, so WhenAnyValue
                // combines them instead of a single OneWayBind. Custom comments with strings mode
                // UnfoldNewSections gives false, and Custom with any other strings mode gives
                // true.
                this.WhenAnyValue(v => v.ViewModel.CommentsDisplayMode,
                        v => v.ViewModel.StringsDisplayMode,
                        (commentsMode, stringsMode) => commentsMode == CommentsDisplayMode.Custom
                                                       && stringsMode != StringsDisplayMode.UnfoldNewSections)
                    .BindTo(this, v => v.CommentsHeightIntegerUpDown.IsEnabled)
                    .DisposeWith(d);
                
                // In UnfoldNewSections strings mode the comments combo box is disabled, and the
                // height field above is then disabled as well.
                this.OneWayBind(ViewModel, vm => vm.StringsDisplayMode,
                        v => v.CommentsDisplayComboBox.IsEnabled,
                        mode => mode != StringsDisplayMode.UnfoldNewSections)
                    .DisposeWith(d);

                // Both close buttons run the same command, so either one returns to the previous
                // screen.
                this.BindCommand(ViewModel,
                        vm => vm.ReturnToPreviousScreen,
                        v => v.TopCloseButton)
                    .DisposeWith(d);
                
                this.BindCommand(ViewModel,
                        vm => vm.ReturnToPreviousScreen,
                        v => v.BottomCloseButton)
                    .DisposeWith(d);

                // A message box tells the user that the language applies at the next start.
                this.BindInteraction(ViewModel,
                        vm => vm.NotifyAboutLanguageChanges,
                        HandleShowLanguageChangedInteraction)
                    .DisposeWith(d);
                
                // The view model asks the view to open a directory picker through this
                // interaction, and the handler supplies the answer back to it.
                this.BindInteraction(ViewModel,
                        vm => vm.ShowSelectDirectoryDialogInteraction,
                        HandleSelectDirectoryInteraction)
                    .DisposeWith(d);

                // Each directory button starts its own command; these commands are presumably the
                // source of the directory picker interaction above.
                this.BindCommand(ViewModel,
                        vm => vm.SelectScriptDirectoryCommand,
                        v => v.selectScriptDirectoryButton)
                    .DisposeWith(d);
                
                this.BindCommand(ViewModel,
                        vm => vm.SelectProjectDirectoryCommand,
                        v => v.selectProjectDirectoryButton)
                    .DisposeWith(d);
                
                // The path text boxes are two-way bound, so a typed path reaches the view model
                // and a path set by the view model appears in the box.
                this.Bind(ViewModel,
                        vm => vm.ScriptDefaultDirectoryPath,
                        v => v.scriptDirectoryPathTextBox.Text)
                    .DisposeWith(d);
                
                this.Bind(ViewModel,
                        vm => vm.ProjectDefaultDirectoryPath,
                        v => v.projectDirectoryPathTextBox.Text)
                    .DisposeWith(d);
            });
        }
    }
}
