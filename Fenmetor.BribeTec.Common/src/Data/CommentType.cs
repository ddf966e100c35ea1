/*
 * Comment categories, numbered explicitly from 0 to 3.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum CommentType
    {
        Centre = 0,
        Customer = 1,
        AccountCare = 2,
        Preference = 3
    }
}
