using System;
using System.Management;
using Microsoft.Win32;

namespace RenroLor
{
    /// <summary>
    /// Enum of Office for version checking
    /// </summary>
    public enum OfficeVersion
    {
        /// <summary>
        /// Numbers follow the major version; 13 was never released, so it is absent.
        /// </summary>
        Unknown = 0,
        Office97 = 7,  // version 7.0
        Office98 = 8,  // version 8.0
        Office2000 = 9,  // version 9.0
        OfficeXP = 10, // version 10.0
        Office2003 = 11, // version 11.0
        Office2007 = 12, // version 12.0
        Office2010 = 14, // version 14.0
        Office2013 = 15, // version 15.0
    }
}
