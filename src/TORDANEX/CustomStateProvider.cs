using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace TORDANEX;

/// <summary>
/// The signed-in user as the service knows them: name and roles, from the session token in
/// session storage.
/// </summary>
public class CustomStateProvider(IAuthService authService, ISessionStorageService sessionStorage,
	NavigationManager navigation) : AuthenticationStateProvider
{
	public override async Task<AuthenticationState> GetAuthenticationStateAsync()
	{
		var identity = new ClaimsIdentity();
		try
		{
			if (await sessionStorage.GetItem<string>(AuthService.SessionTokenKey) != null)
			{
				var user = await authService.CurrentUserInfo(navigation);
				identity = new ClaimsIdentity(
					user.Roles.Select(role => new Claim(ClaimTypes.Role, role))
						.Append(new Claim(ClaimTypes.Name, user.UserName)),
					"SessionToken");
			}
		}
		catch (HttpRequestException)
		{
			// The service refused the token: signed out.
		}
		return new AuthenticationState(new ClaimsPrincipal(identity));
	}

	public async Task Login(LoginRequest loginRequest)
	{
		await authService.Login(loginRequest, navigation);
		NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
	}
}
