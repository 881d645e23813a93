// Stand-in for Cryptware.NCryptoki (commercial PKCS#11 wrapper): object templates, attribute and
// class constants, and the token objects the caller reads, handed on to Pkcs11Interop.
using System.Collections.Generic;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using P11 = Net.Pkcs11Interop.Common;

namespace Cryptware.NCryptoki
{
    /// <summary>A template (ObjectAttribute items) or a search result (CryptokiObject items).</summary>
    public class CryptokiCollection : List<object>
    {
    }

    public class ObjectAttribute
    {
        internal readonly CryptokiAttribute Type;
        internal readonly object Value;

        public ObjectAttribute(CryptokiAttribute type, object value)
        {
            Type = type;
            Value = value;
        }

        internal IObjectAttribute Create(IObjectAttributeFactory factory)
        {
            ulong type = (ulong)Type;
            if (Value is bool) return factory.Create(type, (bool)Value);
            if (Value is byte[]) return factory.Create(type, (byte[])Value);
            if (Value is string) return factory.Create(type, (string)Value);
            return factory.Create(type, System.Convert.ToUInt64(Value));
        }
    }

    public enum CryptokiAttribute : ulong
    {
        CKA_CLASS = P11.CKA.CKA_CLASS,
        CKA_TOKEN = P11.CKA.CKA_TOKEN,
        CKA_PRIVATE = P11.CKA.CKA_PRIVATE,
        CKA_LABEL = P11.CKA.CKA_LABEL,
        CKA_APPLICATION = P11.CKA.CKA_APPLICATION,
        CKA_VALUE = P11.CKA.CKA_VALUE,
        CKA_CERTIFICATE_TYPE = P11.CKA.CKA_CERTIFICATE_TYPE,
        CKA_ISSUER = P11.CKA.CKA_ISSUER,
        CKA_KEY_TYPE = P11.CKA.CKA_KEY_TYPE,
        CKA_SUBJECT = P11.CKA.CKA_SUBJECT,
        CKA_ID = P11.CKA.CKA_ID,
        CKA_SENSITIVE = P11.CKA.CKA_SENSITIVE,
        CKA_MODULUS = P11.CKA.CKA_MODULUS,
        CKA_PUBLIC_EXPONENT = P11.CKA.CKA_PUBLIC_EXPONENT,
        CKA_PRIVATE_EXPONENT = P11.CKA.CKA_PRIVATE_EXPONENT,
        CKA_PRIME_1 = P11.CKA.CKA_PRIME_1,
        CKA_PRIME_2 = P11.CKA.CKA_PRIME_2,
        CKA_EXPONENT_1 = P11.CKA.CKA_EXPONENT_1,
        CKA_EXPONENT_2 = P11.CKA.CKA_EXPONENT_2,
        CKA_COEFFICIENT = P11.CKA.CKA_COEFFICIENT,
        CKA_EXTRACTABLE = P11.CKA.CKA_EXTRACTABLE,
        CKA_MODIFIABLE = P11.CKA.CKA_MODIFIABLE,
    }

    public enum CKO : ulong
    {
        CKO_DATA = P11.CKO.CKO_DATA,
        CKO_CERTIFICATE = P11.CKO.CKO_CERTIFICATE,
        CKO_PUBLIC_KEY = P11.CKO.CKO_PUBLIC_KEY,
        CKO_PRIVATE_KEY = P11.CKO.CKO_PRIVATE_KEY,
        CKO_SECRET_KEY = P11.CKO.CKO_SECRET_KEY,
    }

    public enum CKK : ulong
    {
        CKK_RSA = P11.CKK.CKK_RSA,
        CKK_DES3 = P11.CKK.CKK_DES3,
    }

    public enum CK_CERTIFICATE_TYPE : ulong
    {
        CKC_X_509 = P11.CKC.CKC_X_509,
    }

    public class CryptokiObject
    {
        private readonly CryptokiObjects objects;
        internal readonly IObjectHandle Handle;

        internal CryptokiObject(CryptokiObjects objects, IObjectHandle handle)
        {
            this.objects = objects;
            Handle = handle;
        }

        internal byte[] Value { get { return objects.Read(Handle, P11.CKA.CKA_VALUE).GetValueAsByteArray(); } }
    }

    public class Key : CryptokiObject
    {
        internal Key(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }
    }

    public class SecretKey : Key
    {
        internal SecretKey(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }

        public byte[] KeyValue { get { return Value; } }
    }

    public class RSAPrivateKey : Key
    {
        internal RSAPrivateKey(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }
    }

    public class RSAPublicKey : Key
    {
        internal RSAPublicKey(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }
    }

    public class Data : CryptokiObject
    {
        internal Data(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }

        public byte[] DataValue { get { return Value; } }
    }

    public class X509Certificate : CryptokiObject
    {
        internal X509Certificate(CryptokiObjects objects, IObjectHandle handle) : base(objects, handle) { }
    }
}
