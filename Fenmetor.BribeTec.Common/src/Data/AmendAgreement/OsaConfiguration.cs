/*
 * Domain copy of the three OSA flags. FromDto returns null for a null dto and otherwise copies
 * Internal, External and Print.
 */
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class OsaConfiguration
    {
        public bool Internal { get; set; }
        public bool External { get; set; }
        public bool Print { get; set; }

        /// <summary>
        /// A null input gives a null output, so a missing configuration stays missing rather than
        /// becoming three false flags.
        /// </summary>
        public static OsaConfiguration FromDto(OsaConfigurationDto osaConfigurationDto)
        {
            if (osaConfigurationDto== null)
            {
                return null;
            }

            return new OsaConfiguration
            {
               Internal = osaConfigurationDto.Internal,
               External = osaConfigurationDto.External,
               Print = osaConfigurationDto.Print
            };
        }
   }
}
