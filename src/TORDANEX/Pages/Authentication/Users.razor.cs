/*
 * Lets a superuser list, add and delete accounts through the auth service. After each add or
 * delete, the list is fetched again from the service rather than changed locally. If a call fails,
 * the earlier form or list is put back and the message is shown.
 */
using TORDANEX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace TORDANEX.Pages.Authentication;

[Authorize(Policy = "superuser")]
[Route("/authentication/users")]
public partial class Users : ComponentBase
{
	[Inject]
	IAuthService AuthService { get; set; } = null!;

	[Inject]
	NavigationManager Navigation { get; set; } = null!;

	private IEnumerable<UserInfo>? users;
	private AddUserRequest? addUserRequest;
	private string? error;
	private string? deletingUser;
	private string? currentUser;

	protected override async Task OnInitializedAsync()
	{
		var currentUserTask = AuthService.CurrentUserInfo(Navigation);
		var usersTask = AuthService.GetUsers(Navigation);
		// Both requests run at once, so reading Result afterwards does not block.
		await Task.WhenAll(currentUserTask, usersTask);
		currentUser = currentUserTask.Result.UserName;
		users = usersTask.Result;
	}

	private async Task OnSubmit()
	{
		error = null;
		// The field is cleared before the call to hide the form, so the request is kept here to
		// send it and to restore it on failure.
		var request = addUserRequest;
		try
		{
			addUserRequest = null;

			await AuthService.AddUser(request, Navigation);
			users = await AuthService.GetUsers(Navigation);
		}
		catch (Exception e)
		{
			// The form comes back with its values, the error under it.
			addUserRequest = request;
			error = e.Message;
		}
	}

	private async Task OnDelete(string username)
	{
		error = null;
		var list = users;
		try
		{
			// Clearing the list and rendering before the await hides it while the delete runs; the
			// old list stays in the local for the catch.
			users = null;
			deletingUser = null;

			StateHasChanged();

			await AuthService.DeleteUser(username, Navigation);
			users = await AuthService.GetUsers(Navigation);

			StateHasChanged();
		}
		catch (Exception e)
		{
			// The list comes back as it was.
			users = list;
			error = e.Message;
			StateHasChanged();
		}
	}

	private async Task OnCancelDelete(string username)
	{
		await Task.CompletedTask;
		deletingUser = null;
		StateHasChanged();
	}
}
