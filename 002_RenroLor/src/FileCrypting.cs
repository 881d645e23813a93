using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RenroLor
{
    /// <summary>
    /// Encrypts a file into a ".mtk" container for the given recipient certificates, or decrypts
    /// such a container (or the older XML form) back to the original name. One instance works on
    /// one file, and its detected version is cached after the first check.
    /// </summary>
    public class FileCrypting
    {
        public const int BUFFER_SIZE_DEFAULT = 512 * 1024; // 512KB
        public event EventHandler OnCryptingProgressChanged;
        /// <summary>
        /// First byte written to every new container. The reader subtracts 65 from it, so this
        /// value is read back as VERSION_C (2).
        /// </summary>
        private const int NOW_VERSION_ASCII = 67; // C
        // historical compatibility, do not change version and string
        private const int VERSION_A = 0;
        /// <summary>
        /// VERSION_B files carry a pad count byte and ten reserved bytes after the block count.
        /// VERSION_C files skip eleven bytes at the same place, so both headers have the same
        /// length.
        /// </summary>
        private const int VERSION_B = 1;
        public const int VERSION_C = 2;
        /// <summary>
        /// Version codes above this are rejected when a binary container is recognised. Codes below
        /// it without their own branch in the readers get no extra bytes skipped.
        /// </summary>
        private const int VERSION_SUPPORTED_MAX = 3;
        private string decryptFolder = null;
        private string fileName;
        private int blockSize;
        /// <summary>
        /// Caches the result of the format check, so IsTalkeyDocument and Decrypt share one
        /// detection. It is never reset, so the instance must not be reused after the file changes.
        /// </summary>
        private TalkeyDocumentVersion? myVersion = null;
        private X509Certificate2List recipientCerts;
        /// <summary>
        /// Get Name of the encrypted file
        /// </summary>
        public string GetEncryptedFileName { get; private set; }
        /// <summary>
        /// Message of a failure?
        /// </summary>
        public string GetFailedMessage { get; private set; }

        /// <summary>
        /// Size in bytes of each Int32 length field, matching BitConverter.GetBytes(int).
        /// </summary>
        private static int LEN_INT = 4;
        private byte[] signature = null;
        /// <summary>
        /// Set by any of the SetDecryptTime, SetDecryptCount, SetEmailNoReply or
        /// SetEmailCloseWindow calls. The last call made decides it, so a later call with
        /// enable=false switches off settings made earlier.
        /// </summary>
        private bool advancedCrypting = false;
        private DateTime? timeCryptingFrom = null;
        private DateTime? timeCryptingTo = null;
        private int countDecrypt = 0;
        private bool emailNoReply = false;
        private int emailCloseWindow = 0;

        /// <summary>
        /// blockSize must be positive, because encryption divides by it. When openInFolder is
        /// given, decryption writes into that folder and keeps the encrypted file.
        /// </summary>
        public FileCrypting(string fileName, X509Certificate2List recipientCerts, int blockSize = BUFFER_SIZE_DEFAULT, string openInFolder = null)
        {
            this.fileName = fileName;
            this.recipientCerts = recipientCerts;
            this.blockSize = blockSize;
            this.decryptFolder = openInFolder;
        }

        public FileCrypting()
        {
            blockSize = BUFFER_SIZE_DEFAULT;
        }
        #region public methods

        /// <summary>
        /// is Document encrypted by My Talkey?
        /// </summary>
        /// <param name="throw_exception">[optional],[default=false] if true then throw exception</param>
        /// <returns>is encrypted by My Talkey?</returns>
        public bool IsTalkeyDocument(bool throw_exception = false)
        {
            // With throw_exception false, a file that cannot be parsed counts as NONE.
            TalkeyDocumentVersion version = getMyFileVersion(throw_exception);
            bool result = (version != TalkeyDocumentVersion.NONE);
            return result;
        }

        /// <summary>
        /// encrypt file
        /// </summary>
        /// <returns>true if success, else no</returns>
        public bool Encrypt()
        {
            // Cleared first, so a failed run never reports the name from an earlier success.
            GetEncryptedFileName = string.Empty;
            return encryptStreamed(TypeMsgStruct.FILE);
        }

        /// <summary>
        /// decrypt file
        /// </summary>
        /// <returns>name of the decrypted file or string.Empty</returns>
        public string Decrypt()
        {
            TalkeyDocumentVersion version = getMyFileVersion();
            switch (version)
            {
                case TalkeyDocumentVersion.NONE:
                    return string.Empty;
                //old version, kept forever
                case TalkeyDocumentVersion.MYTALKEY_OLD:
                    // Works in place: the file is overwritten with plaintext and then renamed
                    // without ".mtk". If the name has no ".mtk" ending, the overwritten file stays
                    // under its own name and an empty string is returned.
                    return decryptOld(fileName, recipientCerts);
                //new version
                case TalkeyDocumentVersion.MYTALKEY_LONG_FILE:
                    return decryptStreamed();
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// get verion of file
        /// </summary>
        /// <param name="throw_exception">[optional],[default=false],if true then throw exception</param>
        /// <returns>My Talkey file's version</returns>
        private TalkeyDocumentVersion getMyFileVersion(bool throw_exception = false)
        {
            // Detection runs only once per instance, so a throw_exception value passed later has
            // no effect.
            if ( !myVersion.HasValue )
            {
                myVersion = getTalkeyDocument(fileName, throw_exception);
            }
            return myVersion.Value;
        }

        /// <summary>
        /// old file decrypting
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="recipientCerts"></param>
        /// <returns></returns>
        private static string decryptOld(string fileName, X509Certificate2List recipientCerts)
        {
            string s = "";
            // Takes the text of the first "data" element. If there is none, s stays empty and
            // decrypts to an empty byte array.
            XmlReader reader = XmlReader.Create( fileName );
            while( reader.Read() )
            {
                if ( reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("data") )
                {
                    reader.Read();
                    s = reader.Value;
                    break;
                }
            }
            reader.Close();
            // The old format stores the whole token-encrypted payload as one Base64 string, so the
            // file is held in memory at once.
            byte[] byteLock = System.Convert.FromBase64String(s);
            byte[] encrypted = Token.GetInstance().Decrypt(byteLock, recipientCerts);
            if( encrypted == null ) TalkeyException.ThrowMe(2); //Santa says: "We can not decrypt the document! XML old way"
            File.WriteAllBytes(fileName, encrypted);
            string origName = GetOriginalFilename(fileName);
            if( !string.IsNullOrEmpty(origName) )
            {
                File.Move(fileName, origName);
            }
            return origName;
        }

        /// <summary>
        /// enctryption stream
        /// </summary>
        /// <param name="type">type of the encryption</param>
        /// <returns>true if it succeeds, else false</returns>
        private bool encryptStreamed(TypeMsgStruct type)
        {
            GetFailedMessage = string.Empty;
            FileStream fileForRead = null;
            FileStream fileForWrite = null;
            Token token = Token.GetInstance();
            byte[] symKeyForAllRecipients = null;
            long fileLength = 0;
            bool isOk = true;
            string encryptedFileName = null;
            // Asks the token to check the login before anything is opened. Its argument is passed
            // as true.
            Token.GetInstance().IsUserLogged(true);

            try
            {
                if( OnCryptingProgressChanged != null )
                {
                    OnCryptingProgressChanged(0, EventArgs.Empty);
                }
                //open original file with read
                fileForRead = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                fileForRead.Position = 0;
                fileLength = fileForRead.Length;

                //make the msg file header - once time for the whole file (sym.key is random for once; until it will be encrypted to recipients public keys)
                string timeKeyId = "";
                byte[] timeKeyToken = null;
                if (advancedCrypting)
                {
                    // The server-issued time key adds an inner encryption layer to every block.
                    // Its id goes into the header, so decryption can ask for the key again.
                    byte[] k = WebConnect.GenerateTimeKey(timeCryptingFrom, timeCryptingTo, countDecrypt, emailNoReply, emailCloseWindow, out timeKeyId);
                    timeKeyToken = Lib.BytesFromBase64(k);
                }
                // The random symmetric key comes back through symKeyForAllRecipients and is used
                // for every block. The header carries it wrapped for each recipient.
                byte[] header = token.CreateMsgHeader(type, recipientCerts, out symKeyForAllRecipients, timeKeyId, signature, emailNoReply);

                //header can be encrypted too for extra security... but there are no valuable informations in header, and encrypting slow down speed, that is why we convert the string to byte array
                header = Lib.BytesToBase64(header);

                //once: creation extra file that will containt the new encrypted header
                encryptedFileName = fileName + ".mtk";
                byte[] buffer = null;
                fileForWrite = new FileStream(encryptedFileName, FileMode.Create, FileAccess.Write);
                fileForWrite.Position = 0;
                fileForWrite.WriteByte(NOW_VERSION_ASCII);

                //#V1 write the "num:blocks"
                long numBlocksLong = fileLength / blockSize;
                // Rounds up to whole blocks. For example, 1,200,000 bytes with 524,288-byte blocks
                // gives 2 full blocks plus a partial one, so 3.
                if( fileLength % blockSize != 0 ) numBlocksLong++;
                int num = (int)numBlocksLong;
                // An empty file or a count past Int32 range gives num <= 0 and is stored as
                // Int32.MaxValue. The readers use this count only to strip padding from VERSION_B
                // files.
                if( num <= 0 ) num = Int32.MaxValue;
                buffer = BitConverter.GetBytes(num);
                fileForWrite.Write(buffer, 0, buffer.Length);

                //#V2 TrailingNullSpaces
                byte s = (byte)(8 - (fileLength % 8));
                if( s == 8 ) s = 0;
                fileForWrite.WriteByte((byte)s);

                //#V3 write the "others"
                for( int i = 0; i < 10; i++ )
                    fileForWrite.WriteByte(0);

                //write the length of the new header
                buffer = BitConverter.GetBytes(header.Length);
                fileForWrite.Write(buffer, 0, buffer.Length);
                //write the header
                fileForWrite.Write(header, 0, header.Length);

                //read from original file and encode it in blocks by blocks
                byte[] data = null; //original file encrypted
                byte[] dataCrypted = null;
                long pos = 0;
                while( true )
                {
                    //init parameters
                    int partLength = blockSize;
                    // The last block is shortened to the bytes that remain. An empty file still
                    // writes one encrypted block of zero length.
                    if( pos + partLength > fileLength )
                    {
                        partLength = (int)(fileLength - pos);
                    }
                    fileForRead.Position = pos;

                    //Read the next block
                    data = new byte[partLength];
                    int length = fileForRead.Read(data, 0, partLength);
                    pos += length;

                    //crypt with sym. block cipher
                    if( advancedCrypting )
                    {
                        // The time-key layer is applied first, so on decryption it is removed
                        // last.
                        byte[] ll = token.EncryptRaw(data, timeKeyToken);
                        data = ll;
                        if( ll == null )
                        {
                            TalkeyException.ThrowMe(4); //Santa says: "We can not encrypt the document!"
                        }
                    }
                    dataCrypted = token.EncryptRaw(data, symKeyForAllRecipients);
                    if( dataCrypted == null )
                    {
                        TalkeyException.ThrowMe(4); //Santa says: "We can not encrypt the document!"
                    }

                    //write the length of n-th block + the encrypted n-th block
                    buffer = BitConverter.GetBytes(dataCrypted.Length);
                    fileForWrite.Write(buffer, 0, buffer.Length);
                    fileForWrite.Write(dataCrypted, 0, dataCrypted.Length);

                    //progress bar event
                    if( OnCryptingProgressChanged != null )
                    {
                        // Encryption fills 0 to 80 percent of the progress range, and the wipe in
                        // rewriteFile fills the rest. An empty file divides by zero here, which in
                        // float arithmetic gives NaN rather than an exception.
                        int v = (int)(80.0f * pos / fileLength); //Encrypt & sign <0%..80%>
                        OnCryptingProgressChanged(v, EventArgs.Empty);
                    }
                    if( pos >= fileLength )
                    {
                        break;
                    }
                    isOk = true;
                }
                if( OnCryptingProgressChanged != null )
                {
                    OnCryptingProgressChanged(80, EventArgs.Empty);
                }
                GetEncryptedFileName = encryptedFileName;
            } //try reading
            catch( Exception e )
            {
                //close the files
                closeFile(fileForWrite);
                closeFile(fileForRead);
                //delete unsuccessfull encrypted document
                try
                {
                    // Removes the partial container so that no half-written ".mtk" is left behind.
                    // Errors are ignored because the file may never have been created.
                    System.IO.File.Delete(encryptedFileName);
                }
                catch
                { ; }
                //set error message
                GetFailedMessage = e.Message;
                isOk = false;
                Log.Write("encryptStreamed#231", LogErrorLevel.CriticalError, e);
                // Rethrows after cleanup, so callers see the exception and never a false return
                // value.
                throw e;
            }
            closeFile(fileForWrite);
            closeFile(fileForRead);

            if( isOk )
            {
                //Delete the original unencrypted file
                try
                {
                    // The original is wiped and then deleted only after the container is closed. A
                    // failed wipe is only logged, so encryption still reports success.
                    SafetyDelete(fileName);
                }
                catch(Exception e)
                {
                    Log.Write("decryptStreamed#338", LogErrorLevel.CriticalError, e);
                }
            }
            return isOk;
        }

        /// <summary>
        /// delete the file with the rewrite before (safety deleting for more secure)
        /// </summary>
        /// <param name="fileName"></param>
        public void SafetyDelete(string fileName)
        {
            // Overwrites the content before deleting it, so the plaintext bytes are not simply
            // unlinked.
            rewriteFile(fileName);
            System.IO.File.Delete(fileName);
        }

        /// <summary>
        /// rewrite file for more security 
        /// </summary>
        /// <param name="fileName"></param>
        private void rewriteFile(string fileName)
        {
            // OpenWrite starts at position 0 without truncating, so the loop overwrites the
            // existing bytes in place with zero-filled buffers.
            using( FileStream fs = File.OpenWrite(fileName) )
            {
                long fLength = fs.Length;
                long bLength = fs.Length;
                if( bLength > BUFFER_SIZE_DEFAULT )
                    bLength = BUFFER_SIZE_DEFAULT;

                byte[] buffer = new byte[bLength];

                int retryes = 0;
                while( fLength > 0 )
                {
                    // The last chunk is shrunk to fit, so the file length never grows.
                    if( fLength < bLength )
                    {
                        bLength = fLength;
                        buffer = new byte[bLength];
                    }
                    fs.Write(buffer, 0, buffer.Length);
                    fLength -= buffer.Length;

                    if( OnCryptingProgressChanged != null )
                    {
                        // Maps the wipe onto 80 to 100 percent. For example, half of the file
                        // remaining gives 100 - 10 = 90.
                        int p = (int)(100.0f - ((20.0f * fLength) / fs.Length)); // <80%..100%>
                        OnCryptingProgressChanged(p, EventArgs.Empty);
                    }
                } //while
                fs.Close();
                fs.Dispose();
            }
            if( OnCryptingProgressChanged != null )
            {
                OnCryptingProgressChanged(100, EventArgs.Empty);
            }
        }

        /// <summary>
        /// decryptStreamed
        /// </summary>
        /// <returns>name of the decrypted file, or string.Empty</returns>
        private string decryptStreamed()
        {
            GetFailedMessage = string.Empty;

            string origName = GetOriginalFilename(fileName);
            // A name without the ".mtk" ending cannot be mapped back, so nothing is decrypted.
            if( string.IsNullOrEmpty(origName) ) return string.Empty;

            FileStream fileForRead = null;
            FileStream fileForWrite = null;

            Token token = Token.GetInstance();
            byte[] key = null;

            int numBlocks = 0;
            long fileLength = 0;

            int trailingNullsSpaces = 0;
            bool shouldDeleteOriginalFileName = true;
            if( !string.IsNullOrEmpty(decryptFolder) )
            {
                origName = Path.Combine(decryptFolder, Path.GetFileName(origName));
                // When the output goes to another folder, the encrypted source is kept.
                shouldDeleteOriginalFileName = false;
            }

            try
            {
                if( OnCryptingProgressChanged != null )
                {
                    OnCryptingProgressChanged(0, EventArgs.Empty);
                }
                //read encrypted file
                fileForRead = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                fileForRead.Position = 0;
                fileLength = fileForRead.Length;
                byte[] buffer = new byte[LEN_INT];

                //decrypt header = for all blocks
                int numVersion = GetNowVersionCode(fileForRead.ReadByte());
                // Publishes the container version to the Token singleton, so later token
                // operations see it.
                Token.GetInstance().MtkVersion = numVersion;
                fileForRead.Read(buffer, 0, LEN_INT);
                numBlocks = BitConverter.ToInt32(buffer, 0);
                //#V2
                if( numVersion == VERSION_B )
                {
                    trailingNullsSpaces = (int)fileForRead.ReadByte();
                    //#V3
                    for( int i = 0; i < 10; i++ ) fileForRead.ReadByte();
                }
                //#V3
                if( numVersion == VERSION_C )
                {
                    //#V4
                    for( int i = 0; i < 11; i++ ) fileForRead.ReadByte();
                }
                fileForRead.Read(buffer, 0, LEN_INT);
                int headerLength = BitConverter.ToInt32(buffer, 0);
                byte[] header = new byte[headerLength];
                fileForRead.Read(header, 0, headerLength);
                header = Lib.BytesFromBase64(header);

                //return true, if the header has keyPack struct with your certificatehash, understand: the key is for you, go on
                byte[] timeKeyToken = null;
                bool emailNoReply = false;
                int emailCloseWindow = 0;
                int signatureState;
                key = token.GetKeyFromHeader(header, recipientCerts, out timeKeyToken, out emailNoReply, out emailCloseWindow, out signatureState);
                // A no-reply container is not decrypted here. Only the flag is recorded, and the
                // caller reads it through EmailNoReply().
                if( emailNoReply )
                {
                    this.emailNoReply = emailNoReply;
                    closeFile(fileForRead);
                    return string.Empty;
                }
                if( key == null )
                {
                    TalkeyException.ThrowMe(3); // Santa says: "We can not decrypt the document!"
                }
                byte[] timeDecryptToken = null;
                if( timeKeyToken != null )
                {
                    timeDecryptToken = Lib.BytesFromBase64(timeKeyToken);
                    this.emailNoReply = emailNoReply;
                    this.emailCloseWindow = emailCloseWindow;
                }

                //create the file for decrypted bytes
                fileForWrite = new FileStream(origName, FileMode.Create, FileAccess.Write);
                fileForWrite.Position = 0;

                byte[] bufferCrypted = null;
                byte[] bufferDecrypted = null;
                long writedLength = 0;
                int write_seq = 0;
                #region iterate blocks and decrypt it
                while( true )
                {
                    // Blocks are read until end of file. The stored block count is used only for
                    // padding removal.
                    if( fileForRead.Position == fileForRead.Length ) break;
                    // read length of encrypted block
                    fileForRead.Read(buffer, 0, LEN_INT);
                    int length = BitConverter.ToInt32(buffer, 0);
                    // Counts ciphertext bytes read, so progress is measured against the container
                    // length, not the output length.
                    writedLength += length;

                    // read encrypted block
                    bufferCrypted = new byte[length];
                    fileForRead.Read(bufferCrypted, 0, length);

                    // decrypt block 
                    bufferDecrypted = token.DecryptRaw(bufferCrypted, key);

                    if( bufferDecrypted == null ) TalkeyException.ThrowMe(4); //Santa says: "We can not decrypt the document!"

                    //advanced decrypting, if document has time or count decrypt
                    if( timeDecryptToken != null )
                    {
                        // Removes the inner time-key layer after the outer symmetric layer, the
                        // reverse of the order used when encrypting.
                        byte[] l = token.DecryptRaw(bufferDecrypted, timeDecryptToken);
                        bufferDecrypted = l;
                    }

                    if( bufferDecrypted == null ) TalkeyException.ThrowMe(4); //Santa says: "We can not decrypt the document!"
                    write_seq++;
                    // Only VERSION_B files record a pad count. They strip it from the block whose
                    // sequence number reaches the stored block count.
                    if( numVersion == VERSION_B && write_seq >= numBlocks )
                    {
                        //Remove trailing NullSpaces
                        if( trailingNullsSpaces > 0 )
                        {
                            Lib.RemoveTrailingNull(ref bufferDecrypted, trailingNullsSpaces);
                        }
                    }

                    // write decrypted block to the new file
                    fileForWrite.Write(bufferDecrypted, 0, bufferDecrypted.Length);

                    if( OnCryptingProgressChanged != null )
                    {
                        int p = (int)(100.0f * writedLength / fileLength); // Decryption done <0%..100%>
                        OnCryptingProgressChanged(p, EventArgs.Empty);
                    }
                } //while
                #endregion

                if( OnCryptingProgressChanged != null )
                {
                    OnCryptingProgressChanged(100, EventArgs.Empty);
                }
            } //try reading
            catch( Exception e )
            {
                closeFile(fileForWrite);
                closeFile(fileForRead);
                Log.Write("decryptStreamed#330", LogErrorLevel.CriticalError, e);
                try
                {
                    if( fileForWrite != null ) System.IO.File.Delete(origName);
                }
                catch
                {
                    ;
                }
                origName = string.Empty;
                GetFailedMessage = e.Message;
                throw e;
            }
            closeFile(fileForWrite);
            closeFile(fileForRead);

            //Delete the encrypted file
            if( !string.IsNullOrEmpty(origName) && shouldDeleteOriginalFileName )
            {
                try
                {
                    // A failed delete is only logged, and the decrypted name is still returned.
                    File.Delete(fileName);
                }
                catch(Exception e)
                {
                    Log.Write("decryptStreamed#391", LogErrorLevel.CriticalError, e);
                }
            }
            return origName;
        }

        public bool EmailNoReply()
        {
            return emailNoReply;
        }

        public int EmailCloseWindow()
        {
            return emailCloseWindow;
        }

        public void SetEmailNoReply(bool noReply)
        {
            // Also turns the advanced layer on or off, which affects the other decryption limits
            // as well.
            this.advancedCrypting = noReply;
            this.emailNoReply = noReply;
        }

        public void SetEmailCloseWindow(int closeWindow, bool enable)
        {
            this.advancedCrypting = enable;
            this.emailCloseWindow = closeWindow;
        }

        /// <summary>
        /// nullptr check and try close without exception
        /// </summary>
        /// <param name="fs"></param>
        private static void closeFile(FileStream fs)
        {
            if( fs == null ) return;
            try
            {
                fs.Close();
                fs.Dispose();
            }
            catch
            {
                ;
            }
            // Only the local copy is cleared. The caller's reference still points to the closed
            // stream.
            fs = null;
        }

        /// <summary>
        /// encrypted -> original ?
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>original file name (without .mtk) or string.Empty if it is not mtk encrypted file</returns>
        private static string GetOriginalFilename(string fileName)
        {
            string origName = fileName;

            const string delScope = ".mtk";
            // The suffix check ignores case, so ".MTK" is accepted too.
            if( !fileName.Right(delScope.Length).Equals(delScope, StringComparison.OrdinalIgnoreCase) )
            {
                return string.Empty;
            }
            return origName.RightRemove(delScope.Length);
        }

        /// <summary>
        /// convert version from char to int
        /// </summary>
        /// <param name="versionAscii"></param>
        /// <returns></returns>
        private static int GetNowVersionCode(int versionAscii)
        {
            // Turns the ASCII letter into a code counted from 'A' = 0. A ReadByte of -1 at end of
            // file gives -66.
            int version = versionAscii - 65;
            return version;
        }
        #endregion

        #region public static methohs

        /// <summary>
        /// is Document encrypted by My Talkey?
        /// </summary>
        /// <param name="fileName">path&name to test for validity</param>
        /// <param name="throwException">[optional],[default=false] if true then throw exception</param>
        /// <returns>is encrypted by My Talkey?</returns>
        public static bool IsTalkey(string fileName, bool throwException = false)
        {
            TalkeyDocumentVersion version = getTalkeyDocument(fileName, throwException);
            bool result = (version != TalkeyDocumentVersion.NONE);
            return result;
        }

        /// <summary>
        /// get version of My Talkey's file 
        /// </summary>
        /// <param name="fileName">path&name to test for validity</param>
        /// <param name="throwException">[optional],[default=false] if true then throw exception</param>
        /// <returns>version of MyTalkeyFile</returns>
        private static TalkeyDocumentVersion getTalkeyDocument(string fileName, bool throwException = false)
        {
            //Binary State
            TalkeyDocumentVersion version = checkBinaryDocument(fileName, throwException);
            if( version != TalkeyDocumentVersion.NONE )
            {
                return version;
            }
            //XML State
            XmlReader reader = XmlReader.Create(fileName);
            version = getDocumentVersionByXml(reader, throwException);
            return version;
        }

        /// <summary>
        /// checkBinaryDocument
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        private static TalkeyDocumentVersion checkBinaryDocument(string fileName, bool throwException = false)
        {
            if( string.IsNullOrEmpty(fileName) ) return TalkeyDocumentVersion.NONE;
            // Only files ending in ".mtk" are checked as binary containers.
            if( !fileName.ToLower().EndsWith(".mtk") )
            {
                return TalkeyDocumentVersion.NONE;
            }

            TalkeyDocumentVersion result = TalkeyDocumentVersion.NONE;
            try
            {
                FileStream fileForRead = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                fileForRead.Position = 0;
                int numVersion = 0;
                int numBlocks = 0;
                int headerLength = 0;
                byte[] buffer = new byte[LEN_INT];
                try
                {
                    //read header for all blocks
                    numVersion = GetNowVersionCode(fileForRead.ReadByte());
                    if( numVersion < VERSION_A || numVersion > VERSION_SUPPORTED_MAX )
                    {
                        closeFile(fileForRead);
                        return TalkeyDocumentVersion.NONE;
                    }
                    fileForRead.Read(buffer, 0, LEN_INT);
                    numBlocks = BitConverter.ToInt32(buffer, 0);
                    //#V2
                    if( numVersion == VERSION_B )
                    {
                        int trailingNullSpaces = (int)fileForRead.ReadByte();
                        //#V3
                        for( int i = 0; i < 10; i++ ) fileForRead.ReadByte();
                    }
                    //#V3
                    if( numVersion == VERSION_C)
                    {
                        //#V4
                        for( int i = 0; i < 11; i++ ) fileForRead.ReadByte();
                    }
                    fileForRead.Read(buffer, 0, LEN_INT);
                    headerLength = BitConverter.ToInt32(buffer, 0);
                    // Negative counts or lengths mean the file is not a container, and they also
                    // keep the array allocation below from failing.
                    if( numBlocks < 0 || headerLength < 0 )
                    {
                        closeFile(fileForRead);
                        return TalkeyDocumentVersion.NONE;
                    }
                    byte[] header = new byte[headerLength];
                    fileForRead.Read(header, 0, headerLength);
                    header = Lib.BytesFromBase64(header);
                    //test if encrypt type := "MsgStruct"
                    MemoryStream ms = new MemoryStream(header);
                    // A valid container header is a serialized MsgStruct, so its XML element names
                    // identify the format.
                    result = getDocumentVersionByXml( XmlReader.Create(ms), throwException );
                    ms.Close();
                    ms.Dispose();
                }
                catch
                {
                    result = TalkeyDocumentVersion.NONE;
                }
                fileForRead.Close();
                fileForRead.Dispose();
            }
            catch( Exception )
            {
            }

            return result;
        }

        /// <summary>
        /// get type/version of My Talkey's file by XML
        /// </summary>
        /// <param name="reader">input of XML source</param>
        /// <param name="throwException">exception tr=throw/fa=no exception, only log</param>
        /// <returns>version or raw document</returns>
        private static TalkeyDocumentVersion getDocumentVersionByXml(XmlReader reader, bool throwException)
        {
            if( reader == null ) return TalkeyDocumentVersion.NONE;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            try
            {
                try
                {
                    // Element names are collected as "name|". A parse error partway through keeps
                    // the names already read and is ignored.
                    while( reader.Read() )
                    {
                        XmlNodeType type = reader.NodeType;
                        if( type != XmlNodeType.Element ) continue;
                        buffer.AppendFormat("{0}|", reader.Name);
                    }
                }
                catch
                {
                    ;
                }

                finally
                {
                    reader.Close();
                }
            }
            catch( Exception e )
            {
                if( throwException ) throw e;
                else Log.Write("Document.IsTalkey#417", LogErrorLevel.DebugError, e);
                return TalkeyDocumentVersion.NONE;
            }

            if( buffer.ToString().ToLower().Contains("msgstruct") )
            {
                return TalkeyDocumentVersion.MYTALKEY_LONG_FILE;
            }
            // The old format must consist of exactly these three elements in this order.
            if( buffer.ToString().ToLower().Equals("mytalkeyfile|filename|data|") )
            {
                return TalkeyDocumentVersion.MYTALKEY_OLD;
            }
            return TalkeyDocumentVersion.NONE;
        }
        #endregion



        public void SetSignature(byte[] signature)
        {
            this.signature = signature;
        }

        public void SetDecryptTime(DateTime from, DateTime to, bool enableDecryptTime)
        {
            this.advancedCrypting = enableDecryptTime;
            this.timeCryptingFrom = from;
            this.timeCryptingTo = to;
        }

        public void SetDecryptCount(int countDecrypt, bool enableDecryptCount)
        {
            this.advancedCrypting = enableDecryptCount;
            this.countDecrypt = countDecrypt;
        }
    }

    /// <summary>
    /// encrupted value and Base 64 it, message, document, file
    /// </summary>
    [Serializable]
    public class MsgRecipientStruct
    {
        /// <summary>
        /// input @param EncryptRaw or DecryptRaw
        /// </summary>
        public string CertificateHash { get; set; }

        /// <summary>
        /// this arrays can be BASE64 encded ones
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// Key and IV are per-recipient wrapped key material. CertificateHash selects the entry for
        /// a recipient.
        /// </summary>
        public byte[] IV { get; set; }
    }

    /// <summary>
    /// reciepiets
    /// </summary>
    [Serializable]
    public class EmailRecipientStructs : List<MsgRecipientStruct>
    {
    }

    /// <summary>
    /// encrupted value and Base 64 it, message, document, file
    /// </summary>
    [Serializable]
    public class MsgStruct
    {
        /// <summary>
        /// The variable constants name come back from times when there were only emails.
        /// </summary>
        internal const int VERSION1_DEFAULT = 1;
        /// <summary>
        /// type only message or file too
        /// </summary>
        public TypeMsgStruct TypeMsg;

        /// <summary>
        /// this arrays can be BASE64 encded ones
        /// </summary>
        public EmailRecipientStructs recipients = new EmailRecipientStructs();

        /// <summary>
        /// default 3
        /// </summary>
        public int Version = 3;

        public byte[] Message { get; set; }

        /// <summary>
        /// sign the whole struct and key
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// time decrypt settings
        /// </summary>
        public string TimeKeyId { get; set; }

        /// <summary>
        /// noreply, close window after decrypt
        /// </summary>
        public string Prefs { get; set; }

        /// <summary>
        /// get recipinet certificates
        /// </summary>
        /// <returns></returns>
        public EmailRecipientStructs GetRecipients()
        {
            return recipients;
        }

        /// <summary>
        /// add new recipient into the list of recipients
        /// </summary>
        /// <param name="recipient"></param>
        public void RecipientAdd(MsgRecipientStruct recipient)
        {
            recipients.Add(recipient);
        }

        /// <summary>
        /// set noreply for message or file
        /// </summary>
        public void SetNoReply()
        {
            if( string.IsNullOrEmpty(Prefs) )
            {
                // A placeholder gives position 0 something to overwrite. Position 0 holds the
                // no-reply flag, '1' meaning set.
                Prefs = " ";
            }
            char[] c = Prefs.ToCharArray();
            c[0] = '1';
            Prefs = new string(c);
        }

        /// <summary>
        /// is noreply for message or file?
        /// </summary>
        /// <returns></returns>
        public bool IsNoReply()
        {
            if( string.IsNullOrEmpty(Prefs) ) return false;
            return StringExtensions.Left(Prefs, 1).Equals("1");
        }

        /// <summary>
        /// serialize to byte[]
        /// </summary>
        /// <param name="use_base64_encoding">convert serialize result to base64</param>
        /// <returns>serialized data</returns>
        public byte[] Serialize(bool use_base64_encoding = false)
        {
            byte[] bytes = null;
            using( var ms = new MemoryStream() )
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());
                serializer.Serialize(ms, this);
                bytes = ms.ToArray();
            }
            if( use_base64_encoding )
            {
                bytes = Lib.BytesToBase64(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// serialize from byte[]
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static MsgStruct Deserialize(byte[] bytes)
        {
            MsgStruct result = null;
            if( bytes == null || bytes.Length < 3 ) TalkeyException.ThrowMe("MsgStruct:Deserialize#92: empty array");
            // Plain XML is recognised by the "<?" declaration at the start. Anything else is
            // treated as Base64 and decoded first.
            bool isXml = (bytes[0] == '<' && bytes[1] == '?'); //first 2 bytes are "<?"... that is plain XML, otherwise base64
            if( !isXml )
            {
                bytes = Lib.BytesFromBase64(bytes);
            }

            using( System.IO.MemoryStream memStream = new System.IO.MemoryStream(bytes) )
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MsgStruct));
                result = (MsgStruct)serializer.Deserialize(memStream);
            }
            return result;

        }
    }
}
