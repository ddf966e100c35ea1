/*
 * Validation result giving the format used, numbers that passed as formatted strings, and rejected
 * entries as untyped objects.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PhoneValidationResponse
    {
        public string CountryISOCode2 { get; set; } //ISO 3166-1 alpha-2 (Two-letter ISO)
        public string PhoneNumberFormat { get; set; }
        public List<string> FormattedPhoneNumbers { get; set; }
        public List<object> InvalidPhoneNumbers { get; set; }
    }
}
