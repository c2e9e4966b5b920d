/*
 * Reply of currentuser: the signed-in name and the roles that become claims.
 */
namespace TORDANEX.Shared;

public class CurrentUser
{
	public string UserName { get; set; } = "";

	public string[] Roles { get; set; } = [];
}
