using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;

namespace TORDANEX;

/// <summary>
/// Talks to the back-end service. The session token handed out at sign-in is kept in session
/// storage, so a reload of the page stays signed in.
/// </summary>
public class AuthService(HttpClient http, ISessionStorageService sessionStorage) : IAuthService
{
	public const string SessionTokenKey = "SessionToken";

	public string SessionToken { get; private set; } = null!;

	public async Task Login(LoginRequest loginRequest, NavigationManager navigation)
	{
		var reply = await SendRequest<JsonElement>(HttpMethod.Post, "login", navigation, loginRequest);
		SessionToken = reply.GetProperty("sessionToken").GetString()!;
		await sessionStorage.SetItem(SessionTokenKey, SessionToken);
	}

	public async Task Logout(NavigationManager navigation)
	{
		try
		{
			await SendRequest<object>(HttpMethod.Post, "logout", navigation);
		}
		finally
		{
			SessionToken = null!;
			await sessionStorage.Clear();
			// A full load starts the app signed out.
			navigation.NavigateTo("authentication/login", true);
		}
	}

	public Task<CurrentUser> CurrentUserInfo(NavigationManager navigation) =>
		SendRequest<CurrentUser>(HttpMethod.Get, "currentuser", navigation);

	public Task<IEnumerable<UserInfo>> GetUsers(NavigationManager navigation) =>
		SendRequest<IEnumerable<UserInfo>>(HttpMethod.Get, "users", navigation);

	public Task AddUser(AddUserRequest addUserRequest, NavigationManager navigation) =>
		SendRequest<object>(HttpMethod.Post, "users", navigation, addUserRequest);

	public Task DeleteUser(string userName, NavigationManager navigation) =>
		SendRequest<object>(HttpMethod.Delete, $"users/{Uri.EscapeDataString(userName)}", navigation);

	public async Task<T> SendRequest<T>(HttpMethod method, string url, NavigationManager navigation,
		object? body = null, bool suppressError = false)
	{
		SessionToken ??= await sessionStorage.GetItem<string>(SessionTokenKey);
		using var request = new HttpRequestMessage(method, url);
		if (SessionToken != null)
			request.Headers.Add("SessionToken", SessionToken);
		if (body != null)
			request.Content = JsonContent.Create(body, body.GetType());

		using var response = await http.SendAsync(request);
		if (!response.IsSuccessStatusCode && !suppressError)
		{
			var message = await ReadError(response);
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				// The token is missing or no longer valid: drop it and sign in again.
				SessionToken = null!;
				await sessionStorage.RemoveItem(SessionTokenKey);
				navigation.NavigateTo("authentication/login", true);
			}
			throw new HttpRequestException(message, null, response.StatusCode);
		}

		var result = await response.Content.ReadFromJsonAsync<T>();
		if (result is AssignBoxResponse assignBoxResponse)
			assignBoxResponse.StatusCode = response.StatusCode;
		return result!;
	}

	/// <summary>
	/// The service answers an error as {"error": "..."}; any other reply gives its status.
	/// </summary>
	private static async Task<string> ReadError(HttpResponseMessage response)
	{
		try
		{
			return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString()!;
		}
		catch (Exception)
		{
			return $"{(int)response.StatusCode} {response.ReasonPhrase}";
		}
	}
}
