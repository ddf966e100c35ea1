using Fenmetor.BribeTec.Common.Data;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// The <see cref="IVolumeSalesService"/> interface definition.
    /// </summary>
    public interface IVolumeSalesService
    {
        /// <summary>
        /// Gets or sets Volume sales collection being populated in the flow.
        /// </summary>
        List<VolumeSale> VolumeSales { get; set; }

        /// <summary>
        /// Gets or sets the selected center's Location number.
        /// </summary>
        string LocationNumber { get; set; }

        /// <summary>
        /// The method is used to clear already stored volume sales collection.
        /// </summary>
        void ClearVolumeSales();
    }
}
