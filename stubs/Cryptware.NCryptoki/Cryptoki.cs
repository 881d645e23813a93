// Stand-in for Cryptware.NCryptoki (commercial PKCS#11 wrapper, not served by any registry):
// the library object, its slots and tokens, handed on to Pkcs11Interop. The module is taken from
// the environment variable NCRYPTOKI_MODULE (default: SoftHSM2), whatever name the caller passes.
using System;
using System.Collections.Generic;
using System.Threading;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Cryptware.NCryptoki
{
    public class Cryptoki
    {
        private const string ModuleVariable = "NCRYPTOKI_MODULE";
        private const string DefaultModule = "/usr/lib/softhsm/libsofthsm2.so";
        private const int PollMilliseconds = 200;

        public static string Licensee { get; set; }
        public static string ProductKey { get; set; }

        internal readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        internal readonly string Manufacturer;
        private IPkcs11Library library;
        private readonly Dictionary<ulong, bool> presence = new Dictionary<ulong, bool>();
        private readonly object gate = new object();

        public Cryptoki(string dllName)
        {
            // The device's own module name is kept only to tell which maker's device is emulated.
            Manufacturer = string.Equals(dllName, "ETOKEN.dll", StringComparison.OrdinalIgnoreCase)
                ? "SafeNet, Inc." : "A.E.T. Europe B.V.";
            string path = Environment.GetEnvironmentVariable(ModuleVariable);
            if (string.IsNullOrEmpty(path)) path = DefaultModule;
            library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, path, AppType.MultiThreaded);
        }

        public int Initialize()
        {
            // Pkcs11Interop has already run C_Initialize when loading; note which slots hold a token.
            lock (gate) return Call(() => { foreach (ISlot s in library.GetSlotList(SlotsType.WithOrWithoutTokenPresent)) presence[s.SlotId] = IsPresent(s); });
        }

        public new int Finalize()
        {
            lock (gate)
            {
                if (library != null) library.Dispose();
                library = null;
            }
            return 0;
        }

        public SlotList Slots { get { return GetSlots(SlotsType.WithOrWithoutTokenPresent); } }

        public SlotList ActiveSlots { get { return GetSlots(SlotsType.WithTokenPresent); } }

        /// <summary>
        /// SoftHSM2 has no blocking C_WaitForSlotEvent: the slots are polled until one gains or
        /// loses its token. It never throws; once the library is finalized it waits for good.
        /// </summary>
        public Slot WaitForSlotEvent(int flags)
        {
            while (true)
            {
                lock (gate)
                {
                    if (library == null) break;
                    try
                    {
                        foreach (ISlot s in library.GetSlotList(SlotsType.WithOrWithoutTokenPresent))
                        {
                            bool present = IsPresent(s);
                            bool known;
                            presence.TryGetValue(s.SlotId, out known);
                            if (known == present) continue;
                            presence[s.SlotId] = present;
                            return new Slot(this, s);
                        }
                    }
                    catch (Pkcs11Exception) { }
                }
                Thread.Sleep(PollMilliseconds);
            }
            Thread.Sleep(Timeout.Infinite);
            return null;
        }

        /// <summary>
        /// SoftHSM2 always offers a free slot holding a blank token, and keeps a slot "present"
        /// after its token folder is deleted: a device counts as inserted only while its token is
        /// initialised and readable.
        /// </summary>
        internal static bool IsPresent(ISlot s)
        {
            try
            {
                return s.GetSlotInfo().SlotFlags.TokenPresent && s.GetTokenInfo().TokenFlags.TokenInitialized;
            }
            catch (Pkcs11Exception)
            {
                return false;
            }
        }

        private SlotList GetSlots(SlotsType type)
        {
            var list = new SlotList();
            foreach (ISlot s in Call(() => library.GetSlotList(type))) list.Add(new Slot(this, s));
            return list;
        }

        /// <summary>Runs a Pkcs11Interop call, giving its failure as a CryptokiException.</summary>
        internal static T Call<T>(Func<T> call)
        {
            try { return call(); }
            catch (Pkcs11Exception ex) { throw new CryptokiException((int)ex.RV, ex); }
        }

        /// <summary>Runs a Pkcs11Interop call, giving 0 or the PKCS#11 return value.</summary>
        internal static int Call(Action call)
        {
            try { call(); return 0; }
            catch (Pkcs11Exception ex) { return (int)ex.RV; }
        }
    }

    public class SlotList : List<Slot>
    {
    }

    public class Slot
    {
        private readonly Cryptoki cryptoki;
        internal readonly ISlot Inner;

        internal Slot(Cryptoki cryptoki, ISlot inner)
        {
            this.cryptoki = cryptoki;
            Inner = inner;
        }

        public long SlotID { get { return (long)Inner.SlotId; } }

        public bool IsTokenPresent { get { return Cryptoki.IsPresent(Inner); } }

        public Token Token { get { return new Token(cryptoki, this); } }

        /// <param name="label">blank-padded or cut to the 32 bytes of a PKCS#11 token label</param>
        public int InitToken(byte[] soPin, string label)
        {
            byte[] padded = System.Text.Encoding.UTF8.GetBytes(label.PadRight(32));
            Array.Resize(ref padded, 32);
            return Cryptoki.Call(() => Inner.InitToken(soPin, padded));
        }

        public int CloseAllSessions()
        {
            return Cryptoki.Call(() => Inner.CloseAllSessions());
        }
    }

    public class Token
    {
        private readonly Cryptoki cryptoki;
        private readonly Slot slot;

        internal Token(Cryptoki cryptoki, Slot slot)
        {
            this.cryptoki = cryptoki;
            this.slot = slot;
        }

        public TokenInfo Info
        {
            get
            {
                ITokenInfo info = Cryptoki.Call(() => slot.Inner.GetTokenInfo());
                return new TokenInfo(cryptoki.Manufacturer, info.SerialNumber, info.Model, info.Label);
            }
        }

        public Session OpenSession(OpenSessionFlags flags)
        {
            var type = (flags & OpenSessionFlags.CKF_RW_SESSION) != 0 ? SessionType.ReadWrite : SessionType.ReadOnly;
            return new Session(cryptoki, Cryptoki.Call(() => slot.Inner.OpenSession(type)));
        }
    }

    public class TokenInfo
    {
        public string ManufacturerID { get; private set; }
        public string SerialNumber { get; private set; }
        public string Model { get; private set; }
        public string Label { get; private set; }

        internal TokenInfo(string manufacturer, string serialNumber, string model, string label)
        {
            ManufacturerID = manufacturer;
            SerialNumber = serialNumber;
            Model = model;
            Label = label;
        }
    }

    [Flags]
    public enum OpenSessionFlags
    {
        CKF_RW_SESSION = 0x2,
        CKF_SERIAL_SESSION = 0x4,
    }

    public class CryptokiException : Exception
    {
        public int ErrorCode { get; private set; }

        public CryptokiException(int errorCode, Exception inner = null)
            : base("PKCS#11 error 0x" + errorCode.ToString("X"), inner)
        {
            ErrorCode = errorCode;
            HResult = errorCode;
        }
    }

    public static class Utils
    {
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 ConvertCertificate(X509Certificate cert)
        {
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(cert.Value);
        }
    }
}
