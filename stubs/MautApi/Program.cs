// Stand-in of the TORDANEX back-end service, which is not part of this project: a small working
// replacement that holds users and sessions in memory, and works on the orders, boxes and earlier
// assignments of data.json (new assignments are kept in memory). Errors are answered as
// {"error": "..."}.
using System.Security.Cryptography;
using System.Text.Json;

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
var data = JsonSerializer.Deserialize<Data>(
	File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "data.json")), JsonSerializerOptions.Web)!;
var gate = new object();

IResult Error(string message, int status) => Results.Json(new { error = message }, statusCode: status);

// Under the lock: the answer for the signed-in user's name, or the error reply when the request
// may not pass.
IResult Signed(HttpRequest request, bool superuser, Func<string, IResult> answer)
{
	lock (gate)
	{
		if (!request.Headers.TryGetValue("SessionToken", out var token))
			return Error("SessionToken header is missing", 401);
		if (!sessions.TryGetValue(token.ToString(), out var userName))
			return Error("SessionToken is invalid", 401);
		if (superuser && !users[userName].Roles.Contains("superuser"))
			return Error("Only a superuser may do this", 403);
		return answer(userName);
	}
}

app.MapPost("/login", (Account credentials) =>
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

app.MapPost("/logout", (HttpRequest request) => Signed(request, false, _ =>
{
	sessions.Remove(request.Headers["SessionToken"].ToString());
	return Results.Ok(new { });
}));

app.MapGet("/currentuser", (HttpRequest request) => Signed(request, false, userName =>
	Results.Ok(new { userName, roles = users[userName].Roles })));

app.MapGet("/users", (HttpRequest request) => Signed(request, true, _ =>
	Results.Ok(users.Select(user => new { username = user.Key, user.Value.Roles }).ToList())));

app.MapPost("/users", (HttpRequest request, Account account) => Signed(request, true, _ =>
{
	if (string.IsNullOrEmpty(account.UserName) || string.IsNullOrEmpty(account.Password))
		return Error("Request body must contain userName and password", 400);
	if (users.ContainsKey(account.UserName))
		return Error("User already exists", 409);
	users[account.UserName] = new(account.Password, account.Roles ?? []);
	return Results.Ok(new { username = account.UserName, roles = users[account.UserName].Roles });
}));

app.MapDelete("/users/{userName}", (HttpRequest request, string userName) => Signed(request, true, _ =>
{
	if (!users.Remove(userName))
		return Error("User not found", 404);
	foreach (var token in sessions.Where(session => session.Value == userName).Select(session => session.Key).ToList())
		sessions.Remove(token);
	return Results.Ok(new { });
}));

app.MapPost("/assignboxtoorder", async (HttpRequest request) =>
{
	var json = await new StreamReader(request.Body).ReadToEndAsync();
	return Signed(request, false, userName =>
	{
		AssignRequest? body;
		try
		{
			body = JsonSerializer.Deserialize<AssignRequest>(json, JsonSerializerOptions.Web);
		}
		catch (JsonException)
		{
			return Error("Request body must be a valid JSON", 400);
		}
		if (string.IsNullOrEmpty(body?.OrderNumber) || string.IsNullOrEmpty(body.Obu))
			return Error("Request body must contain orderNumber and obu", 400);

		var order = data.Orders.Find(o => o.OrderNumber == body.OrderNumber);
		if (order == null)
			return Error("Order not found", 404);
		if (!data.Boxes.Contains(body.Obu))
			return Error("Box not found", 404);
		if (data.Assignments.Any(a => a.Obu == body.Obu))
			return Error("Box already assigned", 409);
		if (!order.Paid)
			return Error("Order is not paid", 402);
		if (!order.Open)
			return Error("Order is not open", 409);
		var positions = order.Positions.Where(p => p.Product == "MB.ES-IT-PT-FR").ToList();
		if (positions.Count == 0)
			return Error("Order does not contain MB.ES-IT-PT-FR", 422);
		// The order's n-th assignment serves its n-th position.
		var served = data.Assignments.Count(a => a.OrderNumber == order.OrderNumber);
		if (served == positions.Count)
			return Error("Order already fullfilled", 409);
		if (!order.Pickup && !body.Force)
			return Error("Order is not a pickup order", 412);

		var assignment = new Assignment(order.OrderNumber, body.Obu, userName, DateTime.Now);
		data.Assignments.Add(assignment);
		return Results.Ok(new
		{
			orderNumber = order.OrderNumber,
			obu = body.Obu,
			positions[served].LicensePlate,
			positions[served].Country,
			timeStamp = assignment.Time,
			boxesOpen = positions.Count - served - 1
		});
	});
});

app.MapGet("/boxstatistics", (HttpRequest request) => Signed(request, true, _ =>
	Results.Ok(data.Assignments.GroupBy(a => a.Time.Date).OrderBy(day => day.Key)
		.Select(day => new { date = day.Key, count = day.Count() }).ToList())));

app.MapGet("/boxstatistics/{day}", (HttpRequest request, DateOnly day) => Signed(request, true, _ =>
	Results.Ok(data.Assignments.Where(a => DateOnly.FromDateTime(a.Time) == day)
		.Select(a => new { a.Time, a.Obu, a.Username }).ToList())));

app.Run();

record User(string Password, string[] Roles);

record Account(string? UserName, string? Password, string[]? Roles);

record Position(string Product, string LicensePlate, string Country);

record Order(string OrderNumber, bool Paid, bool Open, bool Pickup, Position[] Positions);

record Assignment(string OrderNumber, string Obu, string Username, DateTime Time);

record Data(List<Order> Orders, List<string> Boxes, List<Assignment> Assignments);

record AssignRequest(string? OrderNumber, string? Obu, bool Force);
