/*
 * Checks the statistics page. It shows day rows newest first and a CSV download link with the days
 * oldest first. A row click opens a modal with that day's assignments, and a second click while
 * loading sends no request.
 */
using System.Text;
using TORDANEX.Pages;

namespace TORDANEX.Tests;

public class StatisticTests : AppTest
{
	private const string Days = """[{"date":"2026-12-01T00:00:00","count":2},{"date":"2026-12-02T00:00:00","count":1}]""";

	[Fact]
	public void ListsDaysNewestFirstWithCsvAndLoadsADay()
	{
		Reply = request => request.RequestUri!.AbsolutePath == "/boxstatistics"
			? Json(Days)
			: Json("""[{"time":"2026-12-01T09:12:30","obu":"000490900000001","username":"admin"}]""");
		var page = Render<Statistic>();

		// The service lists the days oldest first; the table reverses them.
		Assert.Equal(["02.12.2026", "01.12.2026"], page.FindAll("tbody tr td:first-child").Select(cell => cell.TextContent));
		var csv = page.Find("a[download]").GetAttribute("href")!;
		Assert.StartsWith("data:text/csv;base64,", csv);
		// The CSV is separated by semicolons, has German headers and keeps the service's order:
		// 01.12.2026 with 2, then 02.12.2026 with 1.
		Assert.Equal($"Datum;Anzahl{Environment.NewLine}01.12.2026;2{Environment.NewLine}02.12.2026;1",
			Encoding.UTF8.GetString(Convert.FromBase64String(csv.Split(',')[1])));

		// After the reversal, row index 1 is the older day, 2026-12-01.
		page.FindAll("tbody tr")[1].Click();

		Assert.Equal("/boxstatistics/2026-12-01", Requests.Last().Message.RequestUri!.AbsolutePath);
		Assert.Equal(["01.12.2026 09:12:30", "000490900000001", "admin"],
			page.FindAll(".modal tbody td").Select(cell => cell.TextContent));
		page.Find(".modal button").Click();
		Assert.Empty(page.FindAll(".modal"));
	}

	[Fact]
	public async Task ClickOnARowStillLoadingSendsNoSecondRequest()
	{
		var details = new TaskCompletionSource<HttpResponseMessage>();
		// The detail reply stays pending until SetResult, so the second click finds the row still
		// loading.
		Reply = request => request.RequestUri!.AbsolutePath == "/boxstatistics" ? Json(Days) : details.Task;
		var page = Render<Statistic>();

		page.Find("tbody tr").Click();
		page.Find("tbody tr").Click();
		details.SetResult(await Json("[]"));

		page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".modal")));
		// One request for the days and one for the details.
		Assert.Equal(2, Requests.Count);
	}
}
