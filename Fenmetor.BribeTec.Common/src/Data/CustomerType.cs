namespace Fenmetor.BribeTec.Common.Data
{
    using Service;

    /// <summary>
    /// The kind of customer an account is (its customer type reference).
    /// </summary>
    public class CustomerType : ObservableObject
    {
        public string Id { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Null in gives null out.
        /// </summary>
        public static CustomerType FromDto(CustomerTypeDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new CustomerType
            {
                Id = source.Id,
                Description = source.Description
            };
        }
    }
}
