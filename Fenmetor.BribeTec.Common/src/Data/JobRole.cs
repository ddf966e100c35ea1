/*
 * Observable job role model copied from a JobRoleDto's id and description; FromDto maps a null DTO
 * to null.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using Service;

    public class JobRole : ObservableObject
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public static JobRole FromDto(JobRoleDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new JobRole
            {
                Id = source.Id,
                Description = source.Description
            };
        }
    }
}
