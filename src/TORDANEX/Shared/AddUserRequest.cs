/*
 * Form model for a new user: all three text fields are required, and PasswordConfirm must equal
 * Password.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDANEX.Shared;

public class AddUserRequest
{
	[Required]
	public string UserName { get; set; } = "";

	[Required]
	public string Password { get; set; } = "";

	[Required]
	[Compare(nameof(Password))]
	public string PasswordConfirm { get; set; } = "";

	public string[] Roles { get; set; } = [];
}
