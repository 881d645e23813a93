namespace RenroLor
{
    /// <summary>
    /// Enum of exception errors when calling native Pkcs11 headers
    /// </summary>
    public enum TokenError
    {
        OK = 0,
        TOKEN_IS_NOT_CONNECTED = 1,
        CERT_HAS_NO_PRIVATE_KEY = 2,
        KEY_ALREADY_EXISTS = 3,
        /// <summary>
        /// The gap after 3 keeps 98 and 99 as catch-all codes.
        /// </summary>
        BAD_CERTIFICATE = 98,
        UNKNOWN_ERROR = 99
    }
}
