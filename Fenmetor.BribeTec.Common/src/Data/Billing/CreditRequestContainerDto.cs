/*
 * Wraps a sequence of credit request payloads under Credits.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
	public class CreditRequestContainerDto
	{
	    public IEnumerable<CreditRequestDto> Credits { get; set; }
	}
}
