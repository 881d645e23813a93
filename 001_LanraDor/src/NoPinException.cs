/*
 * Exception type with no message or data of its own.
 */
using System;
using System.Security.Permissions;

namespace LanraDor
{
    public class NoPinException : Exception
    {
        public NoPinException()
            : base()
        {
        }
    }
}
