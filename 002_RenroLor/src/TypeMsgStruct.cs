namespace RenroLor
{
    /// <summary>
    /// TypeMsgStruct represent type of message structure.
    /// </summary>
    [System.Serializable()]
    public enum TypeMsgStruct
    {
        /// <summary>
        /// Serializable, so the numbers must stay as they are.
        /// </summary>
        UNKNOWN = 0,
        EMAIL = 1,
        FILE = 2
    }
}
