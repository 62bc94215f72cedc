using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using VALVINOR.Logic.Steps;
using VALVINOR.Logic.Steps.Events;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Engine.Tests;

public class ScriptModelTests
{
    private static string TempFile() => Path.Combine(Path.GetTempPath(), $"model-{Guid.NewGuid():N}.evvivio");

    private static Script BuildScript()
    {
        var @if = Step<If>(("Condition", "=n > 0"));
        @if.Child<IfTrue>().Add(Step<Assign>(("Value", "=n + 1"), ("To", "=n")));
        var sleep = Step<Sleep>(("Count", 250)).Option(1);
        var comment = (CommentStep)StepFactory.Create(typeof(Comment));
        comment.Text = "note";

        var script = Script(@if, sleep, comment);
        script.Params.Add(new Parameter { Name = "n", Type = typeof(int), DefaultValueExpression = "5" });
        script.Variables.Add(new VALVINOR.Logic.Params.Variable { Name = "s", Type = typeof(string), DefaultValueExpression = "\"a\"" });
        return script;
    }

    [Fact]
    public void A_saved_script_reads_back_with_its_steps_options_values_and_expressions()
    {
        var path = TempFile();
        new FileSaver(path).SaveScript(BuildScript());

        var script = new FileSaver(path).ReadScript(out var exception);

        Assert.Null(exception);
        var steps = script!.RootStep.Childs;
        var @if = Assert.IsType<ExecutableStep>(steps[0]);
        Assert.Equal(typeof(If), @if.ActivityType);
        Assert.Equal("n > 0", @if.PropertyValues.Single(v => v.PropertyName == "Condition").Expression);
        var assign = Assert.IsType<ExecutableStep>(@if.Child<IfTrue>().Childs.Single());
        Assert.Equal("n + 1", assign.PropertyValues.Single(v => v.PropertyName == "Value").Expression);
        Assert.Same(@if.Child<IfTrue>(), assign.Parent);
        var sleep = Assert.IsType<ExecutableStep>(steps[1]);
        Assert.Equal(1, sleep.SelectedOptionId);
        Assert.Equal(250, sleep.PropertyValues.Single(v => v.PropertyName == "Count").Value);
        Assert.Equal("note", Assert.IsType<CommentStep>(steps[2]).Text);
        Assert.Equal(("n", typeof(int), "5"), (script.Params[0].Name, script.Params[0].Type, script.Params[0].DefaultValueExpression));
        Assert.Equal(typeof(string), script.Variables.Single().Type);
        Assert.Equal(Path.GetFileNameWithoutExtension(path), script.Name);
    }

    [Fact]
    public void A_step_of_an_unknown_activity_reads_back_as_UnresolvedStep()
    {
        var path = TempFile();
        new FileSaver(path).SaveScript(BuildScript());
        File.WriteAllText(path, File.ReadAllText(path).Replace(typeof(Sleep).FullName!, "Missing.Pack.Activity"));

        var script = new FileSaver(path).ReadScript(out var exception);

        Assert.Null(exception);
        Assert.IsType<UnresolvedStep>(script!.RootStep.Childs[1]);
        Assert.IsType<CommentStep>(script.RootStep.Childs[2]);
    }

    [Fact]
    public void A_damaged_file_gives_the_exception_out()
    {
        var path = TempFile();
        File.WriteAllText(path, "<Script><RootStep>");

        Assert.Null(new FileSaver(path).ReadScript(out var exception));
        Assert.NotNull(exception);
    }

    [Fact]
    public void Adding_inserting_and_detaching_renumber_and_raise_manipulation_events()
    {
        var script = Script();
        var root = script.RootStep;
        var events = new List<StepManipulationEventArgs>();
        root.OnStepManipulation += (_, e) => events.Add(e);
        var a = Step<Sleep>();
        var b = Step<Sleep>();
        var c = Step<Sleep>();

        root.Add(new AbstractStep[] { a, c });
        root.Insert(1, new AbstractStep[] { b });
        Assert.Equal(new[] { 0, 1, 2 }, new[] { a.Index, b.Index, c.Index });

        a.Detach();
        Assert.Equal(new[] { 0, 1 }, new[] { b.Index, c.Index });
        Assert.Null(a.Parent);
        Assert.Equal(
            new[] { StepManipulationType.Add, StepManipulationType.Add, StepManipulationType.Delete },
            events.Select(e => e.ManipulationType));
        Assert.Same(a, events[2].Steps.Single());

        // A step inserted at the place it already holds stays there.
        root.Insert(0, new AbstractStep[] { b });
        root.Insert(1, new AbstractStep[] { c });
        Assert.Equal(new AbstractStep[] { b, c }, root.Childs);
    }

    [Fact]
    public void Changing_a_property_value_raises_an_event_with_the_old_and_new_state()
    {
        var script = Script(Step<Sleep>(("Count", 1)));
        var step = (ExecutableStep)script.RootStep.Childs[0];
        PropertyValueChangeEventArgs? change = null;
        script.RootStep.OnStepManipulation += (_, e) => change = e as PropertyValueChangeEventArgs;

        step.SetPropertyExpression("Count", "2 * 3");

        Assert.Equal((1, (string?)null, "2 * 3"), (change!.OldValue, change.OldExpression, change.NewExpression));
        Assert.Equal(StepPropertyValueDataType.Expression, change.StepPropertyValue.DataType);
    }
}
