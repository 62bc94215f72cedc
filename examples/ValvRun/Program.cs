// ValvRun: the engine's README example.
//   ValvRun --list                         prints the activity catalogue
//   ValvRun <script.evvivio> ['{"n":5}']   runs a script file with parameter values given as JSON,
//                                          prints its log lines and its final variables and
//                                          parameters; exits 1 when the script fails, 2 when the
//                                          file or the parameters are wrong.
using Activities.Interactive;
using Desktop.Core.Extensions;
using Images.Core.Extensions;
using Newtonsoft.Json.Linq;
using ObsaNex.Assemblies;
using Splat;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Extensions;
using VALVINOR.Logic.Savers;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: ValvRun --list | ValvRun <script.evvivio> [json-parameters]");
    return 2;
}

// The activity catalogue loads the activity packs through this service.
Locator.CurrentMutable.RegisterConstant<IAssemblyLoadContextService>(new AssemblyLoadContextService());
// The services the desktop activities resolve when they are created, as the Studio and the Agent
// register them, and the script dialogs; with no X display the desktop pack stays out of the catalogue.
Locator.CurrentMutable.RegisterFileSystem();
if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
    Locator.CurrentMutable.RegisterXdo().BuildsDesktopSplatRegistrations().RegisterMouseEmulator().RegisterVirtualScreen()
        .RegisterLazySingletonAnd<IMessage<MessageBox>>(() => new Interactive.Avalonia.MessageBox())
        .RegisterLazySingletonAnd<IMessage<InputBox>>(() => new Interactive.Avalonia.InputBox());
ActivityManager.Reload();

if (args[0] == "--list")
{
    foreach (var activity in ActivityManager.List)
    {
        Console.WriteLine($"{activity.FullName}\t{activity.ScreenName}");
    }

    return 0;
}

var path = Path.GetFullPath(args[0]);
var script = new FileSaver(path).ReadScript(out var readError);
if (script is null)
{
    Console.Error.WriteLine($"can't read {path}: {readError?.Message}");
    return 2;
}

try
{
    foreach (var (name, token) in args.Length > 1 ? JObject.Parse(args[1]) : new JObject())
    {
        var parameter = script.Params.FirstOrDefault(p => p.Name == name)
                        ?? throw new ArgumentException($"the script has no parameter '{name}'");
        var value = token!.ToObject(parameter.Type ?? typeof(object));
        // ToObject converts (3.5 to 4, true to 1): a value that doesn't come back as it was given has the wrong type.
        if (value is not null && !JToken.DeepEquals(JToken.FromObject(value), token))
            throw new ArgumentException($"'{name}' is of type {parameter.Type?.Name}, not {token.ToString(Newtonsoft.Json.Formatting.None)}");
        parameter.Value = value;
    }
}
catch (Exception ex)
{
    Console.Error.WriteLine($"bad parameters {args[1]}: {ex.Message}");
    return 2;
}

var failed = false;
var manager = new ExecutionManager { Directory = Path.GetDirectoryName(path) };
manager.OnLog += (_, e) => Console.WriteLine($"[{e.Level}] {e.FormattedMessage}");
manager.OnScriptException += info =>
{
    failed = true;
    Console.Error.WriteLine($"script error at {info}: {info.Exception.Message}");
};
manager.OnRuntimeException += info =>
{
    failed = true;
    Console.Error.WriteLine($"runtime error: {info.Exception.Message}");
};

await manager.StartAsync(script, null, null, false);

foreach (var variable in manager.Context)
{
    Console.WriteLine($"{variable.Name}={variable.Value}");
}

return failed ? 1 : 0;
