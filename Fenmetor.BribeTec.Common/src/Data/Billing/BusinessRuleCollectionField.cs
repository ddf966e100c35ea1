using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    /// <summary>
    /// This class provides local validation for all properties in the field.
    /// </summary>
    public class BusinessRuleCollectionField<T> : BusinessRuleField<IEnumerable<T>, T>
    {
    }
}
