/*
 * Collect runs the compatibility checks in sequence, but each one returns true without inspecting
 * anything, and their results are discarded.
 */
using Microsoft.Win32;

namespace RenroLor
{
    internal class Diagnostics
    {
        public static void Collect()
        {
            CreateFileFromDiagz();
        }



        public static void CreateFileFromDiagz()
        {
            IsOutlookCompatible();
            IsSqlLiteAccessible();
            IsPluginRegistered();
            IsPluginRegistered();
            IsPluginOnHDD();
        }

        public static bool IsOutlookCompatible()
        {
            return true;
        }

        public static bool IsSqlLiteAccessible()
        {
            return true;
        }

        public static bool IsPluginRegistered()
        {
            return true;
        }

        public static bool IsPluginOnHDD()
        {
            return true;
        }

    }
}
