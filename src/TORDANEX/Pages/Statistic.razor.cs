/*
 * Shows daily box counts to superusers and builds a CSV download of them as a base64 data URI.
 * Clicking a row loads that day's details into a second array, and confirming the alert clears it
 * again.
 */
using TORDANEX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using System.Text.Json;

namespace TORDANEX.Pages;

[Authorize(Policy = "superuser")]
[Route("/stats")]
public partial class Statistic : ComponentBase
{
    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private BoxStatistic[]? statistic;

    private string csvHref = "";

    private BoxStatisticDetail[]? statisticDay;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        try
        {
            statistic = await AuthService.SendRequest<BoxStatistic[]>(HttpMethod.Get, "boxstatistics", Navigation);
            // Semicolon-separated with a header row, one line per day; a day with 5 boxes gives
            // its date as dd.MM.yyyy, then ;5.
            var csv = "Datum;Anzahl" + Environment.NewLine + string.Join(Environment.NewLine, statistic.Select(s => $"{s.Date:dd.MM.yyyy};{s.Count}"));
            csvHref = "data:text/csv;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csv));
        }
        catch (Exception e)
        {
            // Failures are only logged, so the table stays empty and the CSV link stays blank.
            Console.WriteLine(e);
        }
    }

    private async Task OnRowClick(BoxStatistic stat)
    {
        // The row's flag ignores repeat clicks while its request runs; finally clears it even when
        // the request throws, though the exception still propagates.
        if (stat.Loading)
            return;

        stat.Loading = true;
        try
        {
            var result = await AuthService.SendRequest<BoxStatisticDetail[]>(HttpMethod.Get, $"boxstatistics/{stat.Date:yyyy-MM-dd}", Navigation);

            statisticDay = result;
        }
        finally
        { 
            stat.Loading = false;
        }
    }

    private async Task OnAlertOK()
    {
        statisticDay = null;
        StateHasChanged();
        await Task.CompletedTask;
    }
}
