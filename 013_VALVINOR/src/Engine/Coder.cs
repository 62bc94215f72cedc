/*
 * Compiles and runs user C# expressions at run time, and provides editor help for them. To
 * execute, each expression becomes a method named Execute plus its index inside a generated class
 * Script, whose public properties mirror the Context variables. The class is compiled by a new
 * CSExpressionExecutor and the variable values are copied in. The methods then run in list order
 * and the properties are copied back out, so an expression that assigns a variable changes the
 * Context. For completion, signature help and type lookup, the variables are declared in front of
 * the code and the text goes to one shared RoslynCompletion.
 */
using VALVINOR.Core;
using CodeContractor;
using CodeContractor.Completion;
using CodeContractor.Exceptions;
using CodeContractor.Helpers;
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using System.Text;
using VALVINOR.Engine.Exceptions;
using VALVINOR.XPath;

namespace VALVINOR.Engine;

public static class Coder
{
    /// <summary>
    /// buildExecutingScript writes the class name literally as Script, and EvaluateCode and
    /// AnalyzeCode look the class up by this value, so the two must match.
    /// </summary>
    private const string ScriptClassName = "Script";

    /// <summary>
    /// This is the default using list; SetNamespaces replaces it as a whole and DefaultNamespaces
    /// exposes it.
    /// </summary>
    private static string[] _namespaces = new[]
    {
        "System",
        "System.IO",
        "System.Collections.Generic",
        "System.Linq",
        "System.Data",
        "System.Xml.Linq"
    };

    static Coder()
    {
        _ = new DataTable().AsEnumerable(); // Пришлось добавить, иначе появялется MissingMethodException: Method not found: 'System.Data.DataTableExtensions.AsEnumerable'.
        _roslynCompletion = new();
    }

    /// <summary>
    /// Each read wraps the current array in a new read-only view, so it always shows whatever
    /// SetNamespaces last stored.
    /// </summary>
    public static ReadOnlyCollection<string> DefaultNamespaces => new ReadOnlyCollection<string>(_namespaces);

    /// <summary>
    /// Holds the cached completion list for requests that do not end in a dot; GetComplitionList
    /// fills it once and reuses it while it holds any item.
    /// </summary>
    internal static List<CompletionItemImpl>? CompletionItems { get; set; }

    /// <summary>
    /// This is the prefix of the generated method names. buildExecutingScript and
    /// ExecuteExpressions both append the same zero-based index, so Execute2 belongs to the third
    /// expression.
    /// </summary>
    private static readonly string ExecuteMethodName = "Execute";

    /// <summary>
    /// Built once in the static constructor and shared by every completion, overload and type
    /// query.
    /// </summary>
    private static readonly RoslynCompletion _roslynCompletion;


    public static void SetNamespaces(IEnumerable<string> namespaces)
    {
        _namespaces = namespaces.ToArray();
    }


    /// <summary>
    /// position is passed by reference into PrependVariables, which shifts it so it still points at
    /// the same character of the user's code after the declarations are added.
    /// </summary>
    public static List<CompletionItemImpl> GetComplitionList(string code, int position, Context visibleVars, IEnumerable<string> namespaces)
    {
        var src = PrependVariables(code, ref position, visibleVars);

        // Text ending in a dot is always completed afresh, using the shifted position.
        if (code.EndsWith("."))
        {
            var completion = _roslynCompletion.Complete(src, position, namespaces);

            var list = new List<CompletionItemImpl>();

            foreach (var item in completion)
            {
                list.Add(new CompletionItemImpl(item));
            }

            return list;
        }
        else
        {
            // Any other request reuses CompletionItems once it has items, so later requests get
            // that first list whatever their code or position. Only a null or empty cache triggers
            // a new completion.
            if (CompletionItems == null || !CompletionItems.Any())
            {
                CompletionItems = new List<CompletionItemImpl>();
                var completionItems = _roslynCompletion.Complete(src, position, namespaces);
                
                foreach (var item in completionItems)
                {
                    CompletionItems.Add(new CompletionItemImpl(item));
                }
            }
            return CompletionItems;
        }
    }

    public static async Task<IList<MethodInfoItemImpl>> GetMethodOverloadsAsync
        (string code, int position, Context visibleVars, IEnumerable<string> namespaces)
    {
        // The visible variables are declared before the code so the helper can resolve them, and
        // each method signature it finds at the shifted position is wrapped for the caller.
        var newCode = PrependVariables(code, ref position, visibleVars);

        var methods = await _roslynCompletion.TryGetMethodInfoAsync(newCode, position, namespaces);

        return methods.Select(m => new MethodInfoItemImpl(m)).ToArray();
    }

    /// <summary>
    /// Wraps the expression in a throwaway class whose fields mirror the context variables, so the
    /// names in the expression resolve, and then asks the helper for the type of the returned
    /// expression. A null context adds no fields.
    /// </summary>
    public static Type? GetExpressionType(string expression, Context context, IEnumerable<string> namespaces, bool isLoop = false)
    {
        var scrSb = new StringBuilder();

        foreach (var ns in namespaces)
        {
            scrSb.AppendLine($"using {ns};");
        }

        scrSb.AppendLine("namespace GetExpressionType" + "{" + "  class Program"
                         + "      " + "{");

        if (context is not null)
        {
            foreach (var variable in context)
            {
                scrSb.AppendLine($"private {TypeHelper.GetRepresentation(variable.Type, true)} {variable.Name};");
            }
        }

        scrSb.AppendLine("private void Main()" + "   " + "{");

        // In loop mode the element type is wanted, so the expression is wrapped in
        // FirstOrDefault(). If that gives no type, the same text is retried with [0] in place of
        // the call.
        if (isLoop)
        {
            scrSb.AppendLine($"return {expression}.FirstOrDefault();");
        }
        else
        {
            scrSb.AppendLine($"return {expression};");
        }

        scrSb.AppendLine("}" + "}" + "}");
        var expType = _roslynCompletion.GetExpressionType(scrSb.ToString());

        if (expType is null && isLoop)
        {
            expType = _roslynCompletion.GetExpressionType(scrSb.Replace("return " + expression + ".FirstOrDefault();", "return " + expression + "[0];").ToString());
        }

        // An unresolved type falls back to object rather than null.
        if (expType is null)
        {
            return typeof(object);
        }

        return expType;
    }



    /// <summary>
    /// Runs one expression as Execute0 and returns its value. With a null returnType the generated
    /// method is void and the result is null.
    /// </summary>
    public static object? ExecuteExpression(string expression, IEnumerable<string> namespaces, Context? context = null, Type? returnType = null)
    {
        return ExecuteExpressions(new() { (expression, returnType) }, context, namespaces)[0];
    }

    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="CodeContractor.Exceptions.CompilationException"></exception>
    public static void CalculateExpressionArguments(ExpressionArguments args, IEnumerable<string> namespaces, Context? context = null)
    {
        if (args is null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        // Expressions are queued in argument order, skipping those equal to null. The second loop
        // skips the same arguments, so values[index] lines up with each remaining argument.
        var expressions = new List<(string expression, Type? type)>();

        // Clearing first stops values from an earlier call from surviving for arguments that are
        // no longer present.
        args.ExecutedValues.Clear();
        foreach (var argument in args)
        {
            // A blank expression is rewritten on the caller's argument itself. A resolvable value
            // type gets default(FullName) and anything else gets the literal null. For example, a
            // blank System.Int32 becomes default(System.Int32) and evaluates to 0, while a blank
            // System.String becomes null.
            if (string.IsNullOrWhiteSpace(argument.Expression))
            {
                var type = Type.GetType(argument.Type);

                argument.Expression = type is { FullName: not null, IsValueType: true }
                    ? "default(" + type.FullName + ")" : "null";
            }
            if (argument.Expression != "null")
            {
                // Every queued expression is compiled with return type object, so value types come
                // back boxed.
                expressions.Add((argument.Expression, typeof(object)));
            }
        }

        // All remaining arguments are evaluated in one generated script, so a single compilation
        // serves them all.
        var values = ExecuteExpressions(expressions, context, namespaces);
        var index = 0;
        foreach (var argument in args)
        {
            // Arguments left as null get a fresh value instead: an empty string for System.String,
            // otherwise Activator.CreateInstance of the resolved type. A type name that does not
            // resolve stores nothing for that argument.
            if (string.IsNullOrWhiteSpace(argument.Expression) || argument.Expression == "null")
            {
                var type = Type.GetType(argument.Type);
                if (type is not null)
                {
                    args.ExecutedValues[argument.ArgumentName] = type.Equals(typeof(string)) ? "" : Activator.CreateInstance(type);
                }
                continue;
            }
            args.ExecutedValues[argument.ArgumentName] = values[index++];
        }
    }

    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="VALVINOR.Engine.Exceptions.XPathAttributeCompilationException"></exception>
    public static XPathSettings CalculateXPathSettings(XPathSettings settings, IEnumerable<string> namespaces, Context? context = null)
    {
        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Only the clone is compiled and returned.
        settings = settings.Clone();

        // Each enabled attribute's Compile receives a callback that evaluates an expression
        // through ExecuteExpression with return type object; disabled attributes are not passed to
        // Compile.
        foreach (var attribute in settings.ExpressionAttributes.Where(attr => attr.IsEnabled))
        {
            try
            {
                attribute.Compile((expr) => ExecuteExpression(expr, namespaces, context, typeof(object)));
            }
            catch
            {
                // Any failure is reported as XPathAttributeCompilationException carrying the
                // attribute, and the attributes after it are not compiled.
                throw new XPathAttributeCompilationException(attribute);
            }
        }

        return settings;
    }

    /// <summary>
    /// Compiles a whole Script class with no variables. On compilation errors it returns null and
    /// fills errors; any other exception propagates.
    /// </summary>
    internal static object? TryCompileClass(string code, out IReadOnlyCollection<CompilationError> errors)
    {
        object? scriptClassInstance = null;
        try
        {
            scriptClassInstance = getScriptClassInstance(code, new());
            errors = Array.Empty<CompilationError>();
        }
        catch (CompilationException ex)
        {
            errors = ex.Errors;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        return scriptClassInstance;
    }

    /// <summary>
    /// Reports diagnostics for the class named Script without creating or running it.
    /// </summary>
    internal static IReadOnlyCollection<CompilationError> AnalyzeClass(string code)
    {
        return GetExpressionExecutor().AnalyzeCode(code, ScriptClassName);
    }

    internal static object?[] ExecuteExpressions(List<(string expression, Type? type)> expressions, Context? context, IEnumerable<string> namespaces)
    {
        var result = new object?[expressions.Count];
        // With a null context, a new empty Context is used to build and fill the script, and no
        // values are copied back.
        var script = getScriptClassInstance(buildExecutingScript(expressions, context ?? new(), namespaces), context ?? new());

        var i = 0;

        // The methods run in list order on one instance, so a variable assigned by Execute0 is
        // already changed when Execute1 runs.
        foreach (var expression in expressions)
        {

            // A null type marks a void method that runs only for its side effects; its slot in
            // result stays null.
            if (expression.type is null)
            {
                script.GetType().GetMethod($"{ExecuteMethodName}{i}")!.Invoke(script, null);
            }
            else
            {
                result[i] = (script.GetType().GetMethod($"{ExecuteMethodName}{i}")!.Invoke(script, null));
            }
            i++;
        }
        // Property values are copied back so that assignments made inside the expressions reach
        // the caller's Context.
        if (context is not null)
        {
            foreach (var variable in context)
            {
                // Variables named null are skipped here just as in buildExecutingScript and
                // getScriptClassInstance. All three must agree, because the ! on GetProperty
                // expects a property for every other name.
                if (variable.Name != "null")
                {
                    variable.Value = script.GetType().GetProperty(variable.Name)!.GetValue(script);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Compiles the script text into an instance of the Script class, then copies each context
    /// value into the property of the same name.
    /// </summary>
    private static object getScriptClassInstance(string scriptText, Context context)
    {
        var scriptObject = GetExpressionExecutor().EvaluateCode(scriptText, ScriptClassName);
        foreach (var variable in context)
        {
            if (variable.Name != "null")
            {
                scriptObject.GetType().GetProperty(variable.Name)!.SetValue(scriptObject, variable.Value);
            }
        }
        return scriptObject;
    }

    /// <summary>
    /// Example: if the declarations add 30 characters, a caret at 4 in the user's code moves to 34
    /// in the returned text. A null context adds nothing and leaves position unchanged.
    /// </summary>
    private static string PrependVariables(string code, ref int position, Context context)
    {
        var srcSB = new StringBuilder();
        if (context != null)
        {
            foreach (var item in context)
            {
                srcSB.AppendLine($"{TypeHelper.GetRepresentation(item.Type, true)} {item.Name};");
            }
            position += srcSB.Length;
        }
        srcSB.Append(code);

        return srcSB.ToString();
    }

    /// <summary>
    /// Example: a variable x with expressions [("x + 1", object), ("Print(x)", null)] gives class
    /// Script with a property x, a method Execute0 returning object whose body is return x + 1;,
    /// and a void Execute1 whose body is Print(x);. Each expression becomes one statement, so it
    /// needs no trailing semicolon.
    /// </summary>
    private static string buildExecutingScript(List<(string expression, Type? type)> expressions, Context context, IEnumerable<string> namespaces)
    {
        var sb = new StringBuilder();

        foreach (var ns in namespaces)
        {
            sb.AppendLine($"using {ns};");
        }

        sb.AppendLine("public class Script {");

        foreach (var variable in context)
        {
            if (variable.Name != "null")
            {
                sb.Append("public");
                sb.Append(" ");
                sb.Append(TypeHelper.GetRepresentation(variable.Type, true));
                sb.Append(" ");
                sb.Append(variable.Name);
                sb.AppendLine(" { get; set; }");
            }
        }

        var i = 0;

        foreach (var expression in expressions)
        {
            var methodVariable = $"{ExecuteMethodName}{i}()";

            if (expression.type is null)
            {
                sb.AppendLine($"public void {methodVariable}");
            }
            else
            {
                sb.AppendLine($"public {TypeHelper.GetRepresentation(expression.type, true)} {methodVariable}");
            }
            sb.AppendLine("{");

            if (expression.type is not null)
            {
                sb.Append("return ");
            }
            sb.AppendLine(expression.expression + ";");

            sb.AppendLine("}");
            i++;
        }

        sb.Append("}");

        return sb.ToString();
    }

    /// <summary>
    /// Each compile or analysis gets its own new executor; none is cached.
    /// </summary>
    private static CSExpressionExecutor GetExpressionExecutor()
    {
        return new();
    }
}
