namespace Fenmetor.BribeTec.Common.Data
{
    using Service;

    /// <summary>
    /// A county, state or province of a country, as offered in the contact address picker.
    /// </summary>
    public class CountyStateProvince : ObservableObject
    {
        public string Id { get; set; }

        public string StateName { get; set; }

        /// <summary>
        /// Null in gives null out.
        /// </summary>
        public static CountyStateProvince FromDto(CountyStateProvinceDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new CountyStateProvince
            {
                Id = source.Id,
                StateName = source.StateName
            };
        }
    }
}
