/*
 * Lists keyboard kinds, each pinned to an explicit integer from 0 to 9.
 */
using System;

namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    public enum ExtendedKeyboard
    {
        Plain = 0,
        Chat = 1,
        Default = 2,
        Email = 3,
        Numeric = 4,
        Decimal = 5,
        Telephone = 6,
        Text = 7,
        Url = 8,
        BigDecimal = 9
    }
}
