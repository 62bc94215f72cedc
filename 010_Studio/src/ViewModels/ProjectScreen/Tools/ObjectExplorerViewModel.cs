using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reflection;
using ReactiveUI;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>
/// The object browser of a value (a context variable, a watch result, a member of either): its public
/// properties and fields, and the value itself as text, a list, a dictionary or a table.
/// </summary>
public class ObjectExplorerViewModel : ReactiveObject
{
    public ObjectExplorerViewModel(object? value)
    {
        Value = value;
        PropertyBrowser = new ObjectPropertyBrowserViewModel(value);
        Representation = new ObjectRepresentationViewModel(value);
    }

    public object? Value { get; }

    public ObjectPropertyBrowserViewModel PropertyBrowser { get; }

    public ObjectRepresentationViewModel Representation { get; }

    /// <summary>Which representation view shows the value.</summary>
    public ObjectRepresentationKind RepresentationKind => Value switch
    {
        DataTable => ObjectRepresentationKind.DataTable,
        IDictionary => ObjectRepresentationKind.Dictionary,
        IEnumerable and not string => ObjectRepresentationKind.Enumerable,
        _ => ObjectRepresentationKind.Text
    };
}

public enum ObjectRepresentationKind
{
    Text,
    Enumerable,
    Dictionary,
    DataTable
}

public class ObjectRepresentationViewModel : ReactiveObject
{
    private bool _enableWordWrap;

    public ObjectRepresentationViewModel(object? objectToRepresent)
    {
        ObjectToRepresent = objectToRepresent;
    }

    public object? ObjectToRepresent { get; }

    public bool EnableWordWrap { get => _enableWordWrap; set => this.RaiseAndSetIfChanged(ref _enableWordWrap, value); }
}

public enum PropertyKind
{
    Property,
    Field,
    Exception
}

/// <summary>The public instance properties and fields of a value; a property that throws shows its exception.</summary>
public class ObjectPropertyBrowserViewModel : ReactiveObject
{
    public ObjectPropertyBrowserViewModel(object? value)
    {
        var members = new List<ObjectPropertyViewModel>();
        if (value is not null)
        {
            var type = value.GetType();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                try
                {
                    members.Add(new ObjectPropertyViewModel(this, property.Name, property.PropertyType, property.GetValue(value), PropertyKind.Property));
                }
                catch (Exception ex)
                {
                    var error = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
                    members.Add(new ObjectPropertyViewModel(this, property.Name, property.PropertyType, error, PropertyKind.Exception));
                }
            }

            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                members.Add(new ObjectPropertyViewModel(this, field.Name, field.FieldType, field.GetValue(value), PropertyKind.Field));
            }
        }

        Properties = members;
    }

    public IReadOnlyList<ObjectPropertyViewModel> Properties { get; }

    /// <summary>The view opens another object browser on a member's value.</summary>
    public Interaction<ObjectPropertyViewModel, Unit> ShowObjectBrowser { get; } = new();
}

public class ObjectPropertyViewModel
{
    public ObjectPropertyViewModel(ObjectPropertyBrowserViewModel browser, string name, Type type, object? value, PropertyKind kind)
    {
        Name = name;
        Type = type;
        Value = value;
        Kind = kind;
        OpenObjectBrowser = ReactiveCommand.CreateFromObservable(() => browser.ShowObjectBrowser.Handle(this));
    }

    public string Name { get; }

    public Type Type { get; }

    public object? Value { get; }

    public PropertyKind Kind { get; }

    public ReactiveCommand<Unit, Unit> OpenObjectBrowser { get; }
}
