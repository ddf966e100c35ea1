/*
 * Request body pairing a country code with phone numbers to validate.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PhoneValidationRequest
    {
        public string CountryISOCode2 { get; set; }
        public List<string> PhoneNumbers { get; set; }
    }
}
