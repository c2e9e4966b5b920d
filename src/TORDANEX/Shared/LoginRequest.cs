/*
 * Sign-in credentials, posted as JSON to login; both fields are required.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDANEX.Shared;

public class LoginRequest
{
	[Required]
	public string UserName { get; set; } = "";

	[Required]
	public string Password { get; set; } = "";
}
