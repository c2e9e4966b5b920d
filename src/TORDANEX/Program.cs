/*
 * Starts the WebAssembly app and registers its services on one HttpClient whose base address comes
 * from the ServiceBaseAddress setting. AddServices is a separate method so the tests can register
 * the same services on a client of their own.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using TORDANEX;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

Program.AddServices(builder.Services, new HttpClient { BaseAddress = new Uri(builder.Configuration["ServiceBaseAddress"]!) });

await builder.Build().RunAsync();

public partial class Program
{
	/// <summary>
	/// The app's services on the given client of the back-end service.
	/// </summary>
	public static void AddServices(IServiceCollection services, HttpClient http)
	{
		services.AddScoped(_ => http);
		services.AddScoped<ISessionStorageService, SessionStorageService>();
		services.AddScoped<IAuthService, AuthService>();
		services.AddScoped<CustomStateProvider>();
		// Resolves to the same scoped CustomStateProvider instance, so a state change notified
		// after Login reaches components that ask for the base type.
		services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<CustomStateProvider>());
		services.AddAuthorizationCore(options =>
			options.AddPolicy("superuser", policy => policy.RequireRole("superuser")));
	}
}
