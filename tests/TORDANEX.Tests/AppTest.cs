/*
 * Base for the page tests. Each test swaps Reply to script the service, and Handler records every
 * outgoing request with its body read as text before answering it.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace TORDANEX.Tests;

/// <summary>
/// The app's services as Program.cs wires them; the service's replies come from Reply, and every
/// request is kept in Requests with its body.
/// </summary>
public abstract class AppTest : BunitContext
{
	protected readonly List<(HttpRequestMessage Message, string? Body)> Requests = [];

	/// <summary>
	/// By default every request gets an empty JSON object with status 200.
	/// </summary>
	protected Func<HttpRequestMessage, Task<HttpResponseMessage>> Reply = _ => Json("{}");

	protected AppTest()
	{
		// Loose mode lets JS calls that no test has set up return default results, so
		// sessionStorage.getItem gives null unless a test sets it.
		JSInterop.Mode = JSRuntimeMode.Loose;
		Program.AddServices(Services, new HttpClient(new Handler(this)) { BaseAddress = new Uri("http://service.test/") });
	}

	protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

	protected static Task<HttpResponseMessage> Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
		Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") });

	private class Handler(AppTest test) : HttpMessageHandler
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// The body is read here because SendRequest disposes the request once the reply is
			// handled, and the tests inspect it afterwards.
			test.Requests.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
			return await test.Reply(request);
		}
	}
}
