using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using Studio.Project;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Panels;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Logic;
using VALVINOR.Logic.Params;
using VALVINOR.Logic.Savers;
using Xunit;

namespace Studio.Tests;

/// <summary>
/// The variables, parameters and namespaces panels through their view models, over a script with
/// a step whose expression uses a variable.
/// </summary>
public class VariablesPanelTests
{
    private static Script ScriptWithLog(string expression)
    {
        ActivityManager.Reload();
        var script = new Script();
        var step = (ExecutableStep)StepFactory.Create(typeof(WriteLog));
        step.SetPropertyExpression(nameof(WriteLog.Text), expression);
        script.RootStep.Add(step);
        return script;
    }

    [AvaloniaFact]
    public async Task Rename_shows_the_reference_count_and_the_steps_follow_into_the_saved_file()
    {
        var script = ScriptWithLog("items.Count.ToString() + \" items\"");
        var panel = new UserVariablesPanelViewModel(script);
        await panel.AddVariableCommand.Execute();
        var variable = panel.UserVariables.Single();
        variable.Name = "items";
        variable.Type = typeof(List<int>);
        int shownCount = -1;
        panel.ShowVariableRenameDialogInteraction.RegisterHandler(context =>
        {
            shownCount = context.Input.ReferenceCount;
            context.Input.NewEntityName = "numbers";
            context.SetOutput(true);
        });
        panel.SelectedVariables.Add(variable);

        await panel.RenameVariableCommand.Execute();

        Assert.Equal(1, shownCount);
        Assert.Equal("numbers", variable.Name);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "renamed.xml");
        new FileSaver(path).SaveScript(script);
        var saved = new FileSaver(path).ReadScript(out var error)!;
        Assert.Null(error);
        Assert.Equal("numbers.Count.ToString() + \" items\"",
            saved.RootStep.Childs.Single().PropertyValues.Single(v => v.PropertyName == nameof(WriteLog.Text)).Expression);
        Assert.Equal(typeof(List<int>), saved.Variables.Single(v => v.Name == "numbers").Type);
    }

    [AvaloniaFact]
    public async Task A_duplicate_name_is_refused_and_checked_names_and_values_show_their_errors()
    {
        var script = ScriptWithLog("\"a\"");
        var variables = new UserVariablesPanelViewModel(script);
        var parameters = new ScriptParametersPanelViewModel(script);
        await variables.AddVariableCommand.Execute();
        await parameters.AddNewParameterCommand.Execute();
        var variable = variables.UserVariables.Single();
        var parameter = parameters.ScriptParameters.Single();
        Studio.ViewModels.ProjectScreen.Tools.RenameVariableViewModel? dialog = null;
        parameters.ShowParameterRenameDialog.RegisterHandler(context =>
        {
            dialog = context.Input;
            context.Input.NewEntityName = variable.Name;
            context.SetOutput(false);
        });
        parameters.SelectedParameters.Add(parameter);

        await parameters.RenameParameterCommand.Execute();

        Assert.False(dialog!.Unique);
        Assert.False(await dialog.Replace.CanExecute.FirstAsync());
        Assert.NotEqual(variable.Name, parameter.Name);

        // Typed into the grid instead, the name shows its error on both rows, and "1x" is no identifier.
        parameter.Name = variable.Name;
        Assert.True(variable.HaveNameErrors);
        Assert.True(parameter.HaveNameErrors);
        parameter.Name = "1x";
        Assert.False(variable.HaveNameErrors);
        Assert.True(parameter.HaveNameErrors);
        variable.DefaultValueExpression = "new List<int>(";
        Assert.True(variable.HaveDefaultValueErrors);
        variable.DefaultValueExpression = "new List<int>()";
        Assert.False(variable.HaveDefaultValueErrors);
    }

    [AvaloniaFact]
    public async Task Copied_variables_paste_into_another_script_under_a_free_name()
    {
        var first = new UserVariablesPanelViewModel(ScriptWithLog("\"a\""));
        await first.AddVariableCommand.Execute();
        first.UserVariables[0].Type = typeof(Dictionary<string, int>);
        first.UserVariables[0].DefaultValueExpression = "new()";
        first.SelectedVariables.Add(first.UserVariables[0]);
        var second = new UserVariablesPanelViewModel(ScriptWithLog("\"b\""));
        await second.AddVariableCommand.Execute();

        await first.CopyVariablesCommand.Execute();
        await second.PasteVariablesCommand.Execute();

        Assert.Equal(["variable", "variable1"], second.UserVariables.Select(v => v.Name));
        Assert.Equal(typeof(Dictionary<string, int>), second.UserVariables[1].Type);
        Assert.Equal("new()", second.UserVariables[1].DefaultValueExpression);
    }

    [AvaloniaFact]
    public async Task A_namespace_added_with_the_picker_makes_an_expression_compile()
    {
        var script = ScriptWithLog("\"a\"");
        var panel = new NamespacesPanelViewModel(script);
        const string expression = "Regex.IsMatch(\"abc\", \"b\")";
        Assert.ThrowsAny<Exception>(() => Coder.ExecuteExpression(expression, Coder.DefaultNamespaces.Concat(script.Namespaces), null, typeof(bool)));
        panel.ShowNameSpacesInteraction.RegisterHandler(context =>
        {
            Assert.Contains("System.Text.RegularExpressions", context.Input.Namespaces.Concat(context.Input.SelectedNamespaces ?? []).Concat(panel.AllNamespaces));
            context.Input.SelectedNamespaces = ["System.Text.RegularExpressions"];
            context.SetOutput(true);
        });

        await panel.AddScriptNamespacesCommand.Execute();

        Assert.Equal(["System.Text.RegularExpressions"], script.Namespaces);
        Assert.Equal(true, Coder.ExecuteExpression(expression, Coder.DefaultNamespaces.Concat(script.Namespaces), null, typeof(bool)));
        await panel.DeleteMouseHoverScriptNamespacesCommand.Execute("System.Text.RegularExpressions");
        Assert.Empty(script.Namespaces);
    }

    [AvaloniaFact]
    public void The_grid_shows_the_variables_and_its_remove_cell_deletes_the_selected_row()
    {
        var script = ScriptWithLog("\"a\"");
        script.Variables.Add(new Variable { Name = "first", Type = typeof(List<int>) });
        script.Variables.Add(new Variable { Name = "second", Type = typeof(int) });
        var panel = new UserVariablesPanelViewModel(script);
        var window = new Window { Content = new UserVariablesPanelView { ViewModel = panel }, Width = 800, Height = 300 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var grid = window.GetVisualDescendants().OfType<DataGrid>().Single();

        // The type cells are the views registered under the column's contract.
        Assert.Equal(["List<int>", "int"], window.GetVisualDescendants().OfType<ScriptVariableTypeView>()
            .Select(v => ((UI.Assistive.TypeItem)v.TypesComboBox.SelectedItem!).Representation).Order(StringComparer.Ordinal));
        grid.SelectedItem = script.Variables[0];
        Assert.Equal([script.Variables[0]], panel.SelectedVariables);
        window.GetVisualDescendants().OfType<UserVariablesRemoveView>().First().RemoveButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(["second"], script.Variables.Select(v => v.Name));
        window.Close();
    }

    [AvaloniaFact]
    public void The_project_namespaces_are_saved_with_the_project_and_its_expressions_compile_with_them()
    {
        var folder = Directory.CreateTempSubdirectory("studio-namespaces-").FullName;
        var project = new RobotizationProject { Name = "Usings", Directory = folder };
        project.Save();
        var screen = new Studio.ViewModels.ProjectScreen.ProjectScreenViewModel(null!);
        screen.Open(project.FilePath);
        var panel = new NamespacesPanelViewModel(ScriptWithLog("\"a\""), screen.ProjectTree, screen.ProjectTree!.Project.Namespaces);
        const string expression = "Regex.IsMatch(\"abc\", \"b\")";

        panel.ProjectNamespaces.Add("System.Text.RegularExpressions");

        Assert.True(screen.ProjectTree.IsChanged);
        screen.ProjectTree.Save();
        Assert.Equal(["System.Text.RegularExpressions"], RobotizationProject.Load(project.FilePath).Namespaces);
        Assert.Equal(true, Coder.ExecuteExpression(expression, Coder.DefaultNamespaces, null, typeof(bool)));
        Assert.DoesNotContain("System.Text.RegularExpressions", panel.DefaultNamespaces);
        panel.ProjectNamespaces.Clear();
        Assert.ThrowsAny<Exception>(() => Coder.ExecuteExpression(expression, Coder.DefaultNamespaces, null, typeof(bool)));
    }
}
