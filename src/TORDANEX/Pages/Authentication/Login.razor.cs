/*
 * Signs the user in through the injected state provider, then navigates to the query's return
 * address, but only when it resolves inside the app's base URI; otherwise it navigates to the
 * root. A failed login leaves the page in place and shows the exception message.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace TORDANEX.Pages.Authentication
{
	[Route("/authentication/login")]
	public partial class Login : ComponentBase
	{
		[Inject]
		private CustomStateProvider authStateProvider { get; set; } = null!;

		[Inject]
		private NavigationManager Navigation { get; set; } = null!;

		private bool loading;

		private string? error { get; set; }

		[Parameter]
		[SupplyParameterFromQuery(Name = "returnUrl")]
		public string? ReturnUrl { get; set; }

		private LoginRequest loginRequest { get; set; } = new();

		private async Task OnSubmit()
		{
			error = null;
			try
			{
				loading = true;

				await authStateProvider.Login(loginRequest);
				Navigation.NavigateTo(LocalReturnUrl());
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				loading = false;
			}
		}

		private string LocalReturnUrl()
		{
			if (ReturnUrl == null)
				return "/";

			if (Uri.TryCreate(new Uri(Navigation.BaseUri), ReturnUrl, out var target)
				&& target.AbsoluteUri.StartsWith(Navigation.BaseUri, StringComparison.OrdinalIgnoreCase))
				return target.AbsoluteUri;

			return "/";
		}
	}
}
