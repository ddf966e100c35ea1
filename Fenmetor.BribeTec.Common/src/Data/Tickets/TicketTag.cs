/*
 * Bindable ticket tag whose Name and IsDefault are stored through ObservableObject.SetProperty;
 * FromDto copies both values from a TicketTagDto and returns null for a null DTO.
 */
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;

namespace Fenmetor.BribeTec.Common.Data.Tickets
{
    public class TicketTag : ObservableObject
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isDefault;

        public bool IsDefault
        {
            get => _isDefault;
            set => SetProperty(ref _isDefault, value);
        }

        public static TicketTag FromDto(TicketTagDto dto)
        {
            if (dto == null)
                return null;

            var tag = new TicketTag();
            tag.Name = dto.Name;
            tag.IsDefault = dto.IsDefault;
            return tag;
        }
    }
}
