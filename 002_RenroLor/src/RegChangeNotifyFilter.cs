/*
 * Registry change kinds as bit flags that combine with OR, for example Key | Value = 5.
 */
using System;

namespace RenroLor
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8,
    }
}
