/*
 * Shows one file row of the project tree. While the view is active, it turns the view model's
 * existence and script flags into a single icon class on titlePathIcon, binds the title text and
 * makes it bold for the main file. It also runs the enclosing ProjectTreeMainContentView's
 * OpenFile command on double-tap, listening on the nearest TreeViewItem ancestor (or this control)
 * and catching already-handled events on every routing strategy. Every subscription is disposed
 * when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

public partial class ProjectTreeFileView : ReactiveUserControl<ProjectTreeFileViewModel>
{
    /// <summary>
    /// Icon states for the title; the pipeline below emits only ScriptFile, NonScriptFile or
    /// RemovedFile.
    /// </summary>
    private enum TitleIcon
    {
        None,
        ScriptFile,
        NonScriptFile,
        RemovedFile,
    }

    public ProjectTreeFileView()
    {
        // Must run before activation so titlePathIcon and titleTextBlock exist when the
        // subscriptions below touch them.
        this.InitializeComponent();

        this.WhenActivated(
            d =>
            {
                // Replay(1).RefCount() shares one IsNotExist subscription between the two Where
                // branches below, so the second branch still gets the latest value the first one
                // already received.
                var notExistChanged = this.WhenAnyValue(v => v.ViewModel!.IsNotExist).Replay(1).RefCount();

                // Switch drops the previous inner stream, so a missing file stops tracking
                // IsEvvivioScriptFile. Never().StartWith keeps RemovedFile in place until
                // IsNotExist turns false again.
                var titleIconChanged = notExistChanged
                                        .Where(notExists => !notExists)
                                        .Select(
                                            _ => this.WhenAnyValue(v => v.ViewModel!.IsEvvivioScriptFile)
                                                     .Select(
                                                         isScript => isScript
                                                                         ? TitleIcon.ScriptFile
                                                                         : TitleIcon.NonScriptFile))
                                        .Merge(
                                            notExistChanged
                                                .Where(notExists => notExists)
                                                .Select(_ => Observable.Never<TitleIcon>().StartWith(TitleIcon.RemovedFile)))
                                        .Switch();
                
                // Each emission sets one class and clears the other two, so the icon never shows
                // two states at once; for example, RemovedFile leaves only
                // file-document-remove-outline set.
                titleIconChanged
                    .Subscribe(
                        titleIcon =>
                        {
                            titlePathIcon.Classes.Set("script", titleIcon == TitleIcon.ScriptFile);
                            
                            titlePathIcon.Classes.Set("file-document-outline", titleIcon == TitleIcon.NonScriptFile);
                            
                            titlePathIcon.Classes.Set("file-document-remove-outline", titleIcon == TitleIcon.RemovedFile);
                        })
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.titleTextBlock.Text)
                    .DisposeWith(d);
                
                // IsMain true gives Bold and false gives Normal.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.IsMain,
                        v => v.titleTextBlock.FontWeight,
                        isMain => isMain ? FontWeight.Bold : FontWeight.Normal)
                    .DisposeWith(d);

                (this.FindLogicalAncestorOfType<TreeViewItem>() as Avalonia.Interactivity.Interactive ?? this)
                    .GetObservable(InputElement.DoubleTappedEvent, RoutingStrategies.Direct | RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this.FindLogicalAncestorOfType<ProjectTreeMainContentView>(), mainContentView => mainContentView!.ViewModel!.OpenFile)
                    .DisposeWith(d);
            });
    }
}
