/*
 * Serializable document format codes, where NONE (0) is the enum's default value.
 */
namespace RenroLor
{
    [System.Serializable()]
    public enum TalkeyDocumentVersion
    {
        NONE = 0,
        MYTALKEY_OLD = 1,
        MYTALKEY_LONG_FILE = 2
    }
}
