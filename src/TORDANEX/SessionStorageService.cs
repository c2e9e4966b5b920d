/*
 * Reads and writes the browser's sessionStorage through JS interop with each value
 * JSON-serialized, so a string is stored with its quotes: the token tok is stored as "tok" in
 * quotes.
 */
using System.Text.Json;
using Microsoft.JSInterop;

namespace TORDANEX;

/// <summary>
/// The browser's sessionStorage; values are stored as JSON.
/// </summary>
public class SessionStorageService(IJSRuntime js) : ISessionStorageService
{
	public async Task<T> GetItem<T>(string key)
	{
		var json = await js.InvokeAsync<string?>("sessionStorage.getItem", key);
		// An absent key gives default for T, which is null for the session token.
		return json == null ? default! : JsonSerializer.Deserialize<T>(json)!;
	}

	public async Task SetItem<T>(string key, T value) =>
		await js.InvokeVoidAsync("sessionStorage.setItem", key, JsonSerializer.Serialize(value));

	public async Task RemoveItem(string key) => await js.InvokeVoidAsync("sessionStorage.removeItem", key);

	public async Task Clear() => await js.InvokeVoidAsync("sessionStorage.clear");
}
