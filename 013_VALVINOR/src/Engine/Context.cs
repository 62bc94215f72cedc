/*
 * An observable list of named script variables, looked up by exact, case-sensitive name with the
 * first match winning. Add refuses a duplicate name, while the multi-key indexer setter creates
 * the variable or updates the existing one. Both paths therefore keep names unique as long as
 * entries come through them. Coder reads these variables to declare, fill and read back generated
 * script properties.
 */
using System.Collections.ObjectModel;
using VALVINOR.Core;
using VALVINOR.Engine.Enums;

namespace VALVINOR.Engine;

public class Context : ObservableCollection<ContextVariable>
{
    internal Context()
    {
    }

    /// <summary>
    /// A deep copy clones each variable member-wise, so field changes on a copy stay local, but its
    /// Value still refers to the same object. Without deepCopy the same variable objects are shared
    /// by both contexts.
    /// </summary>
    internal Context(Context context, bool deepCopy = false)
    {
        var addMethod = deepCopy ? (ContextVariable variable) => Add(variable.Clone()) : (Action<ContextVariable>)Add;

        foreach (var variable in context)
        {
            addMethod(variable);
        }
    }

    public ContextVariable? this[string varName]
    {
        get
        {
            return this.FirstOrDefault(x => x.Name == varName);
        }
    }

    /// <summary>
    /// For a new name, only Name, Level and OnlyForChild come from the arguments. For an existing
    /// variable those stay as they are, and only scope, type, value and kind are overwritten. A
    /// null type stores object.
    /// </summary>
    public object this[string varName, string scopeName, DataElementType variableType, Type? type = null, int level = 0, bool onlyForChild = false]
    {
        set
        {
            var itm = this[varName];
            if (itm is null)
            {
                itm = new()
                {
                    Name = varName,
                    Level = level,
                    OnlyForChild = onlyForChild,
                };
                base.Add(itm);
            }
            itm.ScopeName = scopeName;
            itm.Type = type ?? typeof(object);
            itm.Value = value;
            itm.VariableType = variableType;
        }
    }

    /// <exception cref="System.Exception"></exception>
    public void Add(string name, string scopeName, DataElementType variableType, Type type, object? value = null,
        int level = 0, bool onlyForChild = false)
    {
        // A duplicate raises a plain Exception, unlike the indexer setter, which updates in place.
        if (this[name] is not null)
        {
            throw new Exception("Уже существует элемент с таким же именем!");
        }
        base.Add(new()
        {
            Name = name,
            Type = type,
            Value = value,
            Level = level,
            OnlyForChild = onlyForChild,
            ScopeName = scopeName,
            VariableType = variableType
        });
    }

    /// <summary>
    /// An unknown name is ignored.
    /// </summary>
    public void Remove(string varName)
    {
        var variable = this[varName];
        if (variable is not null)
        {
            Remove(variable);
        }
    }

    public void RemoveRange(List<string> varNames)
    {
        varNames.ForEach(n => Remove(n));
    }


    /// <summary>
    /// Each variable becomes an argument of the same name. Its Type is the full CLR name when
    /// useFullType is set, otherwise TypeRepresentation. Its Expression is the variable name only
    /// when insertArgumentNameIntoExpression is set.
    /// </summary>
    public ExpressionArguments ToExpressionArguments(bool useFullType = false, bool insertArgumentNameIntoExpression = false)
    {
        var ea = new ExpressionArguments();
        foreach (var item in this)
        {
            var arg = new ArgumentItem();
            arg.ArgumentName = item.Name;
            arg.Type = useFullType ? item.Type.FullName : item.TypeRepresentation;
            if(insertArgumentNameIntoExpression)
            {
                arg.Expression = item.Name;
            }
            ea.Add(arg);
        }
       
        return ea;
    }

    /// <summary>
    /// One shared read-only view over an empty Context, created once.
    /// </summary>
    public static ReadOnlyObservableCollection<ContextVariable> Empty { get; } = new(new Context());
}
