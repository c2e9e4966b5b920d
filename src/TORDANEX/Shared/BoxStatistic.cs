namespace TORDANEX.Shared;

public class BoxStatistic
{
	public DateTime Date { get; set; }

	public int Count { get; set; }

	/// <summary>
	/// Set while the day's details are being fetched.
	/// </summary>
	public bool Loading { get; set; }
}
