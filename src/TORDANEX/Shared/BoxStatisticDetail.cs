/*
 * One row of a day's statistic: time, box and user name.
 */
namespace TORDANEX.Shared;

public class BoxStatisticDetail
{
	public DateTime Time { get; set; }

	public string OBU { get; set; } = "";

	public string Username { get; set; } = "";
}
