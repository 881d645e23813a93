// Stand-in for Cryptware.NCryptoki (commercial PKCS#11 wrapper): a token session and its objects,
// handed on to Pkcs11Interop. Each Init call keeps its mechanism and key; the operation that
// follows is sent as one Pkcs11Interop call.
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Cryptware.NCryptoki
{
    public class Session
    {
        private readonly Cryptoki cryptoki;
        internal readonly ISession Inner;
        private Mechanism mechanism;
        private Key key;

        internal Session(Cryptoki cryptoki, ISession inner)
        {
            this.cryptoki = cryptoki;
            Inner = inner;
            Objects = new CryptokiObjects(this);
        }

        internal Pkcs11InteropFactories Factories { get { return cryptoki.Factories; } }

        public CryptokiObjects Objects { get; private set; }

        public SessionInfo Info { get { return new SessionInfo(Cryptoki.Call(() => Inner.GetSessionInfo())); } }

        public bool IsLoggedIn
        {
            get
            {
                try
                {
                    CKS state = Inner.GetSessionInfo().State;
                    return state == CKS.CKS_RO_USER_FUNCTIONS || state == CKS.CKS_RW_USER_FUNCTIONS;
                }
                catch (Pkcs11Exception)
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            Cryptoki.Call(() => Inner.CloseSession());
        }

        /// <param name="userType">0 security officer, 1 user</param>
        public int Login(int userType, byte[] pin)
        {
            return Cryptoki.Call(() => Inner.Login((CKU)userType, pin));
        }

        public int Logout()
        {
            return Cryptoki.Call(() => Inner.Logout());
        }

        public int InitPIN(byte[] pin)
        {
            return Cryptoki.Call(() => Inner.InitPin(pin));
        }

        public int SetPIN(byte[] oldPin, byte[] newPin)
        {
            return Cryptoki.Call(() => Inner.SetPin(oldPin, newPin));
        }

        public CryptokiObject GenerateKey(Mechanism mech, CryptokiCollection template)
        {
            IObjectHandle handle = Cryptoki.Call(() => Inner.GenerateKey(mech.Create(Factories), Objects.ToAttributes(template)));
            return Objects.Typed(handle);
        }

        public int SignInit(Mechanism mech, Key key) { return Start(mech, key); }
        public int VerifyInit(Mechanism mech, Key key) { return Start(mech, key); }
        public int EncryptInit(Mechanism mech, Key key) { return Start(mech, key); }
        public int DecryptInit(Mechanism mech, Key key) { return Start(mech, key); }

        public byte[] Sign(byte[] data)
        {
            return Finish(() => Inner.Sign(mechanism.Create(Factories), key.Handle, data));
        }

        /// <returns>0 when the signature is valid, else CKR_SIGNATURE_INVALID or the error</returns>
        public int Verify(byte[] data, byte[] signature)
        {
            bool valid = false;
            int result = Finish(() => Cryptoki.Call(() => Inner.Verify(mechanism.Create(Factories), key.Handle, data, signature, out valid)));
            return result == 0 && !valid ? (int)CKR.CKR_SIGNATURE_INVALID : result;
        }

        public byte[] Encrypt(byte[] data)
        {
            return Finish(() => Inner.Encrypt(mechanism.Create(Factories), key.Handle, data));
        }

        public byte[] Decrypt(byte[] data)
        {
            return Finish(() => Inner.Decrypt(mechanism.Create(Factories), key.Handle, data));
        }

        private int Start(Mechanism mech, Key key)
        {
            if (mechanism != null) return (int)CKR.CKR_OPERATION_ACTIVE;
            if (key == null) return (int)CKR.CKR_KEY_HANDLE_INVALID;
            mechanism = mech;
            this.key = key;
            return 0;
        }

        private T Finish<T>(Func<T> operation)
        {
            if (mechanism == null) throw new CryptokiException((int)CKR.CKR_OPERATION_NOT_INITIALIZED);
            try
            {
                return Cryptoki.Call(operation);
            }
            finally
            {
                mechanism = null;
                key = null;
            }
        }
    }

    public class SessionInfo
    {
        public int DeviceError { get; private set; }

        internal SessionInfo(ISessionInfo info)
        {
            DeviceError = (int)info.DeviceError;
        }
    }

    public class Mechanism
    {
        public static readonly Mechanism DES3_KEY_GEN = new Mechanism(CKM.CKM_DES3_KEY_GEN);
        public static readonly Mechanism RSA_PKCS = new Mechanism(CKM.CKM_RSA_PKCS);
        public static readonly Mechanism SHA1_RSA_PKCS = new Mechanism(CKM.CKM_SHA1_RSA_PKCS);
        public static readonly Mechanism DES3_ECB = new Mechanism(CKM.CKM_DES3_ECB);

        private readonly CKM type;

        private Mechanism(CKM type)
        {
            this.type = type;
        }

        internal IMechanism Create(Pkcs11InteropFactories factories)
        {
            return factories.MechanismFactory.Create(type);
        }
    }

    public class CryptokiObjects
    {
        private readonly Session session;

        internal CryptokiObjects(Session session)
        {
            this.session = session;
        }

        public CryptokiObject Create(CryptokiCollection template)
        {
            return Typed(Cryptoki.Call(() => session.Inner.CreateObject(ToAttributes(template))));
        }

        public CryptokiCollection Find(CryptokiCollection template, int maxObjects)
        {
            List<IObjectHandle> found = Cryptoki.Call(() =>
            {
                session.Inner.FindObjectsInit(ToAttributes(template));
                try { return session.Inner.FindObjects(maxObjects); }
                finally { session.Inner.FindObjectsFinal(); }
            });
            var result = new CryptokiCollection();
            foreach (IObjectHandle handle in found) result.Add(Typed(handle));
            return result;
        }

        public int Destroy(CryptokiObject obj)
        {
            return Cryptoki.Call(() => session.Inner.DestroyObject(obj.Handle));
        }

        /// <summary>
        /// Secret keys are made readable (not sensitive, extractable) unless the template says
        /// otherwise: the caller reads their value.
        /// </summary>
        internal List<IObjectAttribute> ToAttributes(CryptokiCollection template)
        {
            var factory = session.Factories.ObjectAttributeFactory;
            var list = new List<IObjectAttribute>();
            bool secret = false, sensitive = false, extractable = false;
            foreach (ObjectAttribute a in template)
            {
                list.Add(a.Create(factory));
                if (a.Type == CryptokiAttribute.CKA_CLASS && a.Value is CKO && (CKO)a.Value == CKO.CKO_SECRET_KEY) secret = true;
                if (a.Type == CryptokiAttribute.CKA_SENSITIVE) sensitive = true;
                if (a.Type == CryptokiAttribute.CKA_EXTRACTABLE) extractable = true;
            }
            if (secret && !sensitive) list.Add(factory.Create(Net.Pkcs11Interop.Common.CKA.CKA_SENSITIVE, false));
            if (secret && !extractable) list.Add(factory.Create(Net.Pkcs11Interop.Common.CKA.CKA_EXTRACTABLE, true));
            return list;
        }

        /// <summary>Gives the handle the object type of its CKA_CLASS.</summary>
        internal CryptokiObject Typed(IObjectHandle handle)
        {
            ulong cls = Read(handle, Net.Pkcs11Interop.Common.CKA.CKA_CLASS).GetValueAsUlong();
            switch ((CKO)cls)
            {
                case CKO.CKO_SECRET_KEY: return new SecretKey(this, handle);
                case CKO.CKO_PRIVATE_KEY: return new RSAPrivateKey(this, handle);
                case CKO.CKO_PUBLIC_KEY: return new RSAPublicKey(this, handle);
                case CKO.CKO_CERTIFICATE: return new X509Certificate(this, handle);
                case CKO.CKO_DATA: return new Data(this, handle);
                default: return new CryptokiObject(this, handle);
            }
        }

        internal IObjectAttribute Read(IObjectHandle handle, Net.Pkcs11Interop.Common.CKA type)
        {
            return Cryptoki.Call(() => session.Inner.GetAttributeValue(handle, new List<Net.Pkcs11Interop.Common.CKA> { type }))[0];
        }
    }
}
