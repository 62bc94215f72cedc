// Stand-in for the Master orchestration server (the server that commands other machines), which is not
// rebuilt here. It serves only what ObsaNex.MasterConnection calls: the token endpoints, the version, the
// runner hub (its GetLicense always refuses), the queue-confirm route and the three Idp routes; and for the Agent
// (017): the agent hub (AgentHub.cs) and the /api/Agents routes that ask a connected Agent to start a robot, stop it
// or disconnect, and give back what the Agent reported; and for the Studio: the /api/Projects routes (Projects.cs).
// Settings (command line, e.g. --urls http://127.0.0.1:5000 --Login admin --Password admin):
//   urls (default http://127.0.0.1:5000), Login and Password (default admin/admin), Version (default 1.0.0),
//   TokenLifetimeSeconds (default 3600).
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using MasterServer;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5000");
builder.Services.AddSignalR();
builder.Services.AddSingleton<Agents>();
builder.Services.AddSingleton<Projects>();

string login = builder.Configuration["Login"] ?? "admin";
string password = builder.Configuration["Password"] ?? "admin";
string version = builder.Configuration["Version"] ?? "1.0.0";
var tokens = new Tokens(TimeSpan.FromSeconds(builder.Configuration.GetValue("TokenLifetimeSeconds", 3600)));
var confirmedQueueItems = new ConcurrentDictionary<Guid, QueueItemConfirm>();
var idpResults = new ConcurrentDictionary<string, IdpResult>();

var app = builder.Build();

// Everything but the token endpoints needs a valid token: a Bearer header, or access_token in the query
// (SignalR sends it so on WebSockets).
app.Use(async (context, next) =>
{
    if (!context.Request.Path.StartsWithSegments("/api/Token"))
    {
        string? header = context.Request.Headers.Authorization;
        string? token = header?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true ? header[7..].Trim() : context.Request.Query["access_token"];
        string? subject = tokens.Validate(token);
        if (subject is null)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsync("A valid access token is required.");
            return;
        }
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, subject)], "Bearer"));
    }
    await next(context);
});

IResult TokenFor(string subject) => Results.Json(new Dictionary<string, string> { ["access_token"] = tokens.Issue(subject) });
IResult Login(string? user, string? pass) => user == login && pass == password
    ? TokenFor(user)
    : Results.Text("Invalid login or password.", statusCode: StatusCodes.Status401Unauthorized);

// The Runner's login form (IMasterApi.RequestTokenAsync).
app.MapPost("/api/Token", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    return Login(form["username"], form["password"]);
});
// A machine's token (HubConnectionFactory): form machinekey=<id>.
app.MapPost("/api/Token/Machine", async (HttpRequest request) =>
{
    string? machineKey = (await request.ReadFormAsync())["machinekey"];
    return string.IsNullOrWhiteSpace(machineKey)
        ? Results.Text("A machine key is required.", statusCode: StatusCodes.Status400BadRequest)
        : TokenFor(machineKey);
});
// A user's token (HubApiConnectionFactory): JSON {"UserName","Password"}.
app.MapPost("/api/Token/User", (UserCredentials credentials) => Login(credentials.UserName, credentials.Password));

app.MapGet("/api/Version", () => Results.Text(version));

app.MapHub<RunnerHub>("/runnerHub");
app.MapHub<AgentHub>("/agentHub");

// Requests to a connected Agent (its UID is the machine key it signed in with).
IResult NotConnected(string uid) => Results.Text($"Agent {uid} is not connected.", statusCode: StatusCodes.Status404NotFound);
// Multipart form: file (the script zip), entryPoint (the script inside it), parameters (JSON of the script's
// parameter values, optional), inputParams (JSON of the run's settings such as AgentLogin, optional).
app.MapPost("/api/Agents/{uid}/StartRobot", async (string uid, HttpRequest request, Agents agents, IHubContext<AgentHub> hub) =>
{
    if (!agents.IsConnected(uid))
        return NotConnected(uid);
    IFormCollection form = await request.ReadFormAsync();
    IFormFile? file = form.Files["file"];
    string? entryPoint = form["entryPoint"];
    if (file is null || string.IsNullOrWhiteSpace(entryPoint))
        return Results.Text("A script zip (file) and its entry script (entryPoint) are required.", statusCode: StatusCodes.Status400BadRequest);
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    string inputParams = form["inputParams"].ToString() is { Length: > 0 } text ? text : "{}";
    JsonElement input;
    try
    {
        input = JsonDocument.Parse(inputParams).RootElement;
    }
    catch (JsonException ex)
    {
        return Results.Text("inputParams is not JSON: " + ex.Message, statusCode: StatusCodes.Status400BadRequest);
    }
    await hub.Clients.User(uid).SendAsync("StartRobot", new StartRobotRequest(bytes.ToArray(), null, entryPoint, form["parameters"].ToString(), input));
    return Results.Text($"Start request sent to agent {uid}.");
});
app.MapPost("/api/Agents/{uid}/StopRobot", async (string uid, Agents agents, IHubContext<AgentHub> hub) =>
{
    if (!agents.IsConnected(uid))
        return NotConnected(uid);
    await hub.Clients.User(uid).SendAsync("StopRobot");
    return Results.Text($"Stop request sent to agent {uid}.");
});
app.MapPost("/api/Agents/{uid}/Disconnect", async (string uid, Agents agents, IHubContext<AgentHub> hub) =>
{
    if (!agents.IsConnected(uid))
        return NotConnected(uid);
    await hub.Clients.User(uid).SendAsync("Disconnect");
    return Results.Text($"Disconnect request sent to agent {uid}.");
});
// What the Agent reported, in order: Connected/Disconnected, Log (level, message), GetLicense, NoVacantLicense,
// RobotException, RobotStopped, RobotFinished (message: the result JSON).
app.MapGet("/api/Agents/{uid}/Events", (string uid, Agents agents) => Results.Json(agents.Events(uid)));

app.MapPost("/api/Queues/ConfirmQueueItemProcessFinishExt", (QueueItemConfirm item) =>
{
    if (item.QueueItemId == Guid.Empty)
        return Results.Text("QueueItemId is required.", statusCode: StatusCodes.Status400BadRequest);
    return confirmedQueueItems.TryAdd(item.QueueItemId, item)
        ? Results.Text($"Queue item {item.QueueItemId} confirmed.")
        : Results.Text($"Queue item {item.QueueItemId} is already confirmed.", statusCode: StatusCodes.Status409Conflict);
});

// Idp: no recognition engine here; a result gives back what was sent (name and text of the file).
async Task<IdpResult?> ReadIdpFile(HttpRequest request, string template)
{
    IFormFile? file = (await request.ReadFormAsync()).Files["file"];
    if (file is null)
        return null;
    using var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8);
    return new IdpResult(template, file.FileName, await reader.ReadToEndAsync());
}
IResult NoFile() => Results.Text("A file is required.", statusCode: StatusCodes.Status400BadRequest);

app.MapPost("/api/Idp/Recognize/{template}", async (string template, HttpRequest request) =>
    await ReadIdpFile(request, template) is { } result ? Results.Json(result) : NoFile());
app.MapPost("/api/Idp/Files/{process}", async (string process, HttpRequest request) =>
{
    if (await ReadIdpFile(request, process) is not { } result)
        return NoFile();
    string id = Guid.NewGuid().ToString();
    idpResults[id] = result;
    return Results.Json(id);
});
app.MapGet("/api/Idp/ResultById/{id}", (string id) => idpResults.TryGetValue(id, out IdpResult? result)
    ? Results.Json(result)
    : Results.Text($"No result with id {id}.", statusCode: StatusCodes.Status404NotFound));

// The Studio's Master projects (Projects.cs): type is Project, ProjectTemplate, ScriptTemplate or Dependency.
app.MapGet("/api/Projects", (string? type, Projects projects) => Results.Json(projects.List(type)));
app.MapGet("/api/Projects/{id}", (string id, Projects projects) => projects.Get(id) is { } project
    ? Results.Json(project)
    : Results.Text($"No project with id {id}.", statusCode: StatusCodes.Status404NotFound));
app.MapPost("/api/Projects", (NewProject project, Projects projects) => string.IsNullOrWhiteSpace(project.Name)
    ? Results.Text("A name is required.", statusCode: StatusCodes.Status400BadRequest)
    : Results.Json(projects.Create(project.Name, project.Description, project.Type ?? "Project")));
// Multipart form: file (a zip, or a .nupkg by its name), version, description, isActual.
app.MapPost("/api/Projects/{id}/Versions", async (string id, HttpRequest request, Projects projects) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (form.Files["file"] is not { } file || !Version.TryParse(form["version"], out Version? number))
        return Results.Text("A file and a version are required.", statusCode: StatusCodes.Status400BadRequest);
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    string? error = projects.AddVersion(id, number, form["description"], bool.TryParse(form["isActual"], out bool actual) && actual, bytes.ToArray(), file.FileName);
    return error is null ? Results.Json(projects.Get(id)) : Results.Text(error, statusCode: StatusCodes.Status409Conflict);
}).DisableAntiforgery();
app.MapGet("/api/Projects/{id}/Versions/{version}/File", (string id, string version, Projects projects) => projects.File(id, version) is { } file
    ? Results.File(file, "application/zip")
    : Results.Text($"No version {version} of project {id}.", statusCode: StatusCodes.Status404NotFound));

app.Run();

record UserCredentials(string? UserName, string? Password);
record QueueItemConfirm(Guid QueueItemId, bool IsSuccess, string? OutputData);
record IdpResult(string Name, string FileName, string Text);
