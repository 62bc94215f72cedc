using System.Text;

namespace CodeContractor.Helpers;

public static class TypeHelper
{
    private static readonly Dictionary<Type, string> _keywords = new()
    {
        [typeof(bool)] = "bool",
        [typeof(byte)] = "byte",
        [typeof(sbyte)] = "sbyte",
        [typeof(char)] = "char",
        [typeof(decimal)] = "decimal",
        [typeof(double)] = "double",
        [typeof(float)] = "float",
        [typeof(int)] = "int",
        [typeof(uint)] = "uint",
        [typeof(long)] = "long",
        [typeof(ulong)] = "ulong",
        [typeof(short)] = "short",
        [typeof(ushort)] = "ushort",
        [typeof(object)] = "object",
        [typeof(string)] = "string",
        [typeof(void)] = "void",
    };

    /// <summary>
    /// The type as C# writes it: keywords for built-in types, T? for Nullable&lt;T&gt;, T[] for arrays,
    /// Name&lt;A, B&gt; for generics and Outer.Inner for nested types. With fullName the namespace
    /// is written too, so the text can be used as a type in generated code.
    /// </summary>
    public static string GetRepresentation(Type type, bool fullName)
    {
        if (_keywords.TryGetValue(type, out var keyword))
        {
            return keyword;
        }

        if (type.IsGenericParameter)
        {
            return type.Name;
        }

        if (type.IsArray)
        {
            var rank = type.GetArrayRank();
            return GetRepresentation(type.GetElementType()!, fullName) + "[" + new string(',', rank - 1) + "]";
        }

        if (type.IsPointer || type.IsByRef)
        {
            return GetRepresentation(type.GetElementType()!, fullName) + (type.IsPointer ? "*" : "");
        }

        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying is not null)
        {
            return GetRepresentation(underlying, fullName) + "?";
        }

        var genericArguments = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
        return AppendName(new StringBuilder(), type, genericArguments, fullName).ToString();
    }

    /// <summary>
    /// A nested type's generic arguments include those of its declaring types, in order; each
    /// level takes its own share.
    /// </summary>
    private static StringBuilder AppendName(StringBuilder sb, Type type, Type[] genericArguments, bool fullName)
    {
        var declaringCount = 0;
        if (type.IsNested && type.DeclaringType is { } declaring)
        {
            declaringCount = declaring.IsGenericType ? declaring.GetGenericArguments().Length : 0;
            AppendName(sb, declaring, genericArguments.Take(declaringCount).ToArray(), fullName).Append('.');
        }
        else if (fullName && !string.IsNullOrEmpty(type.Namespace))
        {
            sb.Append(type.Namespace).Append('.');
        }

        var name = type.Name;
        var tick = name.IndexOf('`');
        sb.Append(tick >= 0 ? name[..tick] : name);

        var own = genericArguments.Skip(declaringCount).ToArray();
        if (own.Length > 0 && tick >= 0)
        {
            sb.Append('<')
              .Append(string.Join(", ", own.Select(argument => type.IsGenericTypeDefinition && argument.IsGenericParameter
                  ? argument.Name
                  : GetRepresentation(argument, fullName))))
              .Append('>');
        }

        return sb;
    }
}
