/*
 * Names the comparisons a rule can apply. LessThan (0) is the default value.
 */
namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public enum Operation
    {
        LessThan,
        LessOrEqualThan,
        EqualThan,
        MoreOrEqualThan,
        MoreThan,
        NotEqualTo
    }
}
