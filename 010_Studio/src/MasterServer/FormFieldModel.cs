namespace BR.Master.FormModels;

/// <summary>
/// A step property's form-field queue: the fields of a form, in order.
/// </summary>
public class FormFieldModel
{
    public List<FormField> Fields { get; set; } = new();
}

/// <summary>
/// One field of the queue: its key (Id), caption, value type, value and whether the user may edit it.
/// </summary>
public class FormField
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Type { get; set; } = "String";
    public string Value { get; set; } = string.Empty;
    public bool Editable { get; set; } = true;
}
