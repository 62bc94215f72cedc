/*
 * Connects a dialog for creating a user template to its ReactiveUI view model. All bindings are
 * set up when the window activates and are disposed when it deactivates. Controls are shown,
 * hidden or enabled based on the template type and the save place. The name is checked against a
 * set of forbidden characters once typing pauses. Extra file paths are checked for existence and
 * for containing the script file itself. A successful apply closes the window with true, and
 * Cancel or Escape closes it with false. Two interactions let the view model open a file picker
 * and ask the user to confirm an overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MsBox.Avalonia.Enums;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Threading;
using VALVINOR.Enums;
using BR.Master.Templates;
using CodeContractor.FeatureManagement;
using EVVIVIO.FeatureFlags;
using ReactiveUI;
using Splat;
using Studio.Extensions;
using UI.Extensions;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;

namespace Studio.Views.ProjectScreen.Tools;

[Feature(CodeContractor.FeatureManagement.Features.UserTemplateFix, true)]
public partial class CreateUserTemplateNew : ReactiveWindow<CreateUserTemplateViewModelNew>
{
    /// <summary>
    /// Background for the version box while the version is invalid, paired with a DarkRed border;
    /// it is created once per window and reused on every invalid state.
    /// </summary>
    private readonly Brush _incorrectVersionBrush = new SolidColorBrush(Color.FromRgb(255, 238, 238), 1);

    public CreateUserTemplateNew()
    {
        InitializeComponent();
        // The combo is filled with display strings rather than enum values, because the
        // PlaceToSave binding below casts the selected item to string and converts it back.
        // SavePlaceSource later replaces this list once the view model is active.
        savePlaceComboBox.ItemsSource = EnumHelper.GetDisplayValues(typeof(SavePlaceUserTemplate));
        savePlaceComboBox.SelectedIndex = 0;

        // Every binding and subscription in this block is added to d, so all of them are torn down
        // together on deactivation and rebuilt on the next activation.
        this.WhenActivated(d =>
                           {
                               // The extra-files chooser exists only for script templates; project
                               // templates hide it.
                               this.OneWayBind(ViewModel, vm => vm.SelectedTemplateType, v => v.otherFilesChoose.IsVisible, templateType => templateType == TemplateType.Script)
                                   .DisposeWith(d);

                               // The version grid and the actual checkbox (next binding) only
                               // apply when saving to Master.
                               this.OneWayBind(ViewModel, vm => vm.PlaceToSave, v => v.versionGrid.IsVisible, plaseToSave => plaseToSave == SavePlaceUserTemplateNew.Master)
                                   .DisposeWith(d);

                               this.OneWayBind(ViewModel, vm => vm.PlaceToSave, v => v.isActual.IsVisible, plaseToSave => plaseToSave == SavePlaceUserTemplateNew.Master)
                                   .DisposeWith(d);

                               this.OneWayBind(ViewModel, vm => vm.TextErrorInvalidChartsPath, v => v.nameTextBlockError.Text)
                                   .DisposeWith(d);

                               // Inverted: the error text is visible only while the name is not
                               // correct.
                               this.OneWayBind(ViewModel, vm => vm.IsNameCorrect, v => v.nameTextBlockError.IsVisible, nameCorrect => !nameCorrect)
                                   .DisposeWith(d);

                               // Waits until the name has been unchanged for 300 ms on the main
                               // thread, then checks it against the latest forbidden-character
                               // array. For example, if that array holds '/', "a/b" gives
                               // IndexOfAny 1, so IsNameCorrect becomes false. Empty names are
                               // filtered out, so clearing the field leaves IsNameCorrect at its
                               // previous value.
                               this.WhenAnyValue(v => v.ViewModel!.Name)
                                   .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
                                   .Where(x => !string.IsNullOrEmpty(x))
                                   .WithLatestFrom(this.WhenAnyValue(v => v.ViewModel!.InvalidChartsPath),
                                                   (name, invalidChars) => name.IndexOfAny(invalidChars) == -1)
                                   .BindTo(this, v => v.ViewModel!.IsNameCorrect)
                                   .DisposeWith(d);

                               // The version box's original brushes are captured at activation, so
                               // a valid version restores whatever look the theme gave the box
                               // instead of a fixed colour.
                               var defaultVersionBorderBrush = this.versionTextBox.BorderBrush;
                               var defaultVersionBackground = this.versionTextBox.Background;

                               // Runs on every IsVersionCorrect change, including its initial
                               // value, so the box starts out styled correctly.
                               this.WhenAnyValue(v => v.ViewModel!.IsVersionCorrect)
                                   .Subscribe(isCorrect =>
                                              {
                                                  if (isCorrect)
                                                  {
                                                      this.versionTextBox.BorderBrush = defaultVersionBorderBrush;
                                                      this.versionTextBox.Background = defaultVersionBackground;

                                                      return;
                                                  }

                                                  this.versionTextBox.BorderBrush = Brushes.DarkRed;
                                                  this.versionTextBox.Background = _incorrectVersionBrush;
                                              })
                                   .DisposeWith(d);

                               this.Bind(ViewModel, vm => vm.Description, v => v.descriptionTextBox.Text)
                                   .DisposeWith(d);

                               // View-side converter: joins paths with a comma plus newline, e.g.
                               // ["a.txt", "b.txt"] becomes "a.txt," followed by a new line and
                               // "b.txt". Null becomes an empty string.
                               static string StringValueFilesHandler(IEnumerable<string>? collectionString)
                               {
                                   return collectionString is not null
                                              ? string.Join($",{Environment.NewLine}", collectionString)
                                              : string.Empty;
                               }

                               // Reverse converter: splits only on the exact comma-plus-newline
                               // separator and trims each entry, so a bare comma does not split.
                               // Empty entries are kept; an empty text yields one empty path,
                               // which the existence check below skips.
                               static IEnumerable<string>? StringValueToFilesHandler(string filePathsAsstring)
                               {
                                   return filePathsAsstring?.Split($",{Environment.NewLine}",
                                                                   StringSplitOptions.TrimEntries);
                               }

                               // When either template list from Master changes, the autocomplete
                               // source is swapped to the list matching the current template type.
                               Observable.Merge(this.WhenAnyValue(v => v.ViewModel!.UserScriptTemplateFromMaster),
                                                this.WhenAnyValue(v => v.ViewModel!.UserProjectTemplateFromMaster))
                                         .Subscribe(_ =>
                                                    {
                                                        if (ViewModel is not null)
                                                        {
                                                            nameTextBox.ItemsSource = ViewModel.SelectedTemplateType == TemplateType.Script
                                                                ? ViewModel.UserScriptTemplateFromMaster
                                                                : ViewModel.UserProjectTemplateFromMaster;
                                                        }
                                                    })
                                         .DisposeWith(d);

                               // Covers the other trigger: switching the template type also swaps
                               // the autocomplete source, even when neither list has changed.
                               this.WhenAnyValue(v => v.ViewModel!.SelectedTemplateType)
                                   .Subscribe(x => nameTextBox.ItemsSource = x == TemplateType.Script
                                                  ? ViewModel?.UserScriptTemplateFromMaster
                                                  : ViewModel?.UserProjectTemplateFromMaster)
                                   .DisposeWith(d);

                               this.Bind(ViewModel, vm => vm.Name, v => v.nameTextBox.Text)
                                   .DisposeWith(d);

                               this.Bind(ViewModel, vm => vm.SelectedTemplate, v => v.nameTextBox.SelectedItem)
                                   .DisposeWith(d);

                               this.Bind(ViewModel, vm => vm.Version, v => v.versionTextBox.Text)
                                   .DisposeWith(d);

                               this.Bind(ViewModel,
                                         vm => vm.OtherFilePaths,
                                         v => v.otherFileTemplate.Text,
                                         StringValueFilesHandler,
                                         StringValueToFilesHandler)
                                   .DisposeWith(d);

                               // Two-way binding through display strings: the enum is shown via
                               // GetDisplayValue, and the selected string is turned back with
                               // ConvertFromDisplayValue.
                               this.Bind(ViewModel, vm => vm.PlaceToSave, v => v.savePlaceComboBox.SelectedItem, e => e.GetDisplayValue(), o => ((string)o).ConvertFromDisplayValue<SavePlaceUserTemplateNew>())
                                   .DisposeWith(d);

                               // True unless Master is selected while the static IsConnected is
                               // false. IsConnected is read only when PlaceToSave changes, not
                               // observed. Replay().RefCount() shares one upstream subscription
                               // among the seven bindings below and replays earlier values to
                               // those that subscribe later.
                               var isConnected = this.WhenAnyValue(v => v.ViewModel!.PlaceToSave)
                                                     .Select(placeToSave => placeToSave != SavePlaceUserTemplateNew.Master || CreateUserTemplateViewModelNew.IsConnected)
                                                     .Replay()
                                                     .RefCount();

                               isConnected.BindTo(this, v => v.nameTextBox.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.descriptionTextBox.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.versionTextBox.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.otherFileTemplate.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.isActual.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.applyButton.IsEnabled)
                                          .DisposeWith(d);

                               isConnected.BindTo(this, v => v.selectFileButton.IsEnabled)
                                          .DisposeWith(d);

                               // Two-way binding for the actual flag; the checkbox is only visible
                               // and enabled under the Master conditions above.
                               this.Bind(ViewModel, vm => vm.IsActual, v => v.isActual.IsChecked)
                                   .DisposeWith(d);

                               // Yields the non-empty paths that do not exist on disk, or null
                               // when there are no paths. The Where is deferred, so File.Exists
                               // runs again each time a consumer below enumerates the result. The
                               // check is repeated only when OtherFilePaths changes.
                               var notExistPath = this.WhenAnyValue(v => v.ViewModel!.OtherFilePaths)
                                                      .Select(paths =>
                                                              {
                                                                  if (paths is null)
                                                                      return null;

                                                                  return paths.Where(path => !string.IsNullOrEmpty(path)
                                                                                          && !File.Exists(path));
                                                              })
                                                      .Replay(1)
                                                      .RefCount();

                               // A null or empty result hides the error; any missing path shows
                               // it.
                               notExistPath.Select(paths => paths != null && paths.Any())
                                           .BindTo(this, v => v.fileTextBlockError.IsVisible)
                                           .DisposeWith(d);

                               // Lists the missing paths separated by ", " inside the localized
                               // message; null is treated as an empty list.
                               notExistPath.Select(paths =>
                                                       string.Format(Messages.UserTemplate_Error_FilesNotFound,
                                                                     string.Join(", ", paths ?? Enumerable.Empty<string>())))
                                           .BindTo(this, v => v.fileTextBlockError.Text)
                                           .DisposeWith(d);

                               // Passes the same missing-file state to the view model, so it can
                               // react to files that are not found.
                               notExistPath.Select(paths => paths != null && paths.Any())
                                           .BindTo(this, v => v.ViewModel.IsFilesHaveErrors)
                                           .DisposeWith(d);

                               // Tri-state result: null when there are no paths, otherwise whether
                               // any entry equals ScriptFilePath by plain string equality. A path
                               // differing only in case or separators does not match.
                               var containScript = this.WhenAnyValue(v => v.ViewModel!.OtherFilePaths)
                                                       .Select(paths =>
                                                               {
                                                                   if (paths is null)
                                                                       return (bool?)null;

                                                                   return paths.Any(path => path == ViewModel.ScriptFilePath);
                                                               })
                                                       .Replay(1)
                                                       .RefCount();

                               // Only a non-null true shows the error; null and false both hide
                               // it.
                               containScript.Select(static x => x is not null and true)
                                            .BindTo(this, v => v.addScriptTextBlockError.IsVisible)
                                            .DisposeWith(d);

                               // The nullable value is passed through unchanged, so
                               // IsAddScriptFile receives null when no paths are set.
                               containScript.Select(static x => x)
                                            .BindTo(this, v => v.ViewModel!.IsAddScriptFile)
                                            .DisposeWith(d);

                               // Replaces the display strings loaded in the constructor with the
                               // view model's own list whenever it changes.
                               this.WhenAnyValue(x => x.ViewModel.SavePlaceSource)
                                   .Subscribe(x => savePlaceComboBox.ItemsSource = x)
                                   .DisposeWith(d);

                               this.WhenAnyValue(x => x.ViewModel.TemplateTypes)
                                   .Subscribe(x => typeTemplate.ItemsSource = x)
                                   .DisposeWith(d);

                               // Binds the three buttons to their commands; the apply button's
                               // enabled state is also driven by isConnected above.
                               this.BindCommand(ViewModel, vm => vm.ApplyCommand, v => v.applyButton)
                                   .DisposeWith(d);

                               this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelButton)
                                   .DisposeWith(d);

                               this.BindCommand(ViewModel, vm => vm.SelectFilePathCommand, v => v.selectFileButton)
                                   .DisposeWith(d);

                               // If there is a successful request to apply changes,
                               // close the window and return the result to the caller.
                               Observable.Merge(
                                             this.WhenAnyObservable(v => v.ViewModel!.ApplyCommand)
                                                 .Where(x => x)
                                                 .Select(_ => true),
                                             this.WhenAnyObservable(v => v.ViewModel!.CancelCommand)
                                                 .Select(_ => false),
                                             this.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                                                 .Where(args => args.Key == Key.Escape)
                                                 .Select(_ => false))
                                         .Subscribe(dialogResult => this.GetWindow()?.Close(dialogResult))
                                         .DisposeWith(d);

                               // When the view model raises this interaction, it opens the file
                               // picker handled by ShowOpenFileDialogHandler.
                               this.BindInteraction(ViewModel,
                                                    vm => vm.ShowDialogGetFilesInteraction,
                                                    ShowOpenFileDialogHandler)
                                   .DisposeWith(d);

                               // When the view model raises this interaction, it shows the
                               // overwrite question handled by HandleConfirmOverwriteInteraction.
                               this.BindInteraction(ViewModel,
                                                    vm => vm.ConfirmOverwriteInteraction,
                                                    HandleConfirmOverwriteInteraction)
                                   .DisposeWith(d);

                               // A null selection falls back to the Script display value, so
                               // converting back always yields a valid TemplateType.
                               this.Bind(ViewModel, vm => vm.SelectedTemplateType, v => v.typeTemplate.SelectedItem, e => e.GetDisplayValue(), o => ((string?)o ?? TemplateType.Script.GetDisplayValue()).ConvertFromDisplayValue<TemplateType>())
                                   .DisposeWith(d);
                           });
    }

    /// <summary>
    /// Shows a Yes/No message box owned by this window; only Yes yields true, so No or any other
    /// result denies the overwrite. The answer is written to the context via Do and also emitted.
    /// SubscribeOn starts the box on the UI thread.
    /// </summary>
    private IObservable<bool> HandleConfirmOverwriteInteraction(
        IInteractionContext<Unit, bool> context)
        => Observable.FromAsync(() => MessageBoxes.ShowAsync(this.GetWindow(), Messages.MessageBox_NewTemplateWindow_CreateTempate_TemplateExists, string.Empty, ButtonEnum.YesNo, MsBox.Avalonia.Enums.Icon.None))
                     .Select(result => result == ButtonResult.Yes)
                     .Do(context.SetOutput)
                     .SubscribeOn(RxApp.MainThreadScheduler);

    /// <summary>
    /// Opens a multi-select picker. It starts in StartExplorerPath when the view model sets it;
    /// otherwise startLocation is null and no start folder is suggested. The output is null when
    /// nothing is picked, or an array of local file-system paths otherwise.
    /// </summary>
    public IObservable<Unit> ShowOpenFileDialogHandler(
        IInteractionContext<Unit, IEnumerable<string>?> interaction) =>
        Observable.StartAsync(async () =>
                              {
                                  var storageProvider = this.GetWindow()!.StorageProvider!;
                                  // TryGetFolderFromPathAsync can itself return null for a path it
                                  // cannot resolve, which also leaves the start location unset.
                                  var startLocation = this.ViewModel?.StartExplorerPath is { } startPath
                                                          ? await storageProvider.TryGetFolderFromPathAsync(startPath)
                                                          : null;

                                  var options = new FilePickerOpenOptions
                                                {
                                                    AllowMultiple = true,
                                                    SuggestedStartLocation = startLocation
                                                };

                                  var result = await storageProvider!.OpenFilePickerAsync(options);

                                  // A cancelled picker returns an empty list; it is reported as
                                  // null rather than as an empty array, so the view model sees "no
                                  // selection".
                                  if (result.Count == 0)
                                  {
                                      interaction.SetOutput(null);
                                      return;
                                  }

                                  // Each picked item's URI is turned into a local path, so the
                                  // view model receives plain file-system strings.
                                  interaction.SetOutput(result
                                                   .Select(x => x.Path.LocalPath)
                                                   .ToArray());
                              },
                              RxApp.MainThreadScheduler);
                              
    /// <summary>
    /// Handles a selection change in the name autocomplete box. It reacts only when nothing was
    /// removed, that is, when an item is picked with no previous selection. The first added item is
    /// copied to SelectedTemplate if it is an ITemplateInfo.
    /// </summary>
    public void SelectionAutoCompletcBoxChanged(object sender, SelectionChangedEventArgs args)
    {
        if (sender is AutoCompleteBox 
            && args.RemovedItems.Count == 0
            && ViewModel is not null)
        {
            if (args.AddedItems[0] is ITemplateInfo item)
            {
                ViewModel.SelectedTemplate = item;
            }
        }
    }
}
