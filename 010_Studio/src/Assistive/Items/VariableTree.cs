using System.Collections.Generic;
using System.Linq;
using VALVINOR;
using VALVINOR.Engine;

namespace Studio.Assistive.Items;

/// <summary>The variables of a context as a tree: one folder per scope, one element per variable.</summary>
public class VariableTree
{
    private VariableTree(List<VariableFolder> items)
    {
        Items = items;
    }

    public List<VariableFolder> Items { get; }

    /// <param name="isExpanded">Whether the folders start open.</param>
    public static VariableTree CreateFromContext(Context context, bool isExpanded)
    {
        return new VariableTree(context.ToList()
            .GroupBy(v => v.ScopeName ?? string.Empty)
            .Select(scope => new VariableFolder(scope.Key, scope.Select(v => new VariableElement(v)).ToList()) { IsExpanded = isExpanded })
            .ToList());
    }
}

public class VariableFolder
{
    public VariableFolder(string name, List<VariableElement> items)
    {
        Name = name;
        Items = items;
    }

    public string Name { get; }

    public List<VariableElement> Items { get; }

    public bool IsExpanded { get; set; }
}

public class VariableElement
{
    public VariableElement(ContextVariable variable)
    {
        Name = variable.Name;
        VarTypeRepresentation = variable.Type.Representation();
    }

    public string Name { get; }

    public string VarTypeRepresentation { get; }

    /// <summary>What an expression editor inserts for the variable.</summary>
    public string SettableValue => Name;

    public bool IsVisible => true;

    public bool IsExpanded { get; set; }
}
