/*
 * Serializable message kinds with fixed values 0 to 3; UNKNOWN is 0.
 */
using System;

namespace LanraDor
{
    [Serializable]
    public enum TypeMsgStruct     { UNKNOWN = 0, EMAIL = 1, FILE = 2, MSG_10_SYMBOLS = 3 };
}
