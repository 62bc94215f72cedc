using System.Reactive;
using System.Reactive.Linq;
using Images.Core;
using ReactiveUI;
using Studio.Project;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Enums;
using VALVINOR.Logic;
using VisualProvider;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The editor of one input or output value of the selected step. Its commands open the editor
/// that fits the property (the code editor or a creator, a file or folder picker, the hotkey
/// reader, the screen-region picker, the element picker) through the interactions that the
/// property views handle, and write what they give back into the value.
/// </summary>
public class StepPropertyValueEditorViewModel : ReactiveObject
{
    /// <remarks>
    /// The dialogs answer on a worker thread; what they give is written into the value on the UI thread, where the
    /// views bound to it run.
    /// </remarks>
    public StepPropertyValueEditorViewModel(
        StepPropertyValue stepPropertyValue,
        AbstractStep? step,
        ScriptDocumentViewModel? scriptDocument,
        Context? scriptContext,
        bool ignoreProperties,
        IStudioPlatformOptions platformOptions)
    {
        StepPropertyValue = stepPropertyValue;
        Step = step;
        ScriptDocument = scriptDocument;
        ScriptContext = scriptContext;
        IgnoreProperties = ignoreProperties;
        PlatformOptions = platformOptions;
        var property = stepPropertyValue.Property;

        EditProperty = ReactiveCommand.CreateFromObservable(() =>
        {
            if (property is { IsFilePathChooser: true, FilePathChooserFileType: not FileType.Directory })
            {
                return ShowFileDialog.Handle(Unit.Default)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(file => SetPath(file?.FullName))
                    .Select(_ => Unit.Default);
            }

            if (property.IsFilePathChooser)
            {
                return ShowDirectoryDialog.Handle(Unit.Default)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(directory => SetPath(directory?.FullName))
                    .Select(_ => Unit.Default);
            }

            return ShowEditorDialog.Handle(this);
        }, Observable.Return(property.IsIn && !ignoreProperties));

        SelectImage = ReactiveCommand.CreateFromObservable(
            () => ShowScreenRegionSelector.Handle(Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(picture =>
                {
                    if (picture is not null)
                    {
                        StepPropertyValue.Value = picture;
                    }
                })
                .Select(_ => Unit.Default),
            Observable.Return(property.IsImageChooser && !ignoreProperties));

        ReadHotKey = ReactiveCommand.CreateFromObservable(
            () => ShowHotKeyReader.Handle(Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(hotkey =>
                {
                    if (hotkey is { HasValue: true })
                    {
                        StepPropertyValue.Value = hotkey;
                    }
                })
                .Select(_ => Unit.Default),
            Observable.Return(property.Type == typeof(HotkeyArguments)));

        // The element picker needs the property's visual provider; an XPath provider turns the
        // picked element into the value's XPath settings.
        SelectUiOrWebElement = ReactiveCommand.CreateFromObservable(
            () =>
            {
                var provider = (IVisualProvider)Activator.CreateInstance(property.VisualProviderType)!;
                // Not waited for: the handlers run on the UI thread, where the command starts.
                return HideWindowInteraction.Handle(Unit.Default)
                    .SelectMany(hidden => ShowVisualElementSelector.Handle(new VisualSelectorParams(provider)).Finally(hidden.Dispose))
                    .Do(data =>
                    {
                        if (data is not null && provider is IVisualProviderXPath xPathProvider
                            && xPathProvider.ConvertElementDataToXPath(data) is { } settings)
                        {
                            StepPropertyValue.XPathSettings = settings;
                        }
                    })
                    .Select(_ => Unit.Default);
            },
            Observable.Return(property.VisualProviderType is not null
                              && typeof(IVisualProvider).IsAssignableFrom(property.VisualProviderType)
                              && !ignoreProperties));
    }

    public StepPropertyValue StepPropertyValue { get; }

    public AbstractStep? Step { get; }

    public ScriptDocumentViewModel? ScriptDocument { get; }

    public Context? ScriptContext { get; }

    public bool IgnoreProperties { get; }

    public IStudioPlatformOptions PlatformOptions { get; }

    public ReactiveCommand<Unit, Unit> EditProperty { get; }

    public ReactiveCommand<Unit, Unit> SelectUiOrWebElement { get; }

    public ReactiveCommand<Unit, Unit> SelectImage { get; }

    public ReactiveCommand<Unit, Unit> ReadHotKey { get; }

    public Interaction<StepPropertyValueEditorViewModel, Unit> ShowEditorDialog { get; } = new();

    public Interaction<VisualSelectorParams, VisualElementData?> ShowVisualElementSelector { get; } = new();

    public Interaction<Unit, Unit> ShowElementSelectorError { get; } = new();

    public Interaction<Unit, Picture?> ShowScreenRegionSelector { get; } = new();

    public Interaction<Unit, FileInfo?> ShowFileDialog { get; } = new();

    public Interaction<Unit, DirectoryInfo?> ShowDirectoryDialog { get; } = new();

    public Interaction<Unit, HotkeyArguments?> ShowHotKeyReader { get; } = new();

    public Interaction<Unit, IDisposable> HideWindowInteraction { get; } = new();

    /// <summary>A picked path becomes the value's expression: a verbatim string literal.</summary>
    private void SetPath(string? path)
    {
        if (path is not null)
        {
            StepPropertyValue.Expression = "@\"" + path.Replace("\"", "\"\"") + "\"";
        }
    }
}

/// <summary>What the element picker is asked with: the provider that picks.</summary>
public record VisualSelectorParams(IVisualProvider Provider);
