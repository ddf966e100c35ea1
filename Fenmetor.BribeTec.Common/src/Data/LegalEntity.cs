/*
 * Legal entity model holding an id and a name, copied from LegalEntityDto; FromDto returns null
 * for a null DTO.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using Service;

    public class LegalEntity
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public static LegalEntity FromDto(LegalEntityDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new LegalEntity
            {
                Id = dto.Id,
                Name = dto.Name
            };
        }
    }
}
