/*
 * Holds a volume sales list and a location number in memory for callers of IVolumeSalesService.
 */
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <inheritdoc />
    public class VolumeSalesService : IVolumeSalesService
    {
        /// <inheritdoc />
        public List<VolumeSale> VolumeSales { get; set; }

        /// <inheritdoc />
        public string LocationNumber { get; set; }

        /// <inheritdoc />
        public void ClearVolumeSales()
        {
            // Empties the existing list in place, so other references to it see it empty; a null
            // list stays null.
            VolumeSales?.Clear();
        }
    }
}
