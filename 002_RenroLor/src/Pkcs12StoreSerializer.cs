using System.IO;

using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace RenroLor
{
    /// <summary>
    /// Wraps a Pkcs12Store for saving and loading. Deserialize loads into the same wrapped store
    /// and returns it.
    /// </summary>
    public class Pkcs12StoreSerializer
    {
        readonly Pkcs12Store store;

        /// <summary>
        /// Return instance of helper for serialization PKCS#12 store
        /// </summary>
        /// <param name="store">Store PKCS#12 to help serialization</param>
        public Pkcs12StoreSerializer(Pkcs12Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Serialize into byte array with password to encrypt
        /// </summary>
        /// <param name="password">Password for encrypt data</param>
        /// <returns>Return fill byte array with cert information and password</returns>
        public byte[] Serialize(string password)
        {
            // Each save uses a fresh SecureRandom, so the bytes differ between calls even for the
            // same store and password.
            MemoryStream stream = new MemoryStream();
            store.Save(stream, password.ToCharArray(), new SecureRandom());
            return stream.ToArray();
        }

        /// <summary>
        /// Serialize into byte array with default hardcoded password in constant
        /// </summary>
        /// <returns>Return fill byte array with cert information and password</returns>
        public byte[] Serialize()
        {
            // Uses the built-in password from Constants.PfxPwd, which must match the one
            // Deserialize uses.
            return Serialize(Constants.PfxPwd());
        }

        /// <summary>
        /// Deserialize from byte array with default hardcoded password
        /// </summary>
        /// <param name="bytes">Byte array with data to deserialize</param>
        /// <returns>Return store PKCS#12 with deserialize data loaded</returns>
        public Pkcs12Store Deserialize(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            store.Load(stream, Constants.PfxPwd().ToCharArray());
            return store;
        }

        /// <summary>
        /// Save store PKCS#12 to file
        /// </summary>
        /// <param name="fileName">File name where to save store</param>
        /// <param name="password">Password to encrypt data</param>
        public void Save(string fileName, string password)
        {
            // If Save throws, the file is not closed, and a partial file may remain.
            FileStream stream = File.Create(fileName);
            store.Save(stream, password.ToCharArray(), new SecureRandom());
            stream.Close();
        }

        /// <summary>
        /// Metadata for cert. hexa, no case sensitive
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Metadata for cert.
        /// </summary>
        public System.DateTime ValidFrom { get; set; }
        /// <summary>
        /// Metadata for cert.
        /// </summary>
        public System.DateTime ValidTo { get; set; }
    }
}
