using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Avalonia.Headless.XUnit;
using UI.Assistive;
using UI.ViewModels.TypeBrowser;
using Xunit;

namespace UI.Tests;

/// <summary>
/// The type picker and the namespace picker, driven as their windows drive them.
/// </summary>
public class TypeBrowserTests
{
    private static readonly Type[] s_types = { typeof(string), typeof(int), typeof(Dictionary<,>), typeof(System.Text.StringBuilder) };

    // The search is throttled (250 ms) on the task pool: wait until the list settles.
    private static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        while (!condition() && DateTime.UtcNow < end)
            Thread.Sleep(20);
        Assert.True(condition());
    }

    [Fact]
    public void Every_word_of_the_search_must_occur_in_the_full_name()
    {
        var vm = new TypeBrowserViewModel(s_types);
        WaitFor(() => vm.Types.Count == 4);

        vm.SearchQuery = "system string";
        WaitFor(() => vm.Types.Count == 2);
        Assert.Equal(new[] { typeof(string), typeof(System.Text.StringBuilder) }, vm.Types.ToArray());

        vm.SearchQuery = "  int32 ";
        WaitFor(() => vm.Types.Count == 1);
        Assert.Equal(typeof(int), vm.Types[0]);
    }

    [Fact]
    public async Task A_generic_definition_opens_one_child_picker_per_parameter_and_creates_the_closed_type()
    {
        var vm = new TypeBrowserViewModel(s_types);
        var picks = new Queue<Type>(new[] { typeof(string), typeof(int) });
        // The window opens a child window, where the user picks a type and confirms with CreateType.
        vm.ShowGenericTypeBrowser.RegisterHandler(async context =>
        {
            context.Input.SelectedType = picks.Dequeue();
            await context.Input.CreateType.Execute();
            context.SetOutput(System.Reactive.Unit.Default);
        });

        vm.SelectedType = typeof(Dictionary<,>);
        Assert.True(vm.IsGenericTypeDefinition);
        var children = vm.GenericTypes.ToArray();
        Assert.Equal(new[] { "TKey", "TValue" }, children.Select(c => c.GenericParameterName));
        Assert.False(await vm.SelectGenericType.CanExecute.FirstAsync());

        // Only one argument chosen: nothing can be created yet.
        await children[0].SelectGenericType.Execute();
        Assert.Equal(typeof(string), children[0].CreatedType);
        Assert.False(await vm.CreateType.CanExecute.FirstAsync());

        await children[1].SelectGenericType.Execute();
        Assert.True(await vm.CreateType.CanExecute.FirstAsync());
        Assert.Equal(typeof(Dictionary<string, int>), await vm.CreateType.Execute());
        Assert.Equal(typeof(Dictionary<string, int>), vm.CreatedType);

        // A plain type has no children and is created as it is.
        vm.SelectedType = typeof(int);
        Assert.Null(vm.GenericTypes);
        Assert.Equal(typeof(int), await vm.CreateType.Execute());
    }

    [Fact]
    public async Task The_namespace_picker_filters_and_hands_back_the_selection()
    {
        var vm = new NamespaceBrowserViewModel(new[] { "System", "System.Collections.Generic", "System.Linq", "Newtonsoft.Json" });
        WaitFor(() => vm.Namespaces.Count == 4);

        vm.SearchQuery = "SYSTEM.";
        WaitFor(() => vm.Namespaces.Count == 2);
        Assert.Equal(new[] { "System.Collections.Generic", "System.Linq" }, vm.Namespaces.ToArray());

        vm.SearchQuery = " ";
        WaitFor(() => vm.Namespaces.Count == 4);

        // The window answers the interaction with the list box's selected items.
        vm.GetSelectedInteraction.RegisterHandler(context =>
        {
            vm.SelectedNamespaces = vm.Namespaces.Where(n => n.StartsWith("System.")).ToArray();
            context.SetOutput(System.Reactive.Unit.Default);
        });
        await vm.OkCommand.Execute();
        Assert.Equal(new[] { "System.Collections.Generic", "System.Linq" }, vm.SelectedNamespaces);
    }

    [AvaloniaFact]
    public void A_type_made_in_the_browser_joins_the_pickers_list_before_the_browse_entry()
    {
        var created = typeof(Dictionary<string, int>);
        Assert.Null(TypesManager.FindType(created));

        var item = TypesManager.AddUserType(created);
        Assert.Same(item, TypesManager.FindType(created));
        Assert.Equal("Dictionary<string, int>", item.Representation);
        Assert.Same(item, TypesManager.AvailableTypes[^2]);
        Assert.Same(TypesManager.Placeholders.NewItem, TypesManager.AvailableTypes[^1]);
    }
}
