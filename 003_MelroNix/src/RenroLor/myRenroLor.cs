/*
 * Loads one native library from the install folder, or from its x64 subfolder in a 64-bit process,
 * and exposes its exports as C# methods through a lazily created singleton. Callers get the object
 * from GetInstance; the constructor loads the DLL once, and the handle it stores serves every
 * later export lookup. Most wrappers convert string arguments with nativeUtf8FromString into
 * zero-terminated UTF-8 byte arrays and turn int results into Booleans with != 0 or > 0. Pointer
 * results are copied into managed strings or arrays and then released with Marshal.FreeHGlobal, so
 * this side takes ownership of that native memory. FileDecrypt and BufferDecrypt instead allocate
 * fixed-size buffers for the native side to fill.
 */
using System;
using LanraDor;
using System.Linq;
using System.Text;
using System.Web;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace RenroLor
{
    /// <summary>
    /// Binds to myRenroLor.dll at run time. Each wrapper looks up its export by name on every call,
    /// turns it into a Cdecl delegate and converts the arguments. A missing export raises
    /// WellemexException through ThrowMe, except in the few methods that return a default value.
    /// </summary>
    public class myRenroLor
    {
        /// <summary>
        /// Module handle returned by LoadLibrary, or IntPtr.Zero when loading failed; it is the
        /// module argument of every GetProcAddress call and is released by the finalizer.
        /// </summary>
        private IntPtr pDll;
        /// <summary>
        /// Holds the only object of this class, since the constructor is private; once it is set,
        /// the registry lookup and LoadLibrary in the constructor do not run again.
        /// </summary>
        private static myRenroLor instance = null;
        /// <summary>
        /// Set to true by the constructor when LoadLibrary returns zero and never reset, so it
        /// reports whether the single load attempt failed; internal so other code in the assembly
        /// can check it.
        /// </summary>
        internal static Boolean ErrorDllLoad = false;
        
        /// <summary>
        /// The first call builds the object and loads the DLL, and every later call returns that
        /// same object. This holds even when the load failed, because the object is stored whatever
        /// ErrorDllLoad says. There is no locking around the null check.
        /// </summary>
        public static myRenroLor GetInstance()
        {
            if (instance == null)
            {
                instance = new myRenroLor(); 
            }
            return instance;
        }

        /// <summary>
        /// Builds the DLL path from the registered install folder. For example, install folder F
        /// gives F\myRenroLor.dll in a 32-bit process and F\x64\myRenroLor.dll in a 64-bit one.
        /// </summary>
        private myRenroLor()
        {
            string wellemex_folder = WellemexRegistry.GetInstallPath();
            // The bitness check matters because a 64-bit process can load only a 64-bit DLL, so
            // each build must come from its own folder.
            if (Lib.IsProcess64())
            {
                wellemex_folder = System.IO.Path.Combine(wellemex_folder, "x64");
            }
            // The install folder is added to the DLL search path before LoadLibrary, so
            // dependencies placed beside myRenroLor.dll can be found when it loads.
            NativeMethods.SetDllDirectory(wellemex_folder);
            String pPath = System.IO.Path.Combine(wellemex_folder, "myRenroLor.dll");
            // LoadLibrary gets the full path, so the DLL itself is taken from the install folder
            // and not from the normal search order.
            this.pDll = NativeMethods.LoadLibrary(pPath);

            // A failed load throws nothing here: the object is still created and only the
            // ErrorDllLoad flag records the failure.
            if (this.pDll == IntPtr.Zero)
            {
                ErrorDllLoad = true;
            }
        }

        /// <summary>
        /// Runs only after the object becomes unreachable; the static instance field keeps it
        /// alive, so the library stays loaded as long as that field holds it.
        /// </summary>
        ~myRenroLor()
        {
            NativeMethods.FreeLibrary(this.pDll);
        }

        /// <summary>
        /// Calls the native create export with appId 1 and useQCore true; QApplicationFree passes
        /// the same appId 1, so the two form a pair.
        /// </summary>
        public void QApplicationCreate()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "QApplicationCreate");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc QApplicationCreate", null);

            _QApplicationCreate QApplicationCreate = (_QApplicationCreate)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_QApplicationCreate));

            // The constants map to the delegate's appId and useQCore parameters in that order;
            // true goes through default Boolean marshalling as a 4-byte value.
            QApplicationCreate(1, true);
        }

        /// <summary>
        /// Releases the native application object for appId 1, the same id that QApplicationCreate
        /// uses.
        /// </summary>
        public void QApplicationFree()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "QApplicationFree");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc QApplicationFree", null);

            _QApplicationFree QApplicationFree = (_QApplicationFree)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_QApplicationFree));
            QApplicationFree(1);
        }

        /// <summary>
        /// While MelroNix.WellemexAddIn.InitingAddIn is true this returns false at once, without
        /// looking up the export or calling into the DLL.
        /// </summary>
        public Boolean TokenConnected()
        {
            if (MelroNix.WellemexAddIn.InitingAddIn) return false;
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "TokenConnected");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#87 cannot get proc TokenConnected", null);

            _TokenConnected tokenLogged = (_TokenConnected)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_TokenConnected));

            // Any nonzero native result counts as connected, for example both 1 and -1 give true,
            // and only 0 gives false.
            return tokenLogged() != 0;
        }

        /// <summary>
        /// Returns the native int unchanged; this code gives no meaning to any of its values.
        /// </summary>
        public int TokenClose()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "TokenClose");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#181 cannot get proc TokenClose", null);

            _TokenClose tokenClose = (_TokenClose)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_TokenClose));

            return tokenClose();
        }

        /// <summary>
        /// Nonzero means true, for example 1 or -1, and zero means false.
        /// </summary>
        public Boolean IsTokenSw()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsTokenSw");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#92 cannot get proc IsTokenSw", null);

            _IsTokenSw isTokenSw = (_IsTokenSw)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsTokenSw));

            return isTokenSw() != 0;
        }

        /// <summary>
        /// With the default argument the empty string becomes a one-byte array holding only the
        /// zero terminator, so native code gets an empty C string. An explicit null becomes a null
        /// pointer.
        /// </summary>
        public Boolean IsUserLogged(string fileName = "")
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsUserLogged");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#92 cannot get proc IsUserLogged", null);

            _IsUserLogged isUserLogged = (_IsUserLogged)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsUserLogged));

            return isUserLogged(nativeUtf8FromString(fileName)) != 0;
        }

        /// <summary>
        /// Unlike most wrappers, the native result is not compared here: the delegate returns
        /// Boolean, which default marshalling reads as a 4-byte value where nonzero is true.
        /// </summary>
        public Boolean IsEmailDestroyingEnabled()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsEmailDestroyingEnabled");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#221 cannot get proc IsEmailDestroyingEnabled", null);

            _IsEmailDestroyingEnabled isEmailDestroyingEnabled = (_IsEmailDestroyingEnabled)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsEmailDestroyingEnabled));

            return isEmailDestroyingEnabled();
        }

        /// <summary>
        /// Calls the export named LicenseLeftDays, whose name differs from this method's, and
        /// passes its int through unchanged.
        /// </summary>
        public int __LicenseLeftDays()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "LicenseLeftDays");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#92 cannot get proc LicenseLeftDays", null);

            _LicenseLeftDays licenseLeftDays = (_LicenseLeftDays)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_LicenseLeftDays));

            return licenseLeftDays();
        }

        /// <summary>
        /// The native int becomes a Boolean by comparison with zero, as in IsTokenSw.
        /// </summary>
        public Boolean IsKestrelInstallation()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsKestrelInstallation");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#92 cannot get proc IsKestrelInstallation", null);

            _IsKestrelInstallation isKestInstallation = (_IsKestrelInstallation)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsKestrelInstallation));

            return isKestInstallation() != 0;
        }

        /// <summary>
        /// The native int becomes a Boolean: nonzero gives true and zero gives false.
        /// </summary>
        public Boolean WarningDifferentSender()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "WarningDifferentSender");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#92 cannot get proc WarningDifferentSender", null);

            _WarningDifferentSender warningDifferentSender = (_WarningDifferentSender)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_WarningDifferentSender));

            return warningDifferentSender() != 0;
        }

        /// <summary>
        /// Takes no arguments and gets no result, so the caller cannot tell from here whether the
        /// native call did anything.
        /// </summary>
        public void RunWellemexInvite()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "RunWellemexInvite");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc RunWellemexInvite", null);

            _RunWellemexInvite RunWellemexInvite = (_RunWellemexInvite)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_RunWellemexInvite));

            RunWellemexInvite();

        }

        /// <summary>
        /// Both strings go to native code as zero-terminated UTF-8 arrays. The delegate declares an
        /// int result, but this method throws it away.
        /// </summary>
        public void RunWellemexMail(string fileName, string entryId)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "RunWellemexMail");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#224 cannot get proc RunWellemexMail", null);

            _RunWellemexMail RunWellemexMail = (_RunWellemexMail)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_RunWellemexMail));

            RunWellemexMail(nativeUtf8FromString(fileName), nativeUtf8FromString(entryId));

        }

        /// <summary>
        /// Takes an entry id, like RunWellemexMail, and returns the native int as is.
        /// </summary>
        public int WellemexMailExitCode(string entryId)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "WellemexMailExitCode");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#224 cannot get proc WellemexMailExitCode", null);

            _WellemexMailExitCode WellemexMailExitCode = (_WellemexMailExitCode)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_WellemexMailExitCode));

            return WellemexMailExitCode(nativeUtf8FromString(entryId));

        }

        /// <summary>
        /// The whole argument string goes across as one UTF-8 buffer, so any splitting into
        /// separate arguments is left to native code; the int result is ignored.
        /// </summary>
        public void RunWellemexClient(string args)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "RunWellemexClient");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#224 cannot get proc RunWellemexClient", null);

            _RunWellemexClient RunWellemexClient = (_RunWellemexClient)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_RunWellemexClient));

            RunWellemexClient(nativeUtf8FromString(args));

        }

        /// <summary>
        /// Reads the returned pointer as a zero-terminated ANSI string and then frees it with
        /// FreeHGlobal, so native code must hand over memory that FreeHGlobal can release. A null
        /// pointer gives a null string.
        /// </summary>
        public string GetWellemexVersion()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetWellemexVersion");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc GetWellemexVersion", null);

            _GetWellemexVersion GetWellemexVersion = (_GetWellemexVersion)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetWellemexVersion));

            IntPtr result = GetWellemexVersion();

            // Inputs in this class are sent as UTF-8, but returned text is read with
            // PtrToStringAnsi, which uses the system ANSI code page; the text is copied before the
            // pointer is freed.
            string ret = Marshal.PtrToStringAnsi(result);
            Marshal.FreeHGlobal(result);

            return ret;
        }

        /// <summary>
        /// The password goes to native code as a zero-terminated UTF-8 array, and the native int
        /// comes back unchanged.
        /// </summary>
        public int TokenLogin(string password)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "TokenLogin");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#110 cannot get proc TokenLogin", null);

            _TokenLogin tokenLogin = (_TokenLogin)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_TokenLogin));

            return tokenLogin(nativeUtf8FromString(password));
        }

        /// <summary>
        /// Each string parameter goes through nativeUtf8FromString, so a null string reaches native
        /// code as a null pointer. The int parameters pass through in the same order as in the
        /// _FileEncrypt delegate, and that order must match the native signature.
        /// </summary>
        public int FileEncrypt(string fileName, string recipients, int decryptFrom, int decryptTo, int decryptCount, 
                int closeWindow, int noReply, string destroyableStr, string deniableMsg, string deniableAtt, int securityProfile, int decryptCountForMe)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "FileEncrypt");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#110 cannot get proc FileEncrypt", null);

            _FileEncrypt fileEncrypt = (_FileEncrypt)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_FileEncrypt));

            return fileEncrypt(nativeUtf8FromString(fileName), nativeUtf8FromString(recipients),
                decryptFrom, decryptTo, decryptCount, closeWindow, noReply, 
                nativeUtf8FromString(destroyableStr),
                nativeUtf8FromString(deniableMsg),
                nativeUtf8FromString(deniableAtt), securityProfile, decryptCountForMe);
        }

        /// <summary>
        /// Native code fills four ints through ref parameters and two strings through buffers
        /// allocated here. The method converts them into the out parameters and returns the native
        /// int.
        /// </summary>
        public int FileDecrypt(string fileName, out Boolean noReply, out int closeWindow, out string destroyableId, out int from, out int to, out string verifySignatureMsg, bool downloadInThread)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "FileDecrypt");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#162 cannot get proc FileDecrypt", null);

            _FileDecrypt fileDecrypt = (_FileDecrypt)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_FileDecrypt));

            // The ref ints start at 0, so any value native code does not write comes back as 0, or
            // false for noReply.
            int pNoReply = 0;
            int pCloseWindow = 0;
            int pFrom = 0;
            int pTo = 0;

            // Fixed buffers of 100 and 256 bytes; whatever native code writes, terminator
            // included, has to fit within them, because they are read back as zero-terminated
            // strings.
            IntPtr ptrDestroyableId = Marshal.AllocHGlobal(100);
            IntPtr ptrVerifySignatureMsg = Marshal.AllocHGlobal(256);

            // The ref ints are passed as pointers to the local variables, and downloadInThread as
            // a 4-byte Boolean.
            int ret = fileDecrypt(nativeUtf8FromString(fileName), ref pNoReply, ref pCloseWindow, ptrDestroyableId, ref pFrom, ref pTo, ptrVerifySignatureMsg, downloadInThread);

            // noReply becomes true for any nonzero value, while closeWindow, from and to are
            // passed on as plain ints.
            noReply = pNoReply != 0;
            closeWindow = pCloseWindow;
            from = pFrom;
            to = pTo;

            // Both strings are copied into managed memory before the buffers are freed below;
            // swapping these steps would read freed memory.
            destroyableId = Marshal.PtrToStringAnsi(ptrDestroyableId);
            verifySignatureMsg = Marshal.PtrToStringAnsi(ptrVerifySignatureMsg);

            // The buffers were allocated on this side with AllocHGlobal, so they are released here
            // with the matching FreeHGlobal.
            Marshal.FreeHGlobal(ptrDestroyableId);
            Marshal.FreeHGlobal(ptrVerifySignatureMsg);


            return ret;
        }

        /// <summary>
        /// Only a positive result counts as true: 1 gives true, while 0 and -1 give false. This
        /// differs from the != 0 test used in IsTokenSw.
        /// </summary>
        public Boolean IsNoReply(string filename)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsNoReply");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#110 cannot get proc IsNoReply", null);

            _IsNoReply isNoReply = (_IsNoReply)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsNoReply));

            return isNoReply(nativeUtf8FromString(filename)) > 0;
        }

        /// <summary>
        /// The raw bytes and their length go to native code unconverted; a null buffer throws
        /// NullReferenceException at buffer.Length before the call. Only a positive result gives
        /// true.
        /// </summary>
        public Boolean IsAdvancedSettingsCount(byte[] buffer)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsAdvancedSettingsCount");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#496 cannot get proc IsAdvancedSettingsCount", null);

            _IsAdvancedSettingsCount isAdvancedSettingsCount = (_IsAdvancedSettingsCount)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsAdvancedSettingsCount));

            return isAdvancedSettingsCount(buffer, buffer.Length) > 0;
        }

        /// <summary>
        /// Both out parameters get a value before anything else, so they are defined on every path,
        /// including the early return of null.
        /// </summary>
        public byte[] BufferDecrypt(byte[] buffer, out int error, out string destroyableId)
        {
            destroyableId = null;
            error = 0;
            int resultBufferSize = 0;
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "BufferDecrypt");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#496 cannot get proc BufferDecrypt", null);

            _BufferDecrypt bufferDecrypt = (_BufferDecrypt)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_BufferDecrypt));

            // Buffer of 100 bytes for the zero-terminated id that native code writes.
            IntPtr destroyableIdPtr = Marshal.AllocHGlobal(100);

            // Native code returns a pointer to the decrypted bytes and reports their count in
            // resultBufferSize and any error code in error.
            IntPtr resultPtr = bufferDecrypt(buffer, buffer.Length, ref error, ref resultBufferSize, destroyableIdPtr);

            // A size of 0 or less gives a null result, with destroyableId still null; error keeps
            // whatever native code wrote, so the caller can tell failures apart.
            if (resultBufferSize <= 0)
            {
                Marshal.FreeHGlobal(destroyableIdPtr);
                return null;
            }

            // Exactly resultBufferSize bytes are copied, for example 512 for a size of 512, so the
            // array has no terminator or padding.
            byte[] result = new byte[resultBufferSize];
            Marshal.Copy(resultPtr, result, 0, resultBufferSize);

            destroyableId = Marshal.PtrToStringAnsi(destroyableIdPtr);

            // Both native pointers are freed only after their contents are copied into managed
            // memory.
            Marshal.FreeHGlobal(resultPtr);
            Marshal.FreeHGlobal(destroyableIdPtr);

            return result;
        }

        /// <summary>
        /// Encodes the text with the caller's encoding rather than UTF-8 and decodes the result
        /// with the same encoding. A null text or encoding throws before the native call; a result
        /// size of 0 or less gives null.
        /// </summary>
        public string ConvertFromQuotedPrintable(string text, Encoding encoding)
        {
            int resultBufferSize = 0;
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "ConvertFromQuotedPrintable");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#501 cannot get proc ConvertFromQuotedPrintable", null);

            _ConvertFromQuotedPrintable convertFromQuotedPrintable = (_ConvertFromQuotedPrintable)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_ConvertFromQuotedPrintable));
            byte[] bufferText = encoding.GetBytes(text);
            IntPtr resultPtr = convertFromQuotedPrintable(bufferText, bufferText.Length, ref resultBufferSize);
            if (resultBufferSize <= 0)
                return null;

            byte[] result = new byte[resultBufferSize];
            // Copies exactly resultBufferSize bytes from the returned pointer before decoding
            // them.
            Marshal.Copy(resultPtr, result, 0, resultBufferSize);

            return encoding.GetString(result);
        }

        /// <summary>
        /// Returns the native int as is; this code gives its values no meaning.
        /// </summary>
        public int GetSecurityProfile()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetSecurityProfile");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#110 cannot get proc GetSecurityProfile", null);

            _GetSecurityProfile getSecurityProfile = (_GetSecurityProfile)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetSecurityProfile));
            return getSecurityProfile();
        }

        /// <summary>
        /// Same steps as GetWellemexVersion: the returned pointer is read as an ANSI string and
        /// then freed with FreeHGlobal.
        /// </summary>
        public string InviteEmailText()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "InviteEmailText");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc InviteEmailText", null);

            _InviteEmailText inviteEmailText = (_InviteEmailText)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_InviteEmailText));

            IntPtr result = inviteEmailText();

            string ret = Marshal.PtrToStringAnsi(result);
            Marshal.FreeHGlobal(result);

            return ret;
        }

        /// <summary>
        /// Copies the returned text through PtrToStringAnsi and then frees the native pointer.
        /// </summary>
        public string WellemexMailHtmlText()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "WellemexMailHtmlText");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc WellemexMailHtmlText", null);

            _WellemexMailHtmlText wellemexMailHtmlText = (_WellemexMailHtmlText)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_WellemexMailHtmlText));

            IntPtr result = wellemexMailHtmlText();

            string ret = Marshal.PtrToStringAnsi(result);
            Marshal.FreeHGlobal(result);

            return ret;
        }

        /// <summary>
        /// context is always converted, so a null context becomes a null pointer. Both a null key
        /// and an empty key become a null pointer, so native code cannot tell them apart.
        /// </summary>
        public string GetResourceText(string context, string key)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetResourceText");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#482 cannot get proc GetResourceText", null);

            _GetResourceText GetResourceText = (_GetResourceText)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetResourceText));

            IntPtr result = GetResourceText(nativeUtf8FromString(context), (String.IsNullOrEmpty(key)) ? null : nativeUtf8FromString(key));

            // The ANSI text is HTML-decoded before the pointer is freed, so an entity such as
            // &amp; comes back as &.
            String ret = HttpUtility.HtmlDecode(Marshal.PtrToStringAnsi(result));
            Marshal.FreeHGlobal(result);

            return ret;
           
        }

        /// <summary>
        /// Same steps as the other text exports: the result is copied as ANSI and then freed with
        /// FreeHGlobal.
        /// </summary>
        public string WellemexMailPlainText()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "WellemexMailPlainText");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc WellemexMailPlainText", null);

            _WellemexMailPlainText wellemexMailPlainText = (_WellemexMailPlainText)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_WellemexMailPlainText));

            IntPtr result = wellemexMailPlainText();

            string ret = Marshal.PtrToStringAnsi(result);
            Marshal.FreeHGlobal(result);

            return ret;
        }

        /// <summary>
        /// Returns the native text and not a Boolean. A missing export still throws through
        /// ThrowMe, but any exception from the call or the copy is swallowed and gives "".
        /// </summary>
        public string IsNewVersion()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsNewVersion");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc IsNewVersion", null);

            _IsNewVersion IsNewVersion = (_IsNewVersion)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsNewVersion));

            string ret = "";
            try
            {
                IntPtr result = IsNewVersion();
                ret = Marshal.PtrToStringAnsi(result);
                Marshal.FreeHGlobal(result); 
            }
            catch { }

            return ret;
        }
        
        /// <summary>
        /// Calls the export named HasSenderCert with one UTF-8 email and a 4-byte Boolean, and
        /// passes the native int through unchanged.
        /// </summary>
        public int __HasSenderCert(string email, bool downloadInThread)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "HasSenderCert");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#294 cannot get proc HasSenderCert", null);

            _HasSenderCert hasSenderCert = (_HasSenderCert)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_HasSenderCert));

            return hasSenderCert(nativeUtf8FromString(email), downloadInThread);
        }

        /// <summary>
        /// A null or empty emails string returns 0 before the export lookup, so for such input a
        /// missing HasCert export raises no error.
        /// </summary>
        public int __HasCert(string emails, bool downloadInThread)
        {
            if (string.IsNullOrEmpty(emails)) return 0;

            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "HasCert");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#311 cannot get proc HasCert", null);

            _HasCert hasCert = (_HasCert)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_HasCert));

            return hasCert(nativeUtf8FromString(emails), downloadInThread);
        }

        /// <summary>
        /// The int is passed through unchanged, and the Boolean result comes back through default
        /// 4-byte marshalling.
        /// </summary>
        public Boolean __IsPerm(int func)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsPerm");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#311 cannot get proc IsPerm", null);

            _IsPerm IsPerm = (_IsPerm)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsPerm));

            return IsPerm(func);
        }

        /// <summary>
        /// The file name goes across as zero-terminated UTF-8, and the native Boolean is returned
        /// unchanged.
        /// </summary>
        public Boolean DeleteFileSafely(string fileName)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "DeleteFileSafely");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#392 cannot get proc DeleteFileSafely", null);

            _DeleteFileSafely deleteFileSafely = (_DeleteFileSafely)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_DeleteFileSafely));

            return deleteFileSafely(nativeUtf8FromString(fileName));
        }

        /// <summary>
        /// Each folder string is converted separately, so a null ignoreFolder reaches native code
        /// as a null pointer and an empty one as an empty C string.
        /// </summary>
        public Boolean ClearTempFolder(string folder, string ignoreFolder)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "ClearTempFolder");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#581 cannot get proc ClearTempFolder", null);

            _ClearTempFolder ClearTempFolder = (_ClearTempFolder)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_ClearTempFolder));

            return ClearTempFolder(nativeUtf8FromString(folder), nativeUtf8FromString(ignoreFolder));
        }

        /// <summary>
        /// Takes no arguments and gives no result, so any failure inside native code is invisible
        /// to the caller.
        /// </summary>
        public void DeleteCertsCache()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "DeleteCertsCache");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#381 cannot get proc DeleteCertsCache", null);

            _DeleteCertsCache deleteCertsCache = (_DeleteCertsCache)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_DeleteCertsCache));

            deleteCertsCache();
        }

        /// <summary>
        /// Only a positive native result counts as success, so 0 and negative values give false.
        /// </summary>
        public Boolean DestroyEmail(string id, string from)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "DestroyEmail");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#294 cannot get proc DestroyEmail", null);

            _DestroyEmail destroyEmail = (_DestroyEmail)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_DestroyEmail));

            return destroyEmail(nativeUtf8FromString(id), nativeUtf8FromString(from))>0;
        }

        /// <summary>
        /// The key is sent as UTF-8 and the native int is returned unchanged.
        /// </summary>
        public int GetIniOption(string key)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetIniOption");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#690 cannot get proc GetIniOption", null);

            _GetIniOption GetIniOption = (_GetIniOption)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetIniOption));

            return GetIniOption(nativeUtf8FromString(key));
        }

        /// <summary>
        /// Builds the text as "Message / Source / StackTrace" from the exception, or uses "" when
        /// ex is null, and always logs at Error level. No format arguments are passed, so braces in
        /// the exception text are not read as placeholders.
        /// </summary>
        public void LogWrite(string err, Exception ex)
        {
            string s = "";
            if (ex != null)
            {
                s = string.Format("{0} / {1} / {2}", ex.Message, ex.Source, ex.StackTrace);
            }
            LogWrite(Log.LogLevel.Error, err, s);
        }

        /// <summary>
        /// The export is looked up before the message is formatted. A null message becomes empty.
        /// String.Format runs only when args are given: "n={0}" with 3 gives "n=3", while without
        /// args "{0}" stays as literal text.
        /// </summary>
        public void LogWrite(Log.LogLevel level, string err, string message, params object[] args)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "LogWrite");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#381 cannot get proc LogWrite", null);

            _LogWrite LogWrite = (_LogWrite)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_LogWrite));

            if (message == null) message = String.Empty;
            if (args.Length > 0) message = String.Format(message, args);

            // LogWrite here is the local delegate, which hides the method of the same name inside
            // this body; if the local were renamed, this line would call this class's own overload
            // instead.
            LogWrite((int)level, nativeUtf8FromString(err), nativeUtf8FromString(message));
        }

        /// <summary>
        /// Returns the native count unchanged.
        /// </summary>
        public int GetTokenAttempts()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetTokenAttempts");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#644 cannot get proc GetTokenAttempts", null);

            _GetTokenAttempts GetTokenAttempts = (_GetTokenAttempts)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetTokenAttempts));
            return GetTokenAttempts();
        }

        /// <summary>
        /// The file name goes across as UTF-8, and the returned text is copied as ANSI before the
        /// pointer is freed.
        /// </summary>
        public string GetCertInfo(string fileName)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetCertInfo");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#37 cannot get proc GetCertInfo", null);

            _GetCertInfo GetCertInfo = (_GetCertInfo)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetCertInfo));

            IntPtr result = GetCertInfo(nativeUtf8FromString(fileName));

            string ret = Marshal.PtrToStringAnsi(result);
            Marshal.FreeHGlobal(result);

            return ret;
        }

        /// <summary>
        /// Both ints pass through unchanged, and so does the native result.
        /// </summary>
        public int ShowMessage(int id, int cfg)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "ShowMessage");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#488 cannot get proc ShowMessage", null);

            _ShowMessage ShowMessage = (_ShowMessage)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_ShowMessage));
            return ShowMessage(id, cfg);
        }

        /// <summary>
        /// The text is sent as UTF-8, is_error as a 4-byte Boolean and load_mode as a plain int;
        /// the native result is returned as is.
        /// </summary>
        public int ShowMessageBox(string text, bool is_error, int load_mode)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "ShowMessageBox");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#488 cannot get proc ShowMessageBox", null);

            _ShowMessageBox ShowMessageBox = (_ShowMessageBox)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_ShowMessageBox));
            return ShowMessageBox(nativeUtf8FromString(text), is_error, load_mode);
        }

        /// <summary>
        /// Gives null for null, so native code gets a null pointer. Otherwise it gives the UTF-8
        /// bytes plus one extra element, which stays zero because new arrays are zero-filled and so
        /// acts as the C string terminator. For example, "abc" gives 4 bytes, and "é", which takes
        /// two bytes in UTF-8, gives 3.
        /// </summary>
        private byte[] nativeUtf8FromString(string managedString)
        {
            if (managedString == null)
                return null;
            byte[] nativeUtf8Bytes;

            // This GetBytes call only measures the length; the second call writes into the array
            // that is one byte longer, which leaves the last byte zero.
            int byteCount = System.Text.Encoding.UTF8.GetBytes(managedString).Length;
            nativeUtf8Bytes = new byte[byteCount + 1];
            System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, nativeUtf8Bytes, 0);

            return nativeUtf8Bytes;
        }

        /// <summary>
        /// mode and maxWait pass through unchanged, and so does the native result.
        /// </summary>
        public int WaitForLogin(int mode, int maxWait)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "WaitForLogin");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#314 cannot get proc WaitForLogin", null);

            _WaitForLogin waitForLogin = (_WaitForLogin)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_WaitForLogin));

            return waitForLogin(mode, maxWait);
        }

        /// <summary>
        /// The int flag goes across unchanged, and the native int comes back unchanged.
        /// </summary>
        public int SetIgnoreTokenChecking(int ignore)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "SetIgnoreTokenChecking");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#757 cannot get proc SetIgnoreTokenChecking", null);

             _SetIgnoreTokenChecking setIgnoreTokenChecking = (_SetIgnoreTokenChecking)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_SetIgnoreTokenChecking));
             return setIgnoreTokenChecking(ignore);
        }

        /// <summary>
        /// Unlike most wrappers, a missing export returns "" instead of throwing, and any exception
        /// during the call or the copy is caught, leaving "".
        /// </summary>
        public String GetWellemexFolder()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetWellemexFolder");
            if (pAdd == IntPtr.Zero)
                return "";

            _GetWellemexFolder GetWellemexFolder = (_GetWellemexFolder)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetWellemexFolder));

            String ret = "";
            try
            {
                IntPtr result = GetWellemexFolder();
                ret = Marshal.PtrToStringAnsi(result);
                Marshal.FreeHGlobal(result);
            }
            catch { }
            return ret;
        }

        public String GetTempFolder(string subFolder)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "GetTempFolder");
            // Like GetWellemexFolder, a missing export or a failed call gives "" instead of
            // throwing.
            if (pAdd == IntPtr.Zero)
                return "";

            _GetTempFolder GetTempFolder = (_GetTempFolder)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_GetTempFolder));

            String ret = "";
            try
            {
                // The subfolder is sent as UTF-8. Forward slashes in the returned path become
                // backslashes, so a/b/tmp comes back as a\b\tmp.
                IntPtr result = GetTempFolder(nativeUtf8FromString(subFolder));
                ret = Marshal.PtrToStringAnsi(result);
                ret = ret.Replace("/", "\\");
                Marshal.FreeHGlobal(result);
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Returns false when the export is missing or when the call throws, and true otherwise.
        /// The native function returns nothing, so true means only that the call returned.
        /// </summary>
        public bool LogShrink(string log_file)
        {
             IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "LogShrink");
            if (pAdd == IntPtr.Zero)
                return false;

            _LogShrink LogShrink = (_LogShrink)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_LogShrink));

            try
            {
                LogShrink(nativeUtf8FromString(log_file));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The test is inverted compared with most wrappers: a native 0 means success and gives
        /// true, while any other value gives false.
        /// </summary>
        public Boolean ConnectToTokenServer(bool use_process_events)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "ConnectToTokenServer");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#835 cannot get proc ConnectToTokenServer", null);

            _ConnectToTokenServer tokenConnected = (_ConnectToTokenServer)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_ConnectToTokenServer));

            return tokenConnected(use_process_events) == 0;
        }

        /// <summary>
        /// Only a positive native result counts as connected.
        /// </summary>
        public Boolean IsServerConnected()
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsServerConnected");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#835 cannot get proc IsServerConnected", null);

            _IsServerConnected isServerConnected = (_IsServerConnected)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsServerConnected));

            return isServerConnected() > 0;
        }

        /// <summary>
        /// The question number passes through unchanged, and a positive result means true.
        /// </summary>
        public Boolean IsShowQuestion(int question)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "IsShowQuestion");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#835 cannot get proc IsShowQuestion", null);

            _IsShowQuestion isShowQuestion = (_IsShowQuestion)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_IsShowQuestion));

            return isShowQuestion(question) > 0;
        }

        /// <summary>
        /// The Boolean is turned into 1 or 0 by hand because the delegate takes an int; a positive
        /// result means success.
        /// </summary>
        public Boolean SaveShowQuestion(int question, Boolean saveShow)
        {
            IntPtr pAdd = NativeMethods.GetProcAddress(pDll, "SaveShowQuestion");
            if (pAdd == IntPtr.Zero)
                WellemexException.ThrowMe("loadLibrary#835 cannot get proc SaveShowQuestion", null);

            _SaveShowQuestion saveShowQuestion = (_SaveShowQuestion)Marshal.GetDelegateForFunctionPointer(pAdd, typeof(_SaveShowQuestion));

            return saveShowQuestion(question, (saveShow)?1:0) > 0;
        }

        #region DELEGATES METHODS

        /// <summary>
        /// Each delegate must match its native export exactly in parameter order, sizes and Cdecl
        /// convention, because GetDelegateForFunctionPointer cannot check them. byte[] parameters
        /// reach native code as a pointer to the first element, or as null, and Boolean uses the
        /// default 4-byte marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _QApplicationCreate(int appId, Boolean useQCore);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _QApplicationFree(int appId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenConnected();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenClose();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsTokenSw();

        /// <summary>
        /// The byte[] parameter carries a zero-terminated UTF-8 string built by
        /// nativeUtf8FromString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsUserLogged(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Boolean _IsEmailDestroyingEnabled();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _LicenseLeftDays();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsKestrelInstallation();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _WarningDifferentSender();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _RunWellemexInvite();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _RunWellemexMail(byte[] fileName, byte[] entryId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _WellemexMailExitCode(byte[] entryId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _RunWellemexClient(byte[] args);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetWellemexVersion();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _TokenLogin(byte[] password);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _FileEncrypt(byte[] fileName, byte[] recipients, int decryptFrom, int decryptTo, int decryptCount, int closeWindow, int noReply, 
                byte[] destroyableStr, byte[] deniableMsg, byte[] deniableAtt, int securityProfile, int decryptCountForMe);

        /// <summary>
        /// The ref ints travel as pointers to caller variables, while the two IntPtr parameters are
        /// buffers that the caller allocates and native code fills.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _FileDecrypt(byte[] fileName, ref int noReply, ref int closeWindow, IntPtr destroyableId, ref int from, ref int to, IntPtr verifySignatureMsg, bool downloadInThread);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsNoReply(byte[] filename);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsAdvancedSettingsCount(byte[] buffer, int bufferSize);

        /// <summary>
        /// Returns a native buffer whose length comes back through resultSize; destroyableId is a
        /// buffer that the caller allocates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _BufferDecrypt(byte[] buffer, int bufferSize, ref int error, ref int resultSize, IntPtr destroyableId);

        /// <summary>
        /// Returns a native buffer whose byte count is written to resultSize.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _ConvertFromQuotedPrintable(byte[] buffer, int bufferSize, ref int resultSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _GetSecurityProfile();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _InviteEmailText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _WellemexMailHtmlText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetResourceText(byte[] context, byte[] key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _WellemexMailPlainText();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _IsNewVersion();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _HasSenderCert(byte[] email, bool downloadInThread);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _HasCert(byte[] emails, bool downloadInThread);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Boolean _IsPerm(int func);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Boolean _DeleteFileSafely(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Boolean _ClearTempFolder(byte[] folder, byte[] ignoreFolder);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _DeleteCertsCache();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _DestroyEmail(byte[] id, byte[] from);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _GetIniOption(byte[] key);

        /// <summary>
        /// level takes the int value of Log.LogLevel; errCore and message are zero-terminated UTF-8
        /// arrays.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _LogWrite(int level, byte[] errCore, byte[] message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _GetTokenAttempts();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetCertInfo(byte[] fileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _ShowMessage(int id, int cfg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _ShowMessageBox(byte[] text, Boolean is_error, int load_mode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _WaitForLogin(int mode, int maxWait);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _SetIgnoreTokenChecking(int ignore);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetWellemexFolder();
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr _GetTempFolder(byte[] sub_folder);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void _LogShrink(byte[] log_file);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _ConnectToTokenServer(Boolean use_process_events);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsServerConnected();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _IsShowQuestion(int question);

        /// <summary>
        /// saveShow is an int because SaveShowQuestion passes 1 or 0 itself instead of relying on
        /// Boolean marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int _SaveShowQuestion(int question, int saveShow);
        #endregion
       
    }
}
