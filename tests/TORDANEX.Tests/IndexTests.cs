/*
 * Exercises the box assignment page while signed in. A success opens the confirmation modal and
 * adds a table row. A 412 reply offers a force checkbox that resends with force true. A known
 * error is shown translated, while a transport failure keeps its own message.
 */
using System.Net;
using Index = TORDANEX.Pages.Index;

namespace TORDANEX.Tests;

public class IndexTests : AppTest
{
	private const string Success = """{"orderNumber":"10001","obu":"000490900000004","licensePlate":"M-AB 1234","country":"D","timeStamp":"2026-12-13T14:07:09","boxesOpen":2}""";

	/// <summary>
	/// Every test starts signed in: storage yields the token, which goes out in the SessionToken
	/// header.
	/// </summary>
	public IndexTests() => JSInterop.Setup<string?>("sessionStorage.getItem", "SessionToken").SetResult("\"tok\"");

	private static void Assign(IRenderedComponent<Index> page, string orderNumber)
	{
		page.Find("#inputOrderNumber").Change(orderNumber);
		page.Find("#inputObu").Change("000490900000004");
		page.Find("form").Submit();
	}

	[Fact]
	public void AssignedBoxOpensTheModalAndAddsTheRow()
	{
		Reply = _ => Json(Success);
		var page = Render<Index>();

		Assign(page, "10001");

		page.WaitForAssertion(() => Assert.Contains("Mautbox registriert", page.Markup));
		var modal = page.Find(".modal").TextContent;
		Assert.Contains("10001", modal);
		Assert.Contains("M-AB 1234 (D)", modal);
		Assert.Contains("noch 2 Mautboxen offen", modal);
		// The row joins plate and country and shows the time stamp as dd.MM.yyyy HH:mm:ss.
		Assert.Equal(["10001", "000490900000004", "M-AB 1234 (D)", "13.12.2026 14:07:09"],
			page.FindAll("table.table-striped tbody td").Select(cell => cell.TextContent));
		var (request, body) = Requests.Single();
		Assert.Equal("/assignboxtoorder", request.RequestUri!.AbsolutePath);
		Assert.Equal("""{"orderNumber":"10001","obu":"000490900000004","force":false}""", body);
		Assert.Equal("tok", request.Headers.GetValues("SessionToken").Single());
		// The order number field is emptied after a success.
		Assert.Empty(page.Find("#inputOrderNumber").GetAttribute("value") ?? "");
	}

	[Fact]
	public void PreconditionFailedOffersForceUntilAssigned()
	{
		Reply = _ => Json("""{"error":"Order is not a pickup order"}""", HttpStatusCode.PreconditionFailed);
		var page = Render<Index>();

		Assign(page, "10006");
		// The checkbox appears only after the 412 reply, so it is looked up inside the retry loop.
		page.WaitForAssertion(() => page.Find("#checkForce").Change(true));
		Assert.False(page.Find("label[for=checkForce]").ClassList.Contains("sr-only"));
		Reply = _ => Json(Success);
		page.Find("form").Submit();

		page.WaitForAssertion(() => Assert.Contains("Mautbox registriert", page.Markup));
		Assert.Contains("\"force\":true", Requests.Last().Body);
		// After the forced assignment succeeds, the checkbox is gone again.
		Assert.Empty(page.FindAll("#checkForce"));
	}

	[Fact]
	public void KnownErrorIsTranslatedAndTransportFailureShownAsItIs()
	{
		Reply = _ => Json("""{"error":"Box already assigned"}""", HttpStatusCode.Conflict);
		var page = Render<Index>();

		Assign(page, "10001");
		page.WaitForAssertion(() => Assert.Equal("Die Mautbox wurde bereits ausgegeben, bitte eine andere Box verwenden",
			page.Find("label.text-danger").TextContent));
		// A 409 conflict offers no force option, unlike the 412.
		Assert.Empty(page.FindAll("#checkForce"));

		// Throwing from the handler imitates a failed connection, and the page shows the exception
		// message unchanged.
		Reply = _ => throw new HttpRequestException("Verbindung abgelehnt");
		page.Find("form").Submit();
		page.WaitForAssertion(() => Assert.Equal("Verbindung abgelehnt", page.Find("label.text-danger").TextContent));
	}
}
