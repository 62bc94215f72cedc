/*
 * Chooses an icon template for a System.Type by testing, in this order, whether it is a class, a
 * value type or an interface. It builds the first match with the type as data.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace Studio.Data.Templates;

public sealed class TypeIconDataTemplate : IDataTemplate
{
    public IDataTemplate? ClassTemplate { get; set; }
    public IDataTemplate? ValueTypeTemplate { get; set; }
    public IDataTemplate? InterfaceTemplate { get; set; }

    public Control? Build(object? param)
    {
        var item = param as Type;

        if (item is not null)
        {
            if (item.IsClass)
            {
                return ClassTemplate?.Build(param)!;
            }

            if (item.IsValueType)
            {
                return ValueTypeTemplate?.Build(param)!;
            }

            if (item.IsInterface)
            {
                return InterfaceTemplate?.Build(param)!;
            }
        }

        // Null, a non-Type value, or a Type that passes none of the three checks ends here with no
        // control.
        return null;
    }

    public bool Match(object? data)
    {
        return data is Type;
    }
}
