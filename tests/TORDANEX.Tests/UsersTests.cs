/*
 * Tests the user admin page against a scripted service: the list, adding a user, and deleting one
 * through a confirmation modal. It also checks that a failed add or delete leaves the list
 * unchanged and shows the service's error under the form.
 */
using System.Net;
using TORDANEX.Pages.Authentication;

namespace TORDANEX.Tests;

public class UsersTests : AppTest
{
	/// <summary>
	/// Mutable, so a test can change what the next list request returns.
	/// </summary>
	private string list = """[{"username":"admin","roles":["superuser"]},{"username":"anna","roles":["mitarbeiter"]}]""";

	/// <summary>
	/// The signed-in user is admin, a superuser; a POST or DELETE gets an empty success reply.
	/// </summary>
	public UsersTests() => Reply = request => request.RequestUri!.AbsolutePath switch
	{
		"/currentuser" => Json("""{"userName":"admin","roles":["superuser"]}"""),
		"/users" when request.Method == HttpMethod.Get => Json(list),
		_ => Json("{}")
	};

	private static void Add(IRenderedComponent<Users> page, string userName)
	{
		page.Find("button.btn-primary").Click();
		page.Find("#inputUsername").Change(userName);
		page.Find("#inputPassword").Change("geheim");
		page.Find("#inputPasswordConfirm").Change("geheim");
		// A multiple select takes the array of chosen values.
		page.Find("#inputRoles").Change(new[] { "mitarbeiter", "superuser" });
		page.Find("form").Submit();
	}

	[Fact]
	public void ListsAddsAndDeletesUsers()
	{
		var page = Render<Users>();
		Assert.Equal(["admin", "anna"], page.FindAll("tbody tr td:first-child").Select(cell => cell.TextContent));
		// Only anna's row has a delete button; admin, the signed-in user, has none.
		Assert.Single(page.FindAll("tbody button"));

		// The list is switched before adding, so the reload after the post shows bernd.
		list = """[{"username":"admin","roles":["superuser"]},{"username":"anna","roles":["mitarbeiter"]},{"username":"bernd","roles":["mitarbeiter","superuser"]}]""";
		Add(page, "bernd");

		page.WaitForAssertion(() => Assert.Contains("mitarbeiter, superuser", page.Find("tbody").TextContent));
		var (request, body) = Requests.Single(r => r.Message.Method == HttpMethod.Post);
		Assert.Equal("/users", request.RequestUri!.AbsolutePath);
		Assert.Equal("""{"userName":"bernd","password":"geheim","passwordConfirm":"geheim","roles":["mitarbeiter","superuser"]}""", body);
		// The form closes after a successful add.
		Assert.Empty(page.FindAll("form"));

		page.FindAll("tbody button")[0].Click();
		page.Find(".modal button.btn-primary").Click();

		page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
		Assert.Equal("/users/anna", Requests.Single(r => r.Message.Method == HttpMethod.Delete).Message.RequestUri!.AbsolutePath);
	}

	[Fact]
	public void ServiceErrorOnAddOrDeleteKeepsTheListAndIsShownUnderTheForm()
	{
		var reply = Reply;
		// POST fails with 409, and DELETE fails with 404 from a background task, so its reply
		// arrives asynchronously; other calls keep the default replies.
		Reply = request => request.Method == HttpMethod.Post
			? Json("""{"error":"User already exists"}""", HttpStatusCode.Conflict)
			: request.Method == HttpMethod.Delete ? Task.Run(() => Json("""{"error":"User not found"}""", HttpStatusCode.NotFound))
			: reply(request);
		var page = Render<Users>();

		Add(page, "anna");

		page.WaitForAssertion(() => Assert.Equal("User already exists", page.Find("form label.text-danger").TextContent));
		// The entered name stays in the form after the error.
		Assert.Equal("anna", page.Find("#inputUsername").GetAttribute("value"));
		Assert.Equal(2, page.FindAll("tbody tr").Count);

		page.Find("tbody button").Click();
		page.Find(".modal button.btn-primary").Click();
		// The form is still open from the failed add, so the delete error appears in its label.
		page.WaitForAssertion(() => Assert.Equal("User not found", page.Find("form label.text-danger").TextContent));
		Assert.Equal(2, page.FindAll("tbody tr").Count);
	}
}
