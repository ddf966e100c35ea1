/*
 * Holds one product selection for JSON: the product type, the location, and the variant ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
	public class ProductDto
	{
		[JsonProperty("productTypeId")]
		public int ProductTypeId { get; set; }

		/// <summary>
		/// A single int under productVariantIds, while the list form below binds to the separate
		/// productVariantIdsList key.
		/// </summary>
		[JsonProperty("productVariantIds")]
		public int ProductVariantIds { get; set; }

		[JsonProperty("productVariantIdsList")]
		public IEnumerable<int> ProductVariantIdsList { get; set; }

		[JsonProperty("locationNumber")]
		public int LocationNumber { get; set; }
	}
}
