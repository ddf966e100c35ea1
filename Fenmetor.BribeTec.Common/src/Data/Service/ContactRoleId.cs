/*
 * Lists contact roles with fixed values from 1 to 6. No member is 0, so an unset field matches no
 * role.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public enum ContactRoleId
    {
        Primary = 1,
        Secondary = 2,
        BccOnEmails = 3,
        Invoice = 4,
        AccountPayable = 5,
        It = 6
    }
}
