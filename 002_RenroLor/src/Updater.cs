/*
 * Reports whether a token is connected while its driver is not installed.
 */
using System.Management;

namespace RenroLor
{
    public class Updater
    {
        public static bool NewTokenDriver()
        {
            return ((!Token.GetInstance().IsDriverInstalled) && Token.IsTokenConnected(false));
        }
    }
}
