/*
 * A parameterless exception type with no message or extra data of its own.
 */
using System;

namespace RenroLor
{
    public class NoPinException : Exception
    {
        public NoPinException()
        {
        }
    }
}
