using System;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A business lounge visit shown in the visits list and checked out from it, built from
    /// BusinessLoungeVisitDto. ContactName and CompanyName are not in the dto; the list fills the
    /// contact name afterwards.
    /// </summary>
    public class BusinessLoungeVisit : ObservableObject
    {
        private bool _isSelected;

        public string Id { get; set; }

        public string AccountId { get; set; }

        public string ContactId { get; set; }

        public string ContactName { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public DateTime CheckInDate { get; set; }

        public int NumberOfVisitors { get; set; }

        public decimal VariablePrice { get; set; }

        /// <summary>
        /// The "MembershipTypeId" extended data entry written at check-in; null when absent.
        /// </summary>
        public string MembershipTypeId { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Returns null for a null dto. Single parameter, so it can be passed as a method group.
        /// </summary>
        public static BusinessLoungeVisit FromDto(BusinessLoungeVisitDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new BusinessLoungeVisit
            {
                Id = source.Id,
                AccountId = source.AccountId,
                ContactId = source.ContactId,
                Email = source.Email,
                CheckInDate = source.CheckInDate,
                NumberOfVisitors = source.NumberOfVisitors,
                VariablePrice = source.VariablePrice,
                MembershipTypeId = source.ExtendedData?.FirstOrDefault(x => x.Key == "MembershipTypeId")?.Value
            };
        }
    }
}
