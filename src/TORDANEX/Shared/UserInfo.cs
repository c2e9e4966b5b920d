/*
 * One entry of the users list, matched case-insensitively to the reply's username field.
 */
namespace TORDANEX.Shared;

public class UserInfo
{
	public string Username { get; set; } = "";

	public string[] Roles { get; set; } = [];
}
