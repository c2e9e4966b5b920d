// Stand-in of the TORDANEX back-end service, which is not part of this project: a small working
// replacement that holds users and sessions in memory. Errors are answered as {"error": "..."}.
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors(options => options.AddDefaultPolicy(policy =>
	policy.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader()));
var app = builder.Build();
app.UseCors();

var seed = app.Configuration.GetSection("SeedUser");
var users = new Dictionary<string, User>
{
	[seed["UserName"]!] = new(seed["Password"]!, seed.GetSection("Roles").Get<string[]>()!)
};
var sessions = new Dictionary<string, string>();
var gate = new object();

IResult Error(string message, int status) => Results.Json(new { error = message }, statusCode: status);

// The signed-in user's name, or the error reply when the request may not pass.
(string? UserName, IResult? Refusal) Authorize(HttpRequest request, bool superuser = false)
{
	if (!request.Headers.TryGetValue("SessionToken", out var token))
		return (null, Error("SessionToken header is missing", 401));
	if (!sessions.TryGetValue(token.ToString(), out var userName))
		return (null, Error("SessionToken is invalid", 401));
	if (superuser && !users[userName].Roles.Contains("superuser"))
		return (null, Error("Only a superuser may do this", 403));
	return (userName, null);
}

app.MapPost("/login", (Credentials credentials) =>
{
	lock (gate)
	{
		if (!users.TryGetValue(credentials.UserName ?? "", out var user) || user.Password != credentials.Password)
			return Error("Wrong user name or password", 400);
		var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
		sessions[token] = credentials.UserName!;
		return Results.Ok(new { sessionToken = token });
	}
});

app.MapPost("/logout", (HttpRequest request) =>
{
	lock (gate)
	{
		var (_, refusal) = Authorize(request);
		sessions.Remove(request.Headers["SessionToken"].ToString());
		return refusal ?? Results.Ok(new { });
	}
});

app.MapGet("/currentuser", (HttpRequest request) =>
{
	lock (gate)
	{
		var (userName, refusal) = Authorize(request);
		return refusal ?? Results.Ok(new { userName, roles = users[userName!].Roles });
	}
});

app.Run();

record User(string Password, string[] Roles);

record Credentials(string? UserName, string? Password);
