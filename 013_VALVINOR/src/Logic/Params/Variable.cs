using System.Runtime.Serialization;
using VALVINOR.Core;

namespace VALVINOR.Logic.Params
{
    /// <summary>
    /// A script variable. Like a parameter, its type is saved by name and its value only lives
    /// during a run.
    /// </summary>
    [DataContract]
    public class Variable : CheckedScriptValue
    {
        private string _name;
        private Type? _type = typeof(object);
        private object? _value;
        private string? _defaultValueExpression;
        private string? _description;

        [DataMember]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public Type? Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        [DataMember(Name = "Type")]
        private string? TypeName
        {
            get => Type?.AssemblyQualifiedName;
            set => Type = Parameter.ResolveType(value);
        }

        public object? Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        [DataMember(EmitDefaultValue = false)]
        public string? DefaultValueExpression
        {
            get => _defaultValueExpression;
            set => SetProperty(ref _defaultValueExpression, value);
        }

        [DataMember(EmitDefaultValue = false)]
        public string? Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
    }
}
