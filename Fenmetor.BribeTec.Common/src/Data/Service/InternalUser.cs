/*
 * Lean staff user model holding the id, email, names, active flag and service role, built from
 * InternalUserDto.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class InternalUser
    {
        public string Id { get; set; }
        public Email Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; }
        public string ServiceRole { get; set; }

        /// <summary>
        /// Returns null for null input. Otherwise it copies only these six values and drops the
        /// rest of the DTO.
        /// </summary>
        public static InternalUser FromDto(InternalUserDto internalUserDto)
        {
            if (internalUserDto == null) return null;

            return new InternalUser {
                Id = internalUserDto.Id,
                Email = internalUserDto.Email,
                FirstName = internalUserDto.FirstName,
                LastName = internalUserDto.LastName,
                IsActive = internalUserDto.IsActive,
                ServiceRole = internalUserDto.ServiceRole
            };
        }
    }

}
