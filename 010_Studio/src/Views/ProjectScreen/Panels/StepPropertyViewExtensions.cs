/*
 * Connects the interactions of a step property value editor view model to Avalonia dialogs,
 * pickers and overlays. Each binder is an extension on a control that implements IViewFor of that
 * view model, and it returns the ReactiveUI binding's disposable so the caller can end the
 * binding. Every handler opens its UI relative to the view's window and finishes the interaction
 * with SetOutput, passing either a result or a default. The code editor handler chooses the
 * popup's content by the property's type and may replace a missing or mistyped value before
 * editing it. Several handlers hide, minimize or restore the host window around the work so the
 * screen behind it can be reached.
 */
using System.Collections.Immutable;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using VALVINOR.Collections;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Logic;
using BR.Master.FormModels;
using CodeContractor.FeatureManagement;
using Images.Core;
using EVVIVIO.FeatureFlags;
using ObsaNex.Extensions;
using ReactiveUI;
using Splat;
using Studio.Controls;
using Studio.Controls.Creators;
using Studio.Extensions;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.Editors;
using Studio.Views.ProjectScreen.Tools;
using VisualProvider;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// Every Bind method reads view.ViewModel with the null-forgiving operator at bind time, so the
/// view model must already be assigned when these are called.
/// </summary>
internal static class StepPropertyViewExtensions
{
    internal static IDisposable BindShowEditorDialogInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowEditorDialog,
            context =>
            {
                // ShowCodeEditorWindowHandler returns as soon as the popup has been shown, so the
                // Unit output is set without waiting for the popup to close.
                return Observable.Start(() =>
                {
                    ShowCodeEditorWindowHandler(
                        view.GetWindow(),
                        context.Input);
    
                    context.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            });
    }
    
    internal static IDisposable BindShowElementSelectorInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowVisualElementSelector,
            context =>
            {
                return Observable.StartAsync(async () =>
                {
                    var currentWindow = view.GetWindow();
                    // The editor window is hidden while the user picks an element. The disposable
                    // on the next line shows it again when the lambda exits, including when
                    // SelectElementAsync throws.
                    currentWindow.Hide();
    
                    using var _ = Disposable.Create(currentWindow, (x) => { x.Show(); });
    
                    var visualProvider = context.Input.Provider;
                    // Selection is enabled on the provider carried in the interaction input before
                    // the pick is awaited.
                    visualProvider.IgnoreSelection = false;
    
                    var element = await visualProvider.SelectElementAsync();
    
                    context.SetOutput(element);
                }, RxApp.MainThreadScheduler);
            });
    }
    
    internal static IDisposable BindShowElementSelectorErrorInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowElementSelectorError,
            context =>
            {
                // The error interaction is acknowledged at once with Unit, and no UI is shown
                // here.
                return Observable.Start(() => { context.SetOutput(Unit.Default); }, RxApp.MainThreadScheduler);
            });
    }
    
    internal static IDisposable BindShowScreenRegionSelectorInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowScreenRegionSelector,
            async context =>
            {
                // This handler is an async delegate rather than an observable, and the screen it
                // looks up is the one hosting the editor window.
                var window = view.GetWindow();
                var screen = window.Screens.ScreenFromWindow(window);
                var overlay = new PickRegionWindow();
                var originalWindowState = window.WindowState;
                // Minimizing keeps the editor out of the captures. The disposable restores the
                // saved state and closes the overlay on every exit, including the early return
                // when nothing was picked.
                window.WindowState = WindowState.Minimized;
    
                using var _ = Disposable.Create(window,
                    (x) =>
                    {
                        x.WindowState = originalWindowState;
                        overlay.Close();
                    });
    
                // The same screen service takes both the optional backdrop capture and the final
                // capture of the picked region.
                var screenService = Locator.Current.GetRequiredService<IVirtualScreen>();
    
                if (RpaFeatureManager.Default.IsEnabled(Features.EnableTransparentWindow) &&
                    window.ActualTransparencyLevel != WindowTransparencyLevel.Transparent)
                {
                    // This branch runs only when the transparent window feature is on but the
                    // window is not actually transparent. After a 100 ms pause it captures the
                    // working area of the window's screen and shows that image as the overlay's
                    // background.
                    await Task.Delay(100);
    
                    // Alt tab issue workaround
                    var image = screenService.GetScreenshot(screen?.WorkingArea.ToRectangle());
                    // If no screen was found, screen is null and a null rectangle is passed to
                    // GetScreenshot.
                    overlay.SetBackgroundImage(image);
                }
    
                // Directly calling Task.Wait() on the main thread will cause a deadlock.
                await overlay.ShowDialog(window);
    
                // When no region was selected, the output is the default of the output type and no
                // screenshot is taken.
                if (!overlay.TryGetSelectedRegion(out var region))
                {
                    context.SetOutput(default);
                    return;
                }
    
                // The editor window is still minimized at this point, because the disposable runs
                // only when the handler returns.
                var rect = region.ToRectangle();
                var result = screenService.GetScreenshot(rect);
    
                context.SetOutput(result);
            });
    }
    
    internal static IDisposable BindShowFileDialogInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowFileDialog,
            context =>
            {
                // FromAsync defers starting the picker until subscription, and SubscribeOn makes
                // that subscription happen on the main thread.
                return Observable.FromAsync(async () =>
                    {
                        // With two extensions A and B the filter is "(A;B|A;B)", the same list
                        // used on both sides of the bar. With no extensions the localized
                        // all-files filter is used. FileDialogHelper then turns the string into
                        // picker filters.
                        var fileExtensions = view.ViewModel!.StepPropertyValue.Property.FilePathChooserFileExtensions;
                        var filter = fileExtensions.Length > 0
                            ? $"({string.Join(';', fileExtensions)}|{string.Join(';', fileExtensions)})"
                            : UIElements.OpenFileDialog_Filter_AllFiles;
                        var filters = FileDialogHelper.ParseFilters(filter);
    
                        var dialogOptions = new FilePickerOpenOptions
                        {
                            AllowMultiple = false,
                            FileTypeFilter = filters
                        };
    
                        var results = await view.GetWindow().StorageProvider.OpenFilePickerAsync(dialogOptions);
                        // Only the first picked item is used. A cancelled dialog, or an item with
                        // no local path, yields a null output instead of a FileInfo.
                        var file = results?.FirstOrDefault()?.TryGetLocalPath();
                        context.SetOutput(file == null ? null : new FileInfo(file));
                    })
                    .SubscribeOn(RxApp.MainThreadScheduler);
            });
    }
    
    internal static IDisposable BindShowDirectoryDialogInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowDirectoryDialog,
            context =>
            {
                return Observable.FromAsync(async () =>
                    {
                        var dialogOptions = new FolderPickerOpenOptions
                        {
                            AllowMultiple = false
                        };
    
                        var results = await view.GetWindow().StorageProvider.OpenFolderPickerAsync(dialogOptions);
                        var directory = results?.FirstOrDefault()?.TryGetLocalPath();
                        // Same rule as the file picker: a cancelled dialog or an item with no
                        // local path yields null, otherwise a DirectoryInfo.
                        context.SetOutput(directory == null ? null : new DirectoryInfo(directory));
                    })
                    .SubscribeOn(RxApp.MainThreadScheduler);
            });
    }
    
    internal static IDisposable BindShowHotKeyReaderInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.ShowHotKeyReader,
            context =>
            {
                return Observable.StartAsync(async () =>
                {
                    var window = new HotkeyReaderView();
                    await window.ShowDialog(view.GetWindow());
                    // HotkeyArguments is read from the reader window only after its dialog has
                    // closed.
                    context.SetOutput(window.HotkeyArguments);
                }, RxApp.MainThreadScheduler);
            });
    }
    
    /// <summary>
    /// Builds a modal popup owned by currentWindow. Its content depends on the property type:
    /// ExpressionArguments, FormFieldModel and DictionarySettings each get a dedicated editor, and
    /// any other type falls through to an expression or XPath editor.
    /// </summary>
    internal static void ShowCodeEditorWindowHandler(Window currentWindow, StepPropertyValueEditorViewModel stepPropertyValueEditorViewModel)
    {
        var stepPropertyValue = stepPropertyValueEditorViewModel.StepPropertyValue;
        var currentStep = stepPropertyValueEditorViewModel.Step;
        var context = stepPropertyValueEditorViewModel.ScriptContext;
        var scriptDocument = stepPropertyValueEditorViewModel.ScriptDocument;
    
        // Create pop up window
        Window popupWindow = new Window
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            Title = "Step: " + currentStep?.Title ?? string.Empty,
            UseLayoutRounding = true
        };
    
        var property = stepPropertyValue.Property;
    
        if (property.Type.Equals(typeof(ExpressionArguments)))
        {
            stepPropertyValue.Value ??= new ExpressionArguments();
    
            // The step's FilePath expression is turned into a path for the import. Every '@' and
            // every quote is removed, not only leading ones. For example, @"lib/a.py" becomes
            // lib/a.py, and on a platform whose separator is '/', it is then joined to the project
            // tree directory, or to Catalog when that directory is null.
            var flieName = currentStep?.PropertyValues.FirstOrDefault(arg => arg.PropertyName == "FilePath")?.Expression;
            if (!string.IsNullOrEmpty(flieName))
            {
                if (flieName.StartsWith('@'))
                {
                    flieName = flieName.Replace("@", "").Replace("\"", "");
                }
                else
                {
                    flieName = flieName.Replace("\"", "");
                }
                
                var separator = Path.DirectorySeparatorChar;
                // A path that starts with two separators, or that contains a colon followed by a
                // separator, is left as it is. Any other path is combined with the document's base
                // directory, but only when a script document exists.
                if (!flieName.StartsWith($"{separator}{separator}"))
                {
                    if (!flieName.Contains($":{separator}") && scriptDocument != null)
                    {
                        flieName = Path.Combine(scriptDocument.ProjectTree?.DirectoryPath ?? scriptDocument.Catalog,
                            flieName);
                    }
                }
            }
            
            // The expression editor edits the ExpressionArguments object itself and gets the
            // resolved file path for its import.
            UserControl dialogView = new ExpressionArgumentsEditorView
            {
                ViewModel = new ExpressionArgumentsEditorViewModel((ExpressionArguments)stepPropertyValue.Value)
                {
                    // Remove since the value is object value
                    StepPropertyValue = null,
                    ScriptDocument = null,
                    Context = context,
                    ImportScriptFilePath = flieName,
                }
            };
    
    
            popupWindow.Content = dialogView;
            popupWindow.Width = 800;
            popupWindow.Height = 500;
        }
        else if (stepPropertyValue.Property.Type == typeof(FormFieldModel))
        {
            // A value that is missing or of another type is replaced with a new FormFieldModel and
            // stored back before the view model receives it.
            var fieldModelValue = stepPropertyValue.Value as FormFieldModel;
            if (fieldModelValue is null)
            {
                fieldModelValue = new FormFieldModel();
                stepPropertyValue.Value = fieldModelValue;
            }
    
            var viewModel = new FormFieldQueueViewModel(stepPropertyValue, currentStep, scriptDocument, (FormFieldModel)stepPropertyValue.Value);
            var control = new FormFieldQueueView()
            {
                ViewModel = viewModel,
            };
            popupWindow.Content = control;
        }
        else if (property.Type.Equals(typeof(DictionarySettings)))
        {
            // A value that is not a DictionarySettings is replaced with a new one and stored back,
            // so the cast below always succeeds.
            if(stepPropertyValue.Value is not DictionarySettings) {
                stepPropertyValue.Value = new DictionarySettings();
            }
    
            var dictionaryCreatorViewModel = new DictionaryCreatorViewModel((DictionarySettings)stepPropertyValue.Value)
            {
                Step = currentStep,
                StepPropertyValue = stepPropertyValue,
                ScriptDocument = scriptDocument,
                ScriptContext = context,
            };
    
            popupWindow.Content = new DictionaryCreator
            {
                ViewModel = dictionaryCreatorViewModel,
            };
        }
        else
        {
            // In this fallback branch the title is replaced with the property name instead of the
            // step title.
            popupWindow.Title = stepPropertyValue.PropertyName;
    
            // Unlike the other branches, this one uses the document's ScriptContext rather than
            // the view model's context.
            var codeEditorScreenViewModel = PropertyEditorScreenViewModel.CreateExpressionOrXPathEditor(
                stepPropertyValue,
                currentStep,
                scriptDocument,
                // Share context
                scriptDocument?.ScriptContext);
    
            popupWindow.Content = new PropertyEditorScreenView()
            {
                ViewModel = codeEditorScreenViewModel,
            };
        }
    
        // The task returned by ShowDialog is not awaited, so the method returns while the popup is
        // still open. Activate is called on the popup right after it is shown.
        popupWindow.ShowDialog(currentWindow);
        popupWindow.Activate();
    }
    
    internal static IDisposable BindHideWindowInteraction<TView>(this TView view) where TView : Control, IViewFor<StepPropertyValueEditorViewModel>
    {
        return view.BindInteraction(
            view.ViewModel!,
            vm => vm.HideWindowInteraction,
            context =>
            {
                return Observable.Start(() =>
                {
                    var disposable = Disposable.Empty;
                    // When the virtual screen feature is off, the output is Disposable.Empty, so
                    // the caller can dispose the result either way. Otherwise the caller receives
                    // the disposable returned by HideHierarchy.
                    if (!RpaFeatureManager.IsEnabled(Features.EnableVirtualScreen))
                    {
                        context.SetOutput(disposable);
                        return;
                    }
    
                    disposable = view.GetWindow().HideHierarchy();
                    context.SetOutput(disposable);
                }, RxApp.MainThreadScheduler);
            });
    }
}
