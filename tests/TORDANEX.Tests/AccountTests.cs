/*
 * Drives sign-in and session handling against scripted service replies. A good sign-in stores the
 * token and follows returnUrl. A rejected one shows the service's error text and stays on the
 * page. A 401 from any call clears the token and forces a full load of the login page.
 */
using System.Net;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using TORDANEX.Pages;
using TORDANEX.Pages.Authentication;

namespace TORDANEX.Tests;

public class AccountTests : AppTest
{
	private IRenderedComponent<Login> SignIn(string password)
	{
		// The returnUrl %2Fstats decodes to /stats, the address the first test expects after
		// sign-in.
		Navigation.NavigateTo("authentication/login?returnUrl=%2Fstats");
		var login = Render<Login>();
		login.Find("#inputUsername").Change("admin");
		login.Find("#inputPassword").Change(password);
		login.Find("form").Submit();
		return login;
	}

	[Fact]
	public async Task SignInKeepsTheTokenAndGoesToTheReturnUrl()
	{
		// The first request goes to login; every later one, here currentuser, answers as a
		// superuser named admin.
		Reply = request => request.RequestUri!.AbsolutePath == "/login"
			? Json("""{"sessionToken":"tok"}""")
			: Json("""{"userName":"admin","roles":["superuser"]}""");

		var login = SignIn("secret");

		login.WaitForAssertion(() => Assert.Equal("http://localhost/stats", Navigation.Uri));
		// The login body is the request object serialized with camel-case names.
		Assert.Equal("""{"userName":"admin","password":"secret"}""", Requests[0].Body);
		var stored = JSInterop.VerifyInvoke("sessionStorage.setItem").Arguments;
		// SetItem stores JSON, so the token string arrives with its quotes.
		Assert.Equal(["SessionToken", "\"tok\""], stored);

		// After a reload, the state comes from the stored token.
		JSInterop.Setup<string?>("sessionStorage.getItem", "SessionToken").SetResult("\"tok\"");
		var state = await Services.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
		Assert.Equal("admin", state.User.Identity!.Name);
		Assert.True(state.User.IsInRole("superuser"));
		// The last request is the currentuser call the provider makes while building the state,
		// carrying the token in its header.
		var next = Requests.Last().Message;
		Assert.Equal("/currentuser", next.RequestUri!.AbsolutePath);
		Assert.Equal("tok", next.Headers.GetValues("SessionToken").Single());
	}

	[Fact]
	public void WrongPasswordShowsTheServiceError()
	{
		Reply = _ => Json("""{"error":"Wrong user name or password"}""", HttpStatusCode.BadRequest);

		var login = SignIn("wrong");

		login.WaitForAssertion(() => Assert.Equal("Wrong user name or password", login.Find("label.text-danger").TextContent));
		Assert.EndsWith("/authentication/login?returnUrl=%2Fstats", Navigation.Uri);
	}

	[Fact]
	public void UnauthorizedReplySendsTheBrowserToTheLoginPage()
	{
		Reply = _ => Json("""{"error":"SessionToken is invalid"}""", HttpStatusCode.Unauthorized);

		Render<Statistic>();

		// No returnUrl is added: the 401 handling in SendRequest navigates to the bare login path.
		Assert.Equal("http://localhost/authentication/login", Navigation.Uri);
		JSInterop.VerifyInvoke("sessionStorage.removeItem");
	}
}
