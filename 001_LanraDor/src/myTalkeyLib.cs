/*
 * Loads a native library at run time and exposes its exported functions as ordinary managed
 * methods. GetInstance lazily builds one shared instance. Its constructor picks the install folder
 * (adding an x64 subfolder in a 64-bit process), makes that folder a DLL search directory and
 * loads myTalkeyLib2.dll into pDll, which the finalizer later frees. Each public method then
 * follows the same path: find the export by name, report a missing one through
 * TalkeyException.ThrowMe, wrap the address in a matching cdecl delegate, turn string arguments
 * into zero-terminated UTF-8 buffers with nativeUtf8FromString, and invoke it. Native results are
 * returned as they are, turned into bool, or, for string pointers, copied as ANSI text and then
 * released with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;

namespace LanraDor
{
    public class myTalkeyLib
    {
        #region delegates
        /// <summary>
        /// Each delegate below mirrors one native export and must keep its parameter order and
        /// types exactly, since the cdecl stack layout depends on them. byte[] parameters carry the
        /// zero-terminated UTF-8 buffers built by nativeUtf8FromString, and a null array reaches
        /// native code as a null pointer. A bool parameter or return value uses the default
        /// marshaling, a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _ClearPasswordCache();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate bool _ClearTempFolder(byte[] folder, byte[] ignoreFolder);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _DeleteCertsCache();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate bool _DeleteFileSafely(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _DestroyEmail(byte[] id, byte[] from);

        /// <summary>
        /// The ref int parameters let the native side write results straight into managed locals.
        /// destroyableId is an unmanaged buffer that the caller allocates and the native side
        /// fills.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _FileDecrypt(byte[] fileName, ref int noReply, ref int closeWindow, IntPtr destroyableId,
            ref int from, ref int to, bool downloadInThread);

        /// <summary>
        /// All eleven arguments pass by value. The four string-like ones are UTF-8 buffers and the
        /// rest are plain ints, in the order FileEncrypt forwards them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _FileEncrypt(byte[] fileName, byte[] recipients, int decryptFrom, int decryptTo, int decryptCount,
            int closeWindow, int noReply, byte[] destroyableStr, byte[] deniableMsg, byte[] deniableAtt,
            int securityProfile);

        /// <summary>
        /// Exports that return IntPtr hand back a native string pointer; each wrapper copies the
        /// text and then frees that pointer with Marshal.FreeHGlobal.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetCertInfo(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetLicenseWarning();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetResourceText(byte[] context, byte[] key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _GetSecurityProfile();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetTalkeyVersion();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _GetTokenAttempts();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _HasCert(byte[] emails, bool downloadInThread);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _HasSenderCert(byte[] email, bool downloadInThread);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _InviteEmailText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate bool _IsEmailDestroyingEnabled();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsKestrelInstallation();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _IsNewVersion();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsNoReply(byte[] filename);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate bool _IsPerm(int func);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsTokenSw();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsUserLogged(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _LicenseLeftDays();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _LogWrite(byte[] errCore, byte[] message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _OpenedFilesChecking(bool start);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _QApplicationCreate(byte[] logName, bool useQCore);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _QApplicationFree();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _RunTalkeyClient(byte[] args);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _RunTalkeyInvite();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _RunTalkeyMail(byte[] fileName, byte[] entryId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _SetAppLogName(byte[] logName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _ShowMessage(int id, int cfg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _ShowMessageBox(byte[] text, bool is_error, int load_mode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _StartUpdateProcess();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TalkeyMailExitCode(byte[] entryId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _TalkeyMailHtmlText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _TalkeyMailPlainText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenClose();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenConnected();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenLogin(byte[] password);
        #endregion

        /// <summary>
        /// Module handle returned by LoadLibrary; every GetProcAddress lookup in this class
        /// resolves exports against it.
        /// </summary>
        IntPtr pDll;

        /// <summary>
        /// Holds the shared instance. It stays null until the first GetInstance call whose
        /// constructor completes.
        /// </summary>
        private static myTalkeyLib instance = null;
        /// <summary>
        /// If the constructor throws (for example, the DLL cannot be loaded), the assignment never
        /// happens, so the next call tries to load the library again instead of returning a
        /// half-built object.
        /// </summary>
        public static myTalkeyLib GetInstance()
        {
            if (instance == null)
            {
                instance = new myTalkeyLib();
            }
            return instance;
        }


        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private myTalkeyLib()
        {
            // For an install path P, a 64-bit process ends up loading P\x64\myTalkeyLib2.dll, and
            // a 32-bit one loads P\myTalkeyLib2.dll.
            string sPath = TalkeyRegistry.GetInstallPath();
            if (Lib.IsProcess64())
            {
                sPath = System.IO.Path.Combine(sPath, "x64");
            }
            // Adding the folder to the DLL search path before loading lets the loader find
            // libraries that myTalkeyLib2.dll itself depends on in the same folder.
            NativeMethods.SetDllDirectory(sPath);
            string dll = System.IO.Path.Combine(sPath, "myTalkeyLib2.dll");
            pDll = NativeMethods.LoadLibrary(dll);
            // LoadLibrary returns a zero handle when the file is missing or one of its
            // dependencies cannot be resolved.
            if (pDll == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot load", null);
            }
        }

        /// <summary>
        /// Releases the module once the instance is finalized. Because the static field keeps the
        /// instance reachable, this happens no earlier than when that reference is released, such
        /// as at domain shutdown.
        /// </summary>
        ~myTalkeyLib()
        {
            NativeMethods.FreeLibrary(pDll);
        }

        /// <summary>
        /// The log name goes to native code as UTF-8. A null name reaches it as a null pointer.
        /// </summary>
        public void QApplicationCreate(string logName, bool useQCore)
        {
            // The export address is looked up again on every call, in this method and all the
            // others; nothing is cached between calls.
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"QApplicationCreate");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc QApplicationCreate", null);
            }
            _QApplicationCreate pFunc = (_QApplicationCreate)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_QApplicationCreate));
            pFunc.Invoke(nativeUtf8FromString(logName), useQCore);
        }

        public void QApplicationFree()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"QApplicationFree");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc QApplicationFree", null);
            }
            _QApplicationFree pFunc = (_QApplicationFree)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_QApplicationFree));
            pFunc.Invoke();
        }

        /// <summary>
        /// Returns the native int unchanged, so its meaning comes from the native side.
        /// </summary>
        public int SetAppLogName(string logName)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"SetAppLogName");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#110 cannot get proc SetAppLogName", null);
            }
            _SetAppLogName pFunc = (_SetAppLogName)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_SetAppLogName));
            return pFunc.Invoke(nativeUtf8FromString(logName));
        }

        /// <summary>
        /// Any nonzero native result counts as connected: 1 or -1 gives true, and only 0 gives
        /// false.
        /// </summary>
        public bool TokenConnected()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TokenConnected");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#87 cannot get proc TokenConnected", null);
            }
            _TokenConnected pFunc = (_TokenConnected)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TokenConnected));
            // Despite the variable name, the value is used only as a zero or nonzero flag.
            int error = pFunc.Invoke();
            return (error != 0);
        }

        /// <summary>
        /// Passes the native status code through without interpreting it.
        /// </summary>
        public int TokenClose()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TokenClose");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#181 cannot get proc TokenClose", null);
            }
            _TokenClose pFunc = (_TokenClose)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TokenClose));
            return pFunc.Invoke();
        }

        /// <summary>
        /// Uses the same rule as TokenConnected: nonzero becomes true.
        /// </summary>
        public bool IsTokenSw()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsTokenSw");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#92 cannot get proc IsTokenSw", null);
            }
            _IsTokenSw pFunc = (_IsTokenSw)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsTokenSw));
            int error = pFunc.Invoke();
            return (error != 0);
        }

        /// <summary>
        /// With the default argument, nativeUtf8FromString produces a single zero byte, so the
        /// native side gets an empty C string rather than a null pointer.
        /// </summary>
        public bool IsUserLogged(string fileName = "")
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsUserLogged");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#92 cannot get proc IsUserLogged", null);
            }
            _IsUserLogged pFunc = (_IsUserLogged)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsUserLogged));
            int error = pFunc.Invoke(nativeUtf8FromString(fileName));
            return (error != 0);
        }

        /// <summary>
        /// The export itself returns a BOOL, so no int conversion is needed here.
        /// </summary>
        public bool IsEmailDestroyingEnabled()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsEmailDestroyingEnabled");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#221 cannot get proc IsEmailDestroyingEnabled", null);
            }
            _IsEmailDestroyingEnabled pFunc = (_IsEmailDestroyingEnabled)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsEmailDestroyingEnabled));
            return pFunc.Invoke();
        }

        /// <summary>
        /// Returns the native day count as it is; no range check is applied.
        /// </summary>
        public int LicenseLeftDays()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"LicenseLeftDays");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#92 cannot get proc LicenseLeftDays", null);
            }
            _LicenseLeftDays pFunc = (_LicenseLeftDays)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_LicenseLeftDays));
            return pFunc.Invoke();
        }

        /// <summary>
        /// Nonzero becomes true, zero becomes false.
        /// </summary>
        public bool IsKestrelInstallation()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsKestrelInstallation");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#92 cannot get proc IsKestrelInstallation", null);
            }
            _IsKestrelInstallation pFunc = (_IsKestrelInstallation)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsKestrelInstallation));
            int error = pFunc.Invoke();
            return (error != 0);
        }

        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        public void RunTalkeyInvite()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"RunTalkeyInvite");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc RunTalkeyInvite", null);
            }
            _RunTalkeyInvite pFunc = (_RunTalkeyInvite)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_RunTalkeyInvite));
            pFunc.Invoke();
        }

        /// <summary>
        /// The native function returns an int, but this wrapper discards it and returns nothing.
        /// </summary>
        public void RunTalkeyMail(string fileName, string entryId)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"RunTalkeyMail");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#224 cannot get proc RunTalkeyMail", null);
            }
            _RunTalkeyMail pFunc = (_RunTalkeyMail)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_RunTalkeyMail));
            pFunc.Invoke(nativeUtf8FromString(fileName), nativeUtf8FromString(entryId));
        }

        /// <summary>
        /// Forwards entryId as UTF-8 and returns the native int unchanged.
        /// </summary>
        public int TalkeyMailExitCode(string entryId)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TalkeyMailExitCode");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#224 cannot get proc TalkeyMailExitCode", null);
            }
            _TalkeyMailExitCode pFunc = (_TalkeyMailExitCode)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TalkeyMailExitCode));
            return pFunc.Invoke(nativeUtf8FromString(entryId));
        }

        /// <summary>
        /// The whole argument string goes to native code as one UTF-8 buffer; it is not split here.
        /// The native int result is discarded.
        /// </summary>
        public void RunTalkeyClient(string args)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"RunTalkeyClient");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#224 cannot get proc RunTalkeyClient", null);
            }
            _RunTalkeyClient pFunc = (_RunTalkeyClient)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_RunTalkeyClient));
            pFunc.Invoke(nativeUtf8FromString(args));
        }

        /// <summary>
        /// A null native pointer gives a null string, because PtrToStringAnsi returns null for
        /// IntPtr.Zero and FreeHGlobal does nothing for it.
        /// </summary>
        public string GetTalkeyVersion()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetTalkeyVersion");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc GetTalkeyVersion", null);
            }
            _GetTalkeyVersion pFunc = (_GetTalkeyVersion)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetTalkeyVersion));
            IntPtr pRet = pFunc.Invoke();
            // The text must be copied into a managed string before FreeHGlobal releases the native
            // memory, so these two lines cannot swap. The bytes are read as ANSI, not UTF-8.
            string ret = Marshal.PtrToStringAnsi(pRet);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// The password is converted to a UTF-8 byte array like any other string, and the native
        /// status code is returned unchanged.
        /// </summary>
        public int TokenLogin(string password)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TokenLogin");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#110 cannot get proc TokenLogin", null);
            }
            _TokenLogin pFunc = (_TokenLogin)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TokenLogin));
            return pFunc.Invoke(nativeUtf8FromString(password));
        }

        /// <summary>
        /// String arguments become UTF-8 buffers, and a null string becomes a null pointer; ints
        /// are forwarded in the same positions. The native int result is returned as it is.
        /// </summary>
        public int FileEncrypt(string fileName, string recipients, int decryptFrom, int decryptTo, int decryptCount, int closeWindow,
            int noReply, string destroyableStr, string deniableMsg, string deniableAtt, int securityProfile)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"FileEncrypt");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#110 cannot get proc FileEncrypt", null);
            }
            _FileEncrypt pFunc = (_FileEncrypt)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_FileEncrypt));
            return pFunc.Invoke(nativeUtf8FromString(fileName), nativeUtf8FromString(recipients), decryptFrom, decryptTo, decryptCount,
                closeWindow, noReply, nativeUtf8FromString(destroyableStr), nativeUtf8FromString(deniableMsg), nativeUtf8FromString(deniableAtt), securityProfile);
        }

        /// <summary>
        /// Unpacks native out-values into managed out parameters. noReply becomes a bool, and
        /// destroyableId is read from a buffer this method allocates and frees.
        /// </summary>
        public int FileDecrypt(string fileName, out bool noReply, out int closeWindow, out string destroyableId, out int from, out int to, bool downloadInThread)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"FileDecrypt");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#162 cannot get proc FileDecrypt", null);
            }
            _FileDecrypt pFunc = (_FileDecrypt)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_FileDecrypt));
            // The ref locals start at zero because C# requires definite assignment before passing
            // by ref; if the native side never writes one, its out parameter ends up 0 (false for
            // noReply).
            int noreplyint = 0;
            int closewindowint = 0;
            int fromint = 0;
            int toint = 0;
            // The native side fills this 100-byte unmanaged block with the destroyable id text.
            IntPtr pDestroyableId = Marshal.AllocHGlobal(100);
            int retval = pFunc.Invoke(nativeUtf8FromString(fileName), ref noreplyint, ref closewindowint, pDestroyableId, ref fromint, ref toint, downloadInThread);

            // Nonzero means true, so 2 or -1 both set noReply.
            noReply = (noreplyint != 0);
            closeWindow = closewindowint;
            from = fromint;
            to = toint;

            // The id is read up to its first zero byte, before the buffer is freed on the next
            // line.
            destroyableId = Marshal.PtrToStringAnsi(pDestroyableId);
            Marshal.FreeHGlobal(pDestroyableId);

            return retval;
        }

        /// <summary>
        /// Only a strictly positive result counts here: -1 gives false, whereas TokenConnected
        /// would turn -1 into true.
        /// </summary>
        public bool IsNoReply(string filename)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsNoReply");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#110 cannot get proc IsNoReply", null);
            }
            _IsNoReply pFunc = (_IsNoReply)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsNoReply));
            return pFunc.Invoke(nativeUtf8FromString(filename)) > 0;
        }

        /// <summary>
        /// Returns the native profile number unchanged; FileEncrypt takes a value of the same int
        /// type as its last argument.
        /// </summary>
        public int GetSecurityProfile()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetSecurityProfile");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#110 cannot get proc GetSecurityProfile", null);
            }
            _GetSecurityProfile pFunc = (_GetSecurityProfile)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetSecurityProfile));
            return pFunc.Invoke();
        }

        /// <summary>
        /// Uses the same copy-then-free pattern as GetTalkeyVersion.
        /// </summary>
        public string InviteEmailText()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"InviteEmailText");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc InviteEmailText", null);
            }
            _InviteEmailText pFunc = (_InviteEmailText)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_InviteEmailText));
            IntPtr pRet = pFunc.Invoke();
            string ret = Marshal.PtrToStringAnsi(pRet);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// Copies the native text as ANSI, then frees the native pointer.
        /// </summary>
        public string TalkeyMailHtmlText()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TalkeyMailHtmlText");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc TalkeyMailHtmlText", null);
            }
            _TalkeyMailHtmlText pFunc = (_TalkeyMailHtmlText)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TalkeyMailHtmlText));
            IntPtr pRet = pFunc.Invoke();
            string ret = Marshal.PtrToStringAnsi(pRet);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// Unlike the other wrappers, a null or empty key is sent as a null pointer instead of an
        /// empty UTF-8 string; context is always converted normally.
        /// </summary>
        public string GetResourceText(string context, string key)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetResourceText");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#482 cannot get proc GetResourceText", null);
            }
            _GetResourceText pFunc = (_GetResourceText)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetResourceText));
            IntPtr pRet = pFunc.Invoke(nativeUtf8FromString(context), string.IsNullOrEmpty(key) ? null : nativeUtf8FromString(key));
            string ret = Marshal.PtrToStringAnsi(pRet);
            // HTML entities in the native text are decoded, so "a &lt; b" becomes "a < b".
            // Decoding works on the managed copy, so freeing the pointer afterwards is fine.
            ret = HttpUtility.HtmlDecode(ret);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// Follows GetResourceText: the text is copied as ANSI, HTML-decoded, and then the native
        /// pointer is freed.
        /// </summary>
        public string GetLicenseWarning()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetLicenseWarning");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#505 cannot get proc GetLicenseWarning", null);
            }
            _GetLicenseWarning pFunc = (_GetLicenseWarning)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetLicenseWarning));
            IntPtr pRet = pFunc.Invoke();
            string ret = Marshal.PtrToStringAnsi(pRet);
            ret = HttpUtility.HtmlDecode(ret);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// Unlike GetResourceText, this text is returned without HTML decoding.
        /// </summary>
        public string TalkeyMailPlainText()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"TalkeyMailPlainText");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc TalkeyMailPlainText", null);
            }
            _TalkeyMailPlainText pFunc = (_TalkeyMailPlainText)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_TalkeyMailPlainText));
            IntPtr pRet = pFunc.Invoke();
            string ret = Marshal.PtrToStringAnsi(pRet);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// A missing export still goes to ThrowMe, because that check sits outside the try block.
        /// </summary>
        public string IsNewVersion()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsNewVersion");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc IsNewVersion", null);
            }
            // If anything inside the try throws, this empty string is what the caller gets. If the
            // native side returns a null pointer, the result is null instead.
            string ret = "";
            // Exceptions from creating the delegate, the call or marshaling are all swallowed, so
            // callers never see a failure from this part.
            try
            {
                _IsNewVersion pFunc = (_IsNewVersion)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsNewVersion));
                IntPtr pRet = pFunc.Invoke();
                ret = Marshal.PtrToStringAnsi(pRet);
                Marshal.FreeHGlobal(pRet);
            }
            catch
            {

            }
            return ret;
        }

        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        public void StartUpdateProcess()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"StartUpdateProcess");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc StartUpdateProcess", null);
            }
            _StartUpdateProcess pFunc = (_StartUpdateProcess)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_StartUpdateProcess));
            pFunc.Invoke();
        }

        /// <summary>
        /// The email goes over as UTF-8 and downloadInThread as a BOOL; the native int result is
        /// returned uninterpreted.
        /// </summary>
        public int HasSenderCert(string email, bool downloadInThread)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"HasSenderCert");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#294 cannot get proc HasSenderCert", null);
            }
            _HasSenderCert pFunc = (_HasSenderCert)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_HasSenderCert));
            return pFunc.Invoke(nativeUtf8FromString(email), downloadInThread);
        }

        /// <summary>
        /// All addresses travel in one string, in whatever format the caller built; they are not
        /// split here.
        /// </summary>
        public int HasCert(string emails, bool downloadInThread)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"HasCert");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#311 cannot get proc HasCert", null);
            }
            _HasCert pFunc = (_HasCert)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_HasCert));
            int ret = pFunc.Invoke(nativeUtf8FromString(emails), downloadInThread);
            return ret;
        }

        /// <summary>
        /// The int code is forwarded untouched, and the native BOOL comes back as bool.
        /// </summary>
        public bool IsPerm(int func)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"IsPerm");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#311 cannot get proc IsPerm", null);
            }
            _IsPerm pFunc = (_IsPerm)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_IsPerm));
            return pFunc.Invoke(func);
        }

        /// <summary>
        /// The flag is passed as a 4-byte BOOL.
        /// </summary>
        public void OpenedFilesChecking(bool start)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"OpenedFilesChecking");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#381 cannot get proc OpenedFilesChecking", null);
            }
            _OpenedFilesChecking pFunc = (_OpenedFilesChecking)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_OpenedFilesChecking));
            pFunc.Invoke(start);
        }

        /// <summary>
        /// Returns the native BOOL result for the given file name.
        /// </summary>
        public bool DeleteFileSafely(string fileName)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"DeleteFileSafely");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#392 cannot get proc DeleteFileSafely", null);
            }
            _DeleteFileSafely pFunc = (_DeleteFileSafely)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DeleteFileSafely));
            return pFunc.Invoke(nativeUtf8FromString(fileName));
        }

        /// <summary>
        /// Both folder strings go over as UTF-8, and either one can be null, which passes a null
        /// pointer.
        /// </summary>
        public bool ClearTempFolder(string folder, string ignoreFolder)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"ClearTempFolder");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#581 cannot get proc ClearTempFolder", null);
            }
            _ClearTempFolder pFunc = (_ClearTempFolder)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_ClearTempFolder));
            return pFunc.Invoke(nativeUtf8FromString(folder), nativeUtf8FromString(ignoreFolder));
        }

        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        public void DeleteCertsCache()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"DeleteCertsCache");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#381 cannot get proc DeleteCertsCache", null);
            }
            _DeleteCertsCache pFunc = (_DeleteCertsCache)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DeleteCertsCache));
            pFunc.Invoke();
        }

        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        public void ClearPasswordCache()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"ClearPasswordCache");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#381 cannot get proc ClearPasswordCache", null);
            }
            _ClearPasswordCache pFunc = (_ClearPasswordCache)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_ClearPasswordCache));
            pFunc.Invoke();
        }

        /// <summary>
        /// As in IsNoReply, only a result greater than zero means true; 0 and negative codes both
        /// give false.
        /// </summary>
        public bool DestroyEmail(string id, string from)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"DestroyEmail");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#294 cannot get proc DestroyEmail", null);
            }
            _DestroyEmail pFunc = (_DestroyEmail)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DestroyEmail));
            return pFunc.Invoke(nativeUtf8FromString(id), nativeUtf8FromString(from)) > 0;
        }

        /// <summary>
        /// With no exception the message is empty. Otherwise it becomes "Message / Source /
        /// StackTrace", and a null part is formatted as empty: Message "x", Source "y" and a null
        /// StackTrace give "x / y / ".
        /// </summary>
        public void LogWrite(string err, Exception ex)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"LogWrite");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#381 cannot get proc LogWrite", null);
            }
            _LogWrite pFunc = (_LogWrite)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_LogWrite));
            string message = "";
            if (ex != null)
            {
                message = string.Format("{0} / {1} / {2}", ex.Message, ex.Source, ex.StackTrace);
            }
            pFunc.Invoke(nativeUtf8FromString(err), nativeUtf8FromString(message));
        }

        /// <summary>
        /// A null message becomes empty. Formatting runs only when at least one argument is passed,
        /// so text with braces such as "{done}" and no arguments goes through unchanged instead of
        /// being parsed as a format string.
        /// </summary>
        public void LogWrite(string err, string message, params object[] args)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"LogWrite");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#381 cannot get proc LogWrite", null);
            }
            _LogWrite pFunc = (_LogWrite)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_LogWrite));
            if (message == null) message = String.Empty;
            if (args.Length > 0) // check if at least one arg has been passed
                message = String.Format(message, args);
            pFunc.Invoke(nativeUtf8FromString(err), nativeUtf8FromString(message));
        }

        /// <summary>
        /// Returns the native count unchanged.
        /// </summary>
        public int GetTokenAttempts()
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetTokenAttempts");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#644 cannot get proc GetTokenAttempts", null);
            }
            _GetTokenAttempts pFunc = (_GetTokenAttempts)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetTokenAttempts));
            return pFunc.Invoke();
        }

        /// <summary>
        /// The file name goes in as UTF-8, and the result is copied as ANSI text before the native
        /// pointer is freed.
        /// </summary>
        public string GetCertInfo(string fileName)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"GetCertInfo");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#37 cannot get proc GetCertInfo", null);
            }
            _GetCertInfo pFunc = (_GetCertInfo)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_GetCertInfo));
            IntPtr pRet = pFunc.Invoke(nativeUtf8FromString(fileName));
            string ret = Marshal.PtrToStringAnsi(pRet);
            Marshal.FreeHGlobal(pRet);
            return ret;
        }

        /// <summary>
        /// Both ints are passed straight through, and the native int result is returned unchanged.
        /// </summary>
        public int ShowMessage(int id, int cfg)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"ShowMessage");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#488 cannot get proc ShowMessage", null);
            }
            _ShowMessage pFunc = (_ShowMessage)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_ShowMessage));
            return pFunc.Invoke(id, cfg);
        }

        /// <summary>
        /// The text is passed as UTF-8, is_error as a BOOL and load_mode as an int.
        /// </summary>
        public int ShowMessageBox(string text, bool is_error, int load_mode)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, @"ShowMessageBox");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                TalkeyException.ThrowMe(@"loadLibrary#488 cannot get proc ShowMessageBox", null);
            }
            _ShowMessageBox pFunc = (_ShowMessageBox)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_ShowMessageBox));
            return pFunc.Invoke(nativeUtf8FromString(text), is_error, load_mode);
        }

        /// <summary>
        /// Builds the zero-terminated UTF-8 buffer that every string argument in this class passes
        /// through. Null gives null, so the native side receives a null pointer.
        /// </summary>
        private byte[] nativeUtf8FromString(string managedString)
        {
            if (managedString == null)
                return null;

            // Measures the length in bytes rather than characters, because non-ASCII characters
            // take several UTF-8 bytes: "é" is one char but two bytes.
            int len = System.Text.Encoding.UTF8.GetBytes(managedString).Length;
            // The extra byte stays zero, since new arrays are zero-filled, and it ends the string
            // for native code: "abc" becomes 61 62 63 00, and "é" becomes C3 A9 00.
            byte[] buffer = new byte[len + 1];
            // Encodes every character from index 0 into the start of the buffer, leaving only the
            // final terminator byte untouched.
            System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
            return buffer;
        }


    }

}
