/*
 * Holds a serial and revoked value as strings and formats the serial for display.
 */
namespace RenroLor
{
    public class Crl
    {
        public string serial;
        public string revoked;

        /// <summary>
        /// Uppercases and zero-pads to 2 characters, or 4 if longer: "a" becomes "0A", "1f3"
        /// becomes "01F3", "abcde" stays "ABCDE".
        /// </summary>
        public string GetSerialFormat()
        {
            const int standardLength = 2;
            const int paddingLength = 4;
            int localLength = standardLength;
            if (serial.Length > standardLength)
            {
                localLength = paddingLength;
            }
            return serial.ToUpper().PadLeft(localLength, '0');
        }
    }
}
