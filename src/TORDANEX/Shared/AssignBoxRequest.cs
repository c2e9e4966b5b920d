/*
 * Body of a box assignment; Force is sent as false unless set.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDANEX.Shared;

public class AssignBoxRequest
{
	[Required]
	public string OrderNumber { get; set; } = "";

	[Required]
	public string OBU { get; set; } = "";

	public bool Force { get; set; }
}
