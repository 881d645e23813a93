/*
 * Office releases with explicit integer values; Unknown is 0 and no member has the value 13.
 */
namespace LanraDor
{
    public enum OfficeVersion : int
    { 
        Unknown     = 0, 
        Office97    = 7, 
        Office98    = 8, 
        Office2000  = 9, 
        OfficeXP    = 10, 
        Office2003  = 11, 
        Office2007  = 12, 
        Office2010  = 14, 
        Office2013  = 15,
        Office365   = 16,
    } 
}
