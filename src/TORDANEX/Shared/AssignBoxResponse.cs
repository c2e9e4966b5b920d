using System.Net;

namespace TORDANEX.Shared;

public class AssignBoxResponse
{
	public string OrderNumber { get; set; } = "";

	public string OBU { get; set; } = "";

	public string LicensePlate { get; set; } = "";

	public string Country { get; set; } = "";

	public DateTime TimeStamp { get; set; }

	public int BoxesOpen { get; set; }

	public string? Error { get; set; }

	/// <summary>
	/// Not part of the reply's JSON: the service's HTTP status, set by AuthService.SendRequest.
	/// </summary>
	public HttpStatusCode StatusCode { get; set; }
}
