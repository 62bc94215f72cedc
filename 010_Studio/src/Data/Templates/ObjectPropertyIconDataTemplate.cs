/*
 * Selects the icon template for an object-browser entry according to its Kind (property, field or
 * exception) and builds it with the entry as data.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Data.Templates;

internal sealed class ObjectPropertyIconDataTemplate : IDataTemplate
{
    public DataTemplate? PropertyTemplate { get; set; }
    public DataTemplate? FieldTemplate { get; set; }
    public DataTemplate? ExceptionTemplate { get; set; }

    public Control? Build(object? param)
    {
        var item = param as ObjectPropertyViewModel;

        if (item is not null)
        {
            switch (item.Kind)
            {
                case PropertyKind.Property:
                    return PropertyTemplate?.Build(param);

                case PropertyKind.Field:
                    return FieldTemplate?.Build(param);

                case PropertyKind.Exception:
                    return ExceptionTemplate?.Build(param);
            }
        }

        // Reached for null, for a non-ObjectPropertyViewModel value and for any Kind outside the
        // three cases, so those inputs throw. A known kind whose template is unset returns null
        // instead.
        throw new NotImplementedException();
    }

    public bool Match(object? data)
    {
        return data is ObjectPropertyViewModel;
    }
}
