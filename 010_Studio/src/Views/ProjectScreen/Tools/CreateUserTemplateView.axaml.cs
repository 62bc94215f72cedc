/*
 * A dialog window that collects the settings for a new user template: name, description, version,
 * extra files, save location and flags. It sends each control's value to and from the view model
 * and closes itself with a bool result. InitializeComponent finds the controls by name, and the
 * constructor fills the save-place list. All bindings are set up on activation and disposed on
 * deactivation. The name, the extra file paths and the version are checked as they change, and the
 * results are shown as error texts or colours. The window also handles two view model
 * interactions: a multi-select file picker and a yes/no overwrite confirmation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using VALVINOR.Enums;
using BR.Master.Templates;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using MsBox.Avalonia.Enums;
using EVVIVIO.FeatureFlags;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Tools
{
    [Feature(CodeContractor.FeatureManagement.Features.DevDevelopmentModeFlag, false)]
    public class CreateUserTemplateView : ReactiveWindow<CreateUserTemplateViewModel>
    {
        /// <summary>
        /// InitializeComponent fills each control field by looking up its name, so a field stays
        /// null if the loaded markup has no element with that name.
        /// </summary>
        internal Button loadTemplates;
        internal TextBlock nameTextBlockError;
        internal AutoCompleteBox nameTextBox;
        internal TextBox descriptionTextBox;
        internal TextBox versionTextBox;
        internal TextBlock addScriptTextBlockError;
        internal TextBlock fileTextBlockError;
        internal TextBlock fileLabel;
        internal Grid otherFilesChoose;
        internal TextBox otherFileTemplate;
        internal Button selectFileButton;
        internal CheckBox isScriptCheckBox;
        internal ComboBox savePlaceComboBox;
        internal CheckBox isActual;
        internal Button applyButton;
        internal Button cancelButton;

        /// <summary>
        /// Background used while the version is flagged incorrect; it is created once and reused on
        /// every change.
        /// </summary>
        private readonly Brush _incorrectVersionBrush = new SolidColorBrush(Color.FromRgb(255, 238, 238), 1);

        public CreateUserTemplateView()
        {
            // Must run first, because the next lines use savePlaceComboBox, which is only assigned
            // here.
            InitializeComponent();
            // The items are display strings of the enum, selected at index 0 before any view model
            // exists; the SavePlaceSource subscription below replaces them later.
            savePlaceComboBox.ItemsSource = EnumHelper.GetDisplayValues(typeof(SavePlaceUserTemplate));
            savePlaceComboBox.SelectedIndex = 0;

            // Every subscription is added to d, so all of them are disposed together when the
            // window is deactivated.
            this.WhenActivated(
                d =>
                {
                    // The script checkbox appears only when a project is present; the extra-files
                    // area and its label appear only for script templates.
                    this.OneWayBind(ViewModel, vm => vm.HaveProject, v => v.isScriptCheckBox.IsVisible).DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.IsScriptTemplate, v => v.otherFilesChoose.IsVisible).DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.IsScriptTemplate, v => v.fileLabel.IsVisible).DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.TextErrorInvalidChartsPath, v => v.nameTextBlockError.Text)
                        .DisposeWith(d);
                    // The error text is visible exactly when IsNameCorrect is false.
                    this.OneWayBind(ViewModel, vm => vm.IsNameCorrect, v => v.nameTextBlockError.IsVisible, nameCorrect => !nameCorrect)
                        .DisposeWith(d);

                    // The name is checked 300 ms after the last edit, on the UI thread, against
                    // the latest invalid character set. Empty names are skipped, so IsNameCorrect
                    // keeps its previous value. For example, if the set contains '/', the name
                    // "a/b" gives IndexOfAny 1, so IsNameCorrect becomes false.
                    this.WhenAnyValue(v => v.ViewModel!.Name)
                        .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
                        .Where(x => !string.IsNullOrEmpty(x))
                        .WithLatestFrom(
                            this.WhenAnyValue(v => v.ViewModel!.InvalidChartsPath),
                            (name, invalidChars) => name.IndexOfAny(invalidChars) == -1)
                            .BindTo(this, v => v.ViewModel!.IsNameCorrect)
                            .DisposeWith(d);

                    this.Bind(ViewModel, vm => vm.IsScriptTemplate, v => v.isScriptCheckBox.IsChecked).DisposeWith(d);
                    this.Bind(ViewModel, vm => vm.Description, v => v.descriptionTextBox.Text).DisposeWith(d);

                    // The suggestion list is rebuilt whenever either master template list changes,
                    // using the script list or the project list according to IsScriptTemplate.
                    Observable.Merge(
                            this.WhenAnyValue(v => v.ViewModel!.UserScriptTemplateFromMaster),
                            this.WhenAnyValue(v => v.ViewModel!.UserProjectTemplateFromMaster))
                        .Subscribe(_ =>
                        {
                            if (ViewModel != null)
                            {
                                nameTextBox.ItemsSource = ViewModel.IsScriptTemplate
                                    ? ViewModel.UserScriptTemplateFromMaster
                                    : ViewModel.UserProjectTemplateFromMaster;
                            }
                        })
                        .DisposeWith(d);
                    // Toggling the checkbox also swaps the suggestions, reading the checkbox
                    // itself; an unchecked or null state selects the project list.
                    this.WhenAnyValue(x => x.isScriptCheckBox.IsChecked)
                        .Subscribe(x => nameTextBox.ItemsSource =
                            x is true ? ViewModel!.UserScriptTemplateFromMaster : ViewModel!.UserProjectTemplateFromMaster)
                        .DisposeWith(d);
                    this.Bind(ViewModel, vm => vm.Name, v => v.nameTextBox.Text).DisposeWith(d);
                    this.Bind(ViewModel, vm => vm.Version, v => v.versionTextBox.Text).DisposeWith(d);
                    // Each path is shown on its own line, with a comma before every line break.
                    // For example, ["a","b"] is shown as "a," then "b". Text is split back on
                    // comma plus newline with entries trimmed, and null text gives a null
                    // collection.
                    this.Bind(ViewModel, vm => vm.OtherFilePaths, v => v.otherFileTemplate.Text,
                            collectionString => collectionString != null
                                ? string.Join(string.Concat(",", Environment.NewLine), collectionString)
                                : string.Empty,
                            filePathsAsstring => filePathsAsstring?.Split(string.Concat(",", Environment.NewLine),
                                StringSplitOptions.TrimEntries))
                        .DisposeWith(d);
                    // The combo holds display strings, so the enum is converted to its display
                    // value and back; the selected item is cast to string.
                    this.Bind(
                            ViewModel,
                            vm => vm.PlaceToSave,
                            v => v.savePlaceComboBox.SelectedItem,
                            (e) => EnumHelper.GetDisplayValue(e),
                            (o) => EnumHelper.ConvertFromDisplayValue<SavePlaceUserTemplate>((string)o))
                        .DisposeWith(d);
                    this.Bind(ViewModel, vm => vm.IsActual, v => v.isActual.IsChecked).DisposeWith(d);

                    // Paths that are non-empty but do not exist on disk. Replay(1).RefCount shares
                    // one source among the three subscribers below and gives late subscribers the
                    // last value. The Where is lazy, so File.Exists runs again each time a
                    // subscriber enumerates it.
                    var nonExisting = this.WhenAnyValue(v => v.ViewModel!.OtherFilePaths)
                        .Select(paths => paths?.Where(path => !string.IsNullOrEmpty(path) && !File.Exists(path)))
                        .Replay(1)
                        .RefCount();
                    nonExisting
                        .Select(paths => paths?.Any() == true)
                        .BindTo(this, v => v.fileTextBlockError.IsVisible)
                        .DisposeWith(d);
                    // Lists the missing paths joined by ", "; a null collection produces the
                    // message with an empty list.
                    nonExisting
                        .Select(paths => string.Format(Messages.UserTemplate_Error_FilesNotFound, string.Join(", ", paths ?? Enumerable.Empty<string>())))
                        .BindTo(this, v => v.fileTextBlockError.Text)
                        .DisposeWith(d);
                    // Gives the view model the same flag as the visible error, so it can react to
                    // missing files.
                    nonExisting
                        .Select(paths => paths?.Any() == true)
                        .BindTo(this, v => v.ViewModel!.IsFilesHaveErrors)
                        .DisposeWith(d);

                    // True when any path equals ScriptFilePath by plain string equality, and null
                    // when there are no paths.
                    var containsScript = this.WhenAnyValue(v => v.ViewModel!.OtherFilePaths)
                        .Select(paths => paths?.Any(path => path == ViewModel!.ScriptFilePath))
                        .Replay(1)
                        .RefCount();
                    // Only an explicit true shows the error; null and false hide it.
                    containsScript
                        .Select(x => x is true)
                        .BindTo(this, v => v.addScriptTextBlockError.IsVisible)
                        .DisposeWith(d);
                    // The nullable result is passed to IsAddScriptFile unchanged, so null reaches
                    // the view model as null.
                    containsScript
                        .Select(x => x)
                        .BindTo(this, v => v.ViewModel!.IsAddScriptFile)
                        .DisposeWith(d);

                    // Replaces the items set in the constructor whenever the view model provides
                    // its own source.
                    this.WhenAnyValue(x => x.ViewModel!.SavePlaceSource)
                        .Subscribe(x => savePlaceComboBox.ItemsSource = x)
                        .DisposeWith(d);

                    // The brushes are captured at activation so the original look can be restored
                    // when the version becomes correct again.
                    IBrush defaultVersionBorderBrush = versionTextBox.BorderBrush, defaultVersionBackground = versionTextBox.Background;
                    this.WhenAnyValue(v => v.ViewModel!.IsVersionCorrect)
                        .Subscribe(isCorrect =>
                        {
                            if (isCorrect)
                            {
                                versionTextBox.BorderBrush = defaultVersionBorderBrush;
                                versionTextBox.Background = defaultVersionBackground;
                            }
                            else
                            {
                                versionTextBox.BorderBrush = Brushes.DarkRed;
                                versionTextBox.Background = _incorrectVersionBrush;
                            }
                        }).DisposeWith(d);


                    this.BindCommand(ViewModel, vm => vm.ApplyCommand, v => v.applyButton)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelButton)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.SelectFilePathCommand, v => v.selectFileButton)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.LoadTemplatesFromMaster, v => v.loadTemplates)
                        .DisposeWith(d);
                    // Three sources end the dialog. Apply closes it only when it returns true, so
                    // a false result leaves the window open. Cancel and Escape close it with
                    // false.
                    var closeOnResult = new[]
                    {
                        this.WhenAnyObservable(v => v.ViewModel!.ApplyCommand)
                            .Where(x => x)
                            .Select(_ => true),
                        this.WhenAnyObservable(v => v.ViewModel!.CancelCommand).Select(_ => false),
                        this.GetObservable(KeyDownEvent)
                            .Where(args => args.Key == Key.Escape)
                            .Select(_ => false)
                    };

                    // The merged result is passed to Close, which gives it back to whoever awaited
                    // the dialog.
                    closeOnResult
                        .Merge()
                        .Subscribe(dialogResult => this.GetWindow()!.Close(dialogResult))
                        .DisposeWith(d);

#pragma warning disable S1006
                    // Links the view model's interactions to the two handlers below; each handler
                    // must set an output.
                    this.BindInteraction(ViewModel, vm => vm.ShowDialogGetFilesInteraction,
                            ShowOpenFileDialogHandler)
                        .DisposeWith(d);
                    this.BindInteraction<CreateUserTemplateViewModel, CreateUserTemplateView, Unit, bool, bool>(ViewModel, vm=>vm.ConfirmOverwriteInteraction, HandleConfirmOverwriteInteraction)
                        .DisposeWith(d);
#pragma warning restore S1006
                });
        }

        /// <summary>
        /// Shows a yes/no message box and sets the output to true only for Yes. SubscribeOn makes
        /// the box open on the UI thread, and Do sets the output before the observable completes.
        /// </summary>
        private IObservable<bool> HandleConfirmOverwriteInteraction(IInteractionContext<Unit, bool> context)
        {
            return Observable.FromAsync(() =>
                {
                    return MessageBoxes.ShowAsync(this.GetWindow()!, Messages.MessageBox_NewTemplateWindow_CreateTempate_TemplateExists,
                        String.Empty,
                        ButtonEnum.YesNo,
                        MsBox.Avalonia.Enums.Icon.None);
                })
                .Select(result => result == ButtonResult.Yes)
                .Do(context.SetOutput)
                .SubscribeOn(RxApp.MainThreadScheduler);
        }

        /// <summary>Для обработки Interaction ShowDialogGetFilesInteraction</summary>
        /// <param name="interaction">Interaction</param>
        /// <returns>Observable Unit</returns>
        public IObservable<Unit> ShowOpenFileDialogHandler(
            IInteractionContext<Unit, IEnumerable<string>?> interaction)
        {
            // Opens a multi-select picker on the UI thread. When the view model gives
            // StartExplorerPath, the picker starts in that folder, and a null lookup result leaves
            // the platform default. A cancelled or empty pick outputs null rather than an empty
            // list. Otherwise the output is the local file system paths of the picked files.
            return Observable.StartAsync(async () =>
            {
                var storageProvider = this.GetWindow()!.StorageProvider;
                var startExplorerPath = ViewModel?.StartExplorerPath;
                var fileDialog = new FilePickerOpenOptions { AllowMultiple = true,
                    SuggestedStartLocation = startExplorerPath != null
                        ? await storageProvider.TryGetFolderFromPathAsync(startExplorerPath)
                        : null
                };

                var result = await storageProvider
                    .OpenFilePickerAsync(fileDialog);

                if (result.Count == 0)
                {
                    interaction.SetOutput(null);
                }
                else
                {
                    interaction.SetOutput(result.Select(x => x.Path.LocalPath).ToArray());
                }
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Обработчик выбора шаблона заполнения для новго шаблона
        /// </summary>
        public void SelectionAutoCompletcBoxChanged(object sender, SelectionChangedEventArgs args)
        {
            // When nothing was removed, this is a first pick, so the added item becomes
            // SelectedTemplate if it is an ITemplateInfo.
            if (sender is AutoCompleteBox && args.RemovedItems.Count == 0 && ViewModel is not null)
            {
                if (args.AddedItems[0] is ITemplateInfo templateFilter)
                {
                    ViewModel.SelectedTemplate = templateFilter;
                }
                    
            }
            else if (sender is AutoCompleteBox autoCompleteBox && args.RemovedItems.Count == 1 && ViewModel is not null && (ViewModel.SelectedTemplate is not null))
            {
                autoCompleteBox.Text = ViewModel.SelectedTemplate.Name;
            }
        }

        /// <summary>
        /// With loadXaml false the markup is not loaded and only the name lookups run. If no name
        /// scope is found, every field becomes null.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            loadTemplates = this.FindNameScope()?.Find<Button>("loadTemplates");
            nameTextBlockError = this.FindNameScope()?.Find<TextBlock>("nameTextBlockError");
            nameTextBox = this.FindNameScope()?.Find<AutoCompleteBox>("nameTextBox");
            descriptionTextBox = this.FindNameScope()?.Find<TextBox>("descriptionTextBox");
            versionTextBox = this.FindNameScope()?.Find<TextBox>("versionTextBox");
            addScriptTextBlockError = this.FindNameScope()?.Find<TextBlock>("addScriptTextBlockError");
            fileTextBlockError = this.FindNameScope()?.Find<TextBlock>("fileTextBlockError");
            fileLabel = this.FindNameScope()?.Find<TextBlock>("fileLabel");
            otherFilesChoose = this.FindNameScope()?.Find<Grid>("otherFilesChoose");
            otherFileTemplate = this.FindNameScope()?.Find<TextBox>("otherFileTemplate");
            selectFileButton = this.FindNameScope()?.Find<Button>("selectFileButton");
            isScriptCheckBox = this.FindNameScope()?.Find<CheckBox>("isScriptCheckBox");
            savePlaceComboBox = this.FindNameScope()?.Find<ComboBox>("savePlaceComboBox");
            isActual = this.FindNameScope()?.Find<CheckBox>("isActual");
            applyButton = this.FindNameScope()?.Find<Button>("applyButton");
            cancelButton = this.FindNameScope()?.Find<Button>("cancelButton");
        }
    }
}
