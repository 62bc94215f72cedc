using System.Runtime.Serialization;
using VALVINOR.Core;

namespace VALVINOR.Logic
{
    /// <summary>
    /// A script parameter. Its type is saved by name and its value is not saved: a run sets Value
    /// (or computes DefaultValueExpression) and reads it back afterwards.
    /// </summary>
    [DataContract]
    public class Parameter : CheckedScriptValue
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
            set => Type = ResolveType(value);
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

        /// <summary>
        /// Finds a saved type name among the loaded assemblies as well (activity packs are loaded
        /// into their own contexts, which Type.GetType does not search).
        /// </summary>
        internal static Type? ResolveType(string? typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            var type = Type.GetType(typeName, false);
            if (type != null)
                return type;

            var fullName = typeName.Split(", ")[0];
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(fullName, false))
                .FirstOrDefault(found => found != null) ?? typeof(object);
        }
    }
}
