/*
 * Shows a comment step's text in a text box kept bound to the step while the view is active, and
 * moves keyboard focus to that box whenever the step-title focus signal fires.
 */
using System;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using VALVINOR.Logic;
using ReactiveUI;
using Studio.Extensions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("StepProperties")]
public partial class CommentStepPropertiesView : ReactiveUserControl<CommentStep>
{
    public CommentStepPropertiesView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // The binding is disposed with the activation scope, so a deactivated view stops
            // syncing text with its step.
            this.Bind(ViewModel, x => x.Text, y => y.CommentTextBox.Text, TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .DisposeWith(d);

            // The box is looked up by name on each signal; if none is found, focus is silently
            // skipped.
            this.GetStepTitleFocusObservable()
                .Subscribe(_ =>
                    this.Find<TextBox>(nameof(CommentTextBox))?.Focus())
                .DisposeWith(d);
        });
    }

}
