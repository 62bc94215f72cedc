using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using VALVINOR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A comment step: its text is edited on the node.
/// </summary>
public sealed partial class CommentNodeViewModel : SingleNodeViewModel
{
    public CommentNodeViewModel(ContainerNodeViewModel? parent, CommentStep step, FlowchartViewModel flowchart)
        : base(parent, step, flowchart)
    {
        Comment = step.Text;

        this.WhenAnyValue(x => x.Comment).Subscribe(text => step.Text = text ?? "");
    }

    [Reactive] public partial string? Comment { get; set; }
}
