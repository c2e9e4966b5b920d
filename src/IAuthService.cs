using Microsoft.AspNetCore.Components;

public interface IAuthService
{
    /// <summary>
    /// Only a getter is declared, so code holding this interface can read the token but not set it.
    /// </summary>
    string SessionToken { get; }

    Task Login(LoginRequest loginRequest, NavigationManager navigation);
    Task AddUser(AddUserRequest addUserRequest, NavigationManager navigation);
    Task Logout(NavigationManager navigation);
    Task<CurrentUser> CurrentUserInfo(NavigationManager navigation);
    Task<IEnumerable<UserInfo>> GetUsers(NavigationManager navigation);
    Task DeleteUser(string userName, NavigationManager navigation);
    /// <summary>
    /// The body defaults to null and suppressError to false, so callers may omit both; the awaited
    /// result is typed by the caller's T.
    /// </summary>
    Task<T> SendRequest<T>(HttpMethod method, string url, NavigationManager navigation, 
         object body = default, bool suppressError = false);
}
