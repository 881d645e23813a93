/*
 * Maps a numeric store kind to a certificate store singleton: the Windows kind returns the CAPI
 * store and the PKCS#11 kind the PKCS#11 store. Any other value, including the disc, USB and token
 * constants, throws. The parameterless accessor always returns the PKCS#11 store, and
 * CertificateStore.Request calls it before building a request.
 */
using System;

namespace RenroLor
{
    public class CertificateManager
    {

        public const int STORE_DISC = 0x1;
        public const int STORE_USB = 0x2;
        public const int STORE_WINDOWS = 0x3;
        public const int STORE_TOKEN = 0x4;
        public const int STORE_PKCS11 = 0x5;

        public static CertificateStore Create(int store)
        {
            switch (store)
            {
                case CertificateManager.STORE_WINDOWS:
                    {
                        return CertificateStoreCapi.GetInstance();
                    }
                case CertificateManager.STORE_PKCS11:
                    {
                        return CertificateStorePkcs11.GetInstance();
                    }
                default:
                    {
                        throw new Exception("Bad store type");
                    }
            }
        }

        public static CertificateStore GetInstance()
        {
            return CertificateStorePkcs11.GetInstance();
        }

    }
}
