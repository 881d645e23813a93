/*
 * Tracks temporary files that processes register in the LockedFiles table and deletes the ones
 * left behind. AddFileLock stores one process id per path. A background loop runs
 * checkLockedFiles, which prunes hour-old rows whose files are gone and then walks the common temp
 * folder. There it deletes files past a grace period that have no row, have their PID check off,
 * or whose process is no longer running, and then removes emptied folders. A row named [system]
 * stores when the last pass finished and its result, and that time decides whether the next pass
 * may start.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RenroLor
{
    public class OpenedTempFiles
    {
        /// <summary>
        /// In-memory view of one LockedFiles row. It carries two flags: whether the file has been
        /// probed for a lock, and whether the owner's process id should be checked.
        /// </summary>
        internal class LckFile
        {
            internal string File;
            internal int PID;
            internal DateTime LastTest;
            private bool testedForLock;
            private bool use_pid_test;
            private const string LOCK_TEST = "locktest,";
            private const string PID_TEST = "pidtest,";
            internal bool UsePidTest { get { return use_pid_test; } }
            internal string FileLower { get { if (string.IsNullOrEmpty(File)) return string.Empty; return File.ToLower(); } }
            /// <summary>
            /// A non-positive pid turns the PID check off and counts the file as already probed, so
            /// with empty data checkLockedFiles treats it as deletable. Data "pidtest,locktest,"
            /// restores both flags as on; "locktest," alone restores the probe but leaves the PID
            /// check off.
            /// </summary>
            internal LckFile(int pid, string file, DateTime lastTest, string data)
            {
                PID = pid;
                File = file;
                LastTest = lastTest;
                testedForLock = false;
                use_pid_test = true;
                if (string.IsNullOrEmpty(data)) data = string.Empty;
                if (pid <= 0) { use_pid_test = false; testedForLock = true; }
                if (data.Contains(LOCK_TEST)) testedForLock = true;
                // A saved lock test brings back its PID flag; with an empty data string a positive PID
                // starts as "use PID test, lock not yet tested".
                if (data.Contains(LOCK_TEST)) use_pid_test = data.Contains(PID_TEST);
            }
            /// <summary>
            /// When Lib.IsFileLocked reports true the PID check is switched off; a false result or
            /// an exception leaves it on. The probe flag always flips from false to true here, so
            /// every probe performed returns true, telling the caller to persist the flags.
            /// </summary>
            internal bool TestFileLock()
            {
                if (testedForLock) return false;
                bool test1 = this.use_pid_test;
                bool test2 = this.testedForLock;
                try { use_pid_test = true; if (Lib.IsFileLocked(this.File)) use_pid_test = false; } catch (Exception) { use_pid_test = true; };
                testedForLock = true;

                return test2 != this.testedForLock || test1 != this.use_pid_test;
            }
            /// <summary>
            /// Both flags set gives "pidtest,locktest,", neither gives an empty string; the
            /// constructor reads either back into the same flags.
            /// </summary>
            internal string GetData()
            {
                StringBuilder data = new StringBuilder();
                if (use_pid_test) data.Append(PID_TEST);
                if (testedForLock) data.Append(LOCK_TEST);

                return data.ToString();
            }
            /// <summary>
            /// Measured from the row's time column set by AddFileLock. Registered at 10:00 and
            /// checked at 10:03 gives 180, which is past the 120-second grace period.
            /// </summary>
            internal int GetOpenedSeconds()
            {
                return (int)(DateTime.Now - this.LastTest).TotalSeconds;
            }
        }
        /// <summary>
        /// Pause between background passes; backgroundChecking multiplies it by 60000 to get
        /// milliseconds.
        /// </summary>
        public const int DELAY_TEST_MINUTES = 1;
        /// <summary>
        /// Files registered or written more recently than this many seconds are left alone.
        /// </summary>
        public const int MIN_FILE_OPENED_SECONDS = 120;
        public const int DELAY_TO_RECORD_IS_OLD_MINUTES = 60;// test only records older 60 minutes

        private static OpenedTempFiles __this;
        /// <summary>
        /// Creates the shared instance on the first call; later calls get the same object and its
        /// run flags.
        /// </summary>
        public static OpenedTempFiles GetInstance()
        {
            if (__this != null) return __this;
            __this = new OpenedTempFiles();

            return __this;
        }

        private DAL dal;
        private bool running = false;
        private ListString remove_folders;
        private bool run_check_files;
        private OpenedTempFiles()
        {
            dal = DAL.GetInstance(null);
            run_check_files = true;
        }

        ~OpenedTempFiles()
        {
        }
        /// <summary>
        /// The running flag is never cleared in this class, so after CancelFileChecking another
        /// call returns at once. With start_test the first pass runs on the caller's thread before
        /// the loop is queued.
        /// </summary>
        public void StartFilesChecking(bool start_test = false)
        {
            if (running) return;
            running = true;
            this.run_check_files = true;
            if (start_test) { this.checkLockedFiles(); }
            this.run_check_files = true;
            Task.Factory.StartNew(() => backgroundChecking());
        }
        /// <summary>
        /// The stop flag is checked before and after each pass, so a stop that arrives during the
        /// one-minute sleep takes effect only when the sleep ends.
        /// </summary>
        private void backgroundChecking()
        {
            do
            {
                if (!this.run_check_files) return;
                this.checkLockedFiles();
                if (!this.run_check_files) return;
                System.Threading.Thread.Sleep(DELAY_TEST_MINUTES * 60000);
            }
            while (this.run_check_files);
        }
        /// <summary>
        /// A pass in progress stops before its next file but still writes the [system] row.
        /// </summary>
        public bool CancelFileChecking()
        {
            this.run_check_files = false;
            return true;
        }
        /// <summary>
        /// The subselect hands INSERT OR REPLACE the id of any existing row with this filename, so
        /// re-registering targets that row. It also resets time and empties data, which clears the
        /// saved probe flags.
        /// </summary>
        public bool AddFileLock(string fileName, int procId)
        {
            if (string.IsNullOrEmpty(fileName) || procId <= 0) return false;

            try
            {
                var q = new SQLiteCommand(@"
INSERT OR REPLACE INTO LockedFiles(id, process_id, filename, appname, data, time, changed)
VALUES( (select id from LockedFiles where filename=@filename), @process_id, @filename, @appname, @data, @time, @changed);", dal.GetConnection());
                q.Parameters.AddWithValue("@process_id", procId);
                q.Parameters.AddWithValue("@filename", fileName);
                q.Parameters.AddWithValue("@appname", "");
                q.Parameters.AddWithValue("@data", "");
                q.Parameters.AddWithValue("@time", DateTime.Now);
                q.Parameters.AddWithValue("@changed", DateTime.Now);

                q.ExecuteNonQuery();
            }
            catch (Exception ex) { Log.Write("AddFileLock#86", LogErrorLevel.CriticalError, ex); return false; }

            return true;
        }
        /// <summary>
        /// Leaves the time column alone, so GetOpenedSeconds still measures from registration.
        /// </summary>
        private bool updateFileLock(LckFile file)
        {
            if (file == null) return false;

            try
            {
                var q = new SQLiteCommand(@"UPDATE LockedFiles SET data=@data, changed=@changed WHERE filename=@filename", dal.GetConnection());
                q.Parameters.AddWithValue("@data", file.GetData());
                q.Parameters.AddWithValue("@filename", file.File);
                q.Parameters.AddWithValue("@changed", DateTime.Now);

                q.ExecuteNonQuery();
            }
            catch (Exception ex) { Log.Write("removeLockedFile#250", LogErrorLevel.CriticalError, ex); return false; }

            return true;
        }
        /// <summary>
        /// Returns int.MaxValue when the [system] row is missing or unreadable, so a fresh database
        /// never skips a pass.
        /// </summary>
        private int getSecondsFromLastTest()
        {
            int retValue = int.MaxValue;
            try
            {
                var result = dal.Select("SELECT time FROM LockedFiles WHERE filename='[system]'");
                if (result.Count() == 0) return int.MaxValue;
                var date = Lib.GetDate(result[0]["time"]);
                retValue = (int)(DateTime.Now - date).TotalSeconds;
            }
            catch(Exception ex ) { string s = ex.Message; };

            return retValue;
        }
        /// <summary>
        /// Stores "OK" or the last exception message and stamps time with now;
        /// getSecondsFromLastTest reads that stamp before the next pass.
        /// </summary>
        private void testedNow(string data)
        {
            try
            {
                var q = new SQLiteCommand(@"
INSERT OR REPLACE INTO LockedFiles( id, filename, data, time, changed)
VALUES( (select id from LockedFiles where filename=@filename), @filename, @data, @time, @changed);", dal.GetConnection());
                q.Parameters.AddWithValue("@filename", "[system]");
                q.Parameters.AddWithValue("@data", data);
                q.Parameters.AddWithValue("@time", DateTime.Now);
                q.Parameters.AddWithValue("@changed", DateTime.Now);

                q.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                Log.Write("testedNow#215", LogErrorLevel.CriticalError, ex);
            }
        }
        /// <summary>
        /// Matches the exact path. Database exceptions are not caught here; they reach the per-file
        /// handler in checkLockedFiles.
        /// </summary>
        private LckFile GetFileFromDb(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            var q = new SQLiteCommand("SELECT process_id,time,data FROM LockedFiles WHERE filename=@filename", dal.GetConnection());
            q.Parameters.AddWithValue("@filename", fileName);
            var list = dal.Select(q);
            if (list.Count() == 0) return null;

            LckFile file = new LckFile(Lib.GetInt(list[0]["process_id"], 0), fileName, Lib.GetDate(list[0]["time"]), Lib.GetString(list[0]["data"], ""));
            return file;
        }
        /// <summary>
        /// At 12:00 the cutoff is 11:00. The row id goes into the PID slot, so the caller deletes
        /// these rows by id.
        /// </summary>
        private LckFile[] getOldsRecords()
        {
            DateTime time_dif = DateTime.Now.AddMinutes(-DELAY_TO_RECORD_IS_OLD_MINUTES);
            SQLiteCommand q = new SQLiteCommand("SELECT id, filename, time FROM LockedFiles WHERE filename<>'[system]' and time<@time", dal.GetConnection());
            q.Parameters.AddWithValue("@time", time_dif);
            var list = dal.Select(q);
            if (list.Count() == 0) return new LckFile[] { };
            LckFile[] retValue = list.Select(row => new LckFile(Lib.GetInt(row["id"], 0), Lib.GetString(row["filename"], ""), Lib.GetDate(row["time"]), "")).ToArray();

            return retValue;
        }
        private bool removeLockedFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;

            try
            {
                var q = new SQLiteCommand("DELETE FROM LockedFiles WHERE filename=@filename", dal.GetConnection());
                q.Parameters.AddWithValue("@filename", fileName);

                q.ExecuteNonQuery();
            }
            catch (Exception ex) { Log.Write("removeLockedFile#250", LogErrorLevel.CriticalError, ex); return false; }

            return true;
        }
        private bool removeLockedFile(int id)
        {
            if (id <= 0) return false;

            try
            {
                var q = new SQLiteCommand(@"DELETE FROM LockedFiles WHERE (id=@id);", dal.GetConnection());
                q.Parameters.AddWithValue("@id", id);

                q.ExecuteNonQuery();
            }
            catch (Exception ex) { Log.Write("removeLockedFile#407", LogErrorLevel.CriticalError, ex); return false; }

            return true;
        }
        /// <summary>
        /// Steps run in order: prune old rows, clear empty subfolders, judge each file, then delete
        /// the folders of removed files. Reaching the end, even through a caught error, refreshes
        /// the [system] row. Returning early for a recent pass or a missing temp folder leaves it
        /// untouched.
        /// </summary>
        private bool checkLockedFiles()
        {
            // deleteUnlockedFile adds to this list and is called only from this method, so it must
            // be created here first.
            if (remove_folders == null) remove_folders = new ListString();
            string tmpFodler = Constants.GetCommonTempFolder("files", true);
            string lastResult = "OK";
            try
            {
                // 1. проверим сколько прошло времени с тестирования, если меньше N минут, то выходим
                if (this.getSecondsFromLastTest() < DELAY_TO_RECORD_IS_OLD_MINUTES) return false;

                // 2. сначала проверим все lock файлы старше 60 минут на существование файла, если нет файла - удаляем запись в БД
                var olds = getOldsRecords();
                foreach (var o in olds)
                {
                    if (!File.Exists(o.File))
                    {
                        removeLockedFile(o.PID);
                    }
                }


                // 3. если нет временных файлов в папках - выходим
                if (!Directory.Exists(tmpFodler)) return false;
                remove_folders.Clear();
                var tmpFiles = Directory.GetFiles(tmpFodler, "*.*", SearchOption.AllDirectories);
                // Only direct subfolders with no files are removed; a folder that holds only
                // subfolders fails to delete and is skipped.
                removeEmptyFolders(tmpFodler);
                if (tmpFiles.Length == 0) { testedNow(lastResult); return false; }

                // обработаем найденные временные файлы
                for (int i = 0; i < tmpFiles.Length; i++)
                {
                    if (!run_check_files)
                    {// если получили сигнал на остановку, то проверки на этом останавливаем, но рекорд нужно обновить этот
                        break;
                    }
                    try
                    {
                        string file = tmpFiles[i];
                            // 1. найти запись в БД по этому файлу, если записи нет, то проверить дату модификации
                            var lck_file = this.GetFileFromDb(file);
                            if (lck_file == null)
                            {
                                // сделаем дополнительную проверку, может запись есть, но не найдена, только если прошло много времени от создания/модификации файла
                                var fileInfo = new FileInfo(file);
                                if (!fileInfo.Exists) continue;
                                // An unregistered file last written 150 seconds ago exceeds the
                                // 120-second limit and is deleted. One written 60 seconds ago is
                                // kept for a later pass.
                                int secs = (int)(DateTime.Now - fileInfo.LastWriteTime).TotalSeconds;
                                if (secs > MIN_FILE_OPENED_SECONDS)
                                {
                                    this.deleteUnlockedFile(file);
                                    debugLog("__checkUnlockFiles#449", "lck_file is null, auto-removed [{0}]", file);
                                }

                                continue;
                            }
                            // Recently registered files are skipped before the lock probe, so they
                            // are probed on a later pass.
                            if (lck_file.GetOpenedSeconds() < MIN_FILE_OPENED_SECONDS) continue;

                            // протестируем файл на использование, пометить что файл тестировался на занятость
                            if (lck_file.TestFileLock()) { this.updateFileLock(lck_file); }

                            // протестурем для данного файла запись process & pid
                            bool to_delete = false;
                            // The PID check is off either because the process id was non-positive
                            // or because the lock probe reported true.
                            if (!lck_file.UsePidTest)
                            {// если нет информации о процессе владельца файла, то тут только занятость важна файла
                                to_delete = true;
                            }
                            else
                            {// необходимо проверить работает ли еще процесс? возможно он убит или упал, 
                                try
                                {
                                    // Process.GetProcessById throws when no process has that id,
                                    // so the catch is what marks the file for deletion. A living
                                    // process that reuses the id keeps the file.
                                    var process = Process.GetProcessById(lck_file.PID);
                                    if (process == null) throw new Exception("process is down!");
                                }
                                catch
                                {// теперь процесса нет, удаляем файл запись и сам файл если есть
                                    debugLog("__checkUnlockFiles#469", "Process is down: PID={0}, FILE={1}", lck_file.PID, file);
                                    to_delete = true;
                                }
                            }
                            if (to_delete)
                            {
                                deleteUnlockedFile(file);
                            }
                    }
                    catch (Exception ex)
                    {
                        // The error becomes the recorded result, but the loop moves on to the next
                        // file.
                        Log.Write("__checkUnlockFiles#414", LogErrorLevel.CriticalError, ex);
                        lastResult = ex.Message;
                    }
                }
                if (remove_folders.Count > 0)
                {
                    for (int i = 0; i < remove_folders.Count; i++)
                    {
                        // A non-recursive delete throws for folders that still hold entries; those
                        // are left in place.
                        try { Directory.Delete(remove_folders[i], false); }
                        catch { }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write("__checkUnlockFiles#430", LogErrorLevel.CriticalError, ex);
                lastResult = ex.Message;
            }

            // отметить как протестированное
            testedNow(lastResult);

            return true;
        }
        private void debugLog(string text, params object[] args)
        {
        }
        /// <summary>
        /// Failures on single folders are ignored, so one undeletable folder does not stop the
        /// rest.
        /// </summary>
        private void removeEmptyFolders(string path)
        {
            try
            {
                string[] folders = Directory.GetDirectories(path);
                if (folders.Length == 0) return;
                string[] files = null;
                foreach (string dir in folders)
                {
                    try
                    {
                        files = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
                        if (files.Length == 0)
                        {
                            Directory.Delete(dir);
                            debugLog("removeEmptyFolders#524", "OK: Empty folder removed [{0}]", dir);
                        }
                    }
                    catch { }/*skip ex*/
                }
            }
            catch (Exception ex) { Log.Write("removeEmptyFolders#296", LogErrorLevel.CriticalError, ex); }
        }
        /// <summary>
        /// If SafetyDelete throws, the row and folder are left alone and false is returned, so the
        /// file is tried again on the next pass.
        /// </summary>
        private bool deleteUnlockedFile(string file)
        {
            try
            {
                var filecrypt = new FileCrypting();
                filecrypt.SafetyDelete(file);
                this.removeLockedFile(file);
                this.remove_folders.AddIfNotExist(Path.GetDirectoryName(file));
                debugLog("__checkUnlockFiles#483", "File deleted: [{0}], folder: [{1}]", file);

                return true;
            }
            catch (Exception ) { debugLog("__checkUnlockFiles#490", "File deleting failed: [{0}]", file); }


            return false;
        }
    }
}
