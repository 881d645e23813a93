/*
 * Stores certificates, tokens and options in one SQLite file, through a single DAL instance and
 * one connection held in static fields. GetInstance builds the instance once; the constructor
 * records the file name, opens the connection and creates any missing tables, in that order. Reads
 * go through the format-based Select, which splices arguments into the SQL text and turns each row
 * into a column-name dictionary; typed helpers map those rows to certificate and key objects.
 * Writes bind their values as parameters on the shared connection, so they rely on it already
 * being open. Dispose closes the connection and clears the instance so the next GetInstance starts
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace RenroLor
{
    public class DAL : IDisposable
    {
        /// <summary>
        /// Single instance handed out by GetInstance; Dispose resets it to null so a later call
        /// builds a new one.
        /// </summary>
        private static DAL that;
        /// <summary>
        /// Shared by every instance; the write helpers use it directly instead of calling
        /// GetConnection, so it must be opened first.
        /// </summary>
        private static SQLiteConnection sqliteConnection;
        /// <summary>
        /// Read only when GetConnection builds a new connection, so changing it has no effect while
        /// a connection is already open.
        /// </summary>
        private static string databaseFile;

        //options keys
        private const string keyMailText = "mail_text";


        /// <summary>
        /// The file name is stored before GetConnection because the connection string is formatted
        /// from it, and CreateTables needs that open connection.
        /// </summary>
        internal DAL(string databaseFilename)
        {
            databaseFile = databaseFilename;
            GetConnection();
            CreateTables();
        }
        /// <summary>
        /// Clearing both statics means the next GetInstance runs the constructor again and reopens
        /// the database.
        /// </summary>
        public void Dispose()
        {
            if (sqliteConnection != null) sqliteConnection.Close();
            sqliteConnection = null;
            that = null;
        }

        /// <summary>
        /// Once an instance exists the file name argument is ignored, so only the first caller
        /// chooses the database.
        /// </summary>
        public static DAL GetInstance(string databaseFilename = null)
        {
            //can always call and receive *one* instance
            if (that != null)
                return that;

            if (String.IsNullOrEmpty(databaseFilename))
            {
                // The default path is the folder constant and file name constant concatenated,
                // then passed to Path.Combine as a single string.
                databaseFilename = Path.Combine(Constants.defaultDataFolder + Constants.databaseFilename);
            }
            that = new DAL(databaseFilename);
            return that;
        }

        public SQLiteConnection GetConnection()
        {
            if (sqliteConnection == null) // защита под многопоточность не нужна
            {
                var connectionString = string.Format(Constants.ConnectionStringFormat, databaseFile);
                var connection = new SQLiteConnection(connectionString);
                // OpenAndReturn opens the connection and returns it, so it is cached and returned
                // in one step.
                return (sqliteConnection = connection.OpenAndReturn());
            }
            return sqliteConnection;
        }


        /// <summary>
        /// Arguments are substituted into the SQL text with String.Format, so any literal brace in
        /// the query must be doubled even when no arguments are passed. For example, Select("{0}
        /// {1}", "SELECT * FROM Token ", "WHERE type=9") runs "SELECT * FROM Token  WHERE type=9".
        /// </summary>
        public List<Dictionary<string, object>> Select(string query, params object[] args)
        {

            query = String.Format(query, args);
            GetConnection();

            var sqliteCommand = new SQLiteCommand(query, sqliteConnection);

            return Select(sqliteCommand);
        }

        /// <summary>
        /// Returns one dictionary per row, in reader order; an empty result gives an empty list.
        /// </summary>
        public List<Dictionary<string, object>> Select(SQLiteCommand command)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // GetValues yields the row's column names as keys. Each value is then read
                    // back from the reader by name, so the dictionary holds typed objects such as
                    // DateTime or byte[] instead of strings.
                    rows.Add(reader.GetValues()
                                    .Cast<object>()
                                    .ToDictionary(key => key.ToString(), key => reader[key.ToString()]));
                }
            }
            return rows;
        }

        /// <summary>
        /// A clause longer than one character gets "WHERE " prepended; an empty clause adds
        /// nothing. Every result is sorted newest expiry first, so the table queried must have an
        /// expires column. Example: ("SELECT * FROM Certificates", "serialnumber='1A'") becomes
        /// "SELECT * FROM Certificates WHERE serialnumber='1A' ORDER BY expires DESC".
        /// </summary>
        public List<Dictionary<string, object>> SelectWithExpires(string query, string whereClause = "")
        {
            if (!String.IsNullOrEmpty(whereClause) && whereClause.Length > 1)
            {
                //because we forget in code to set WHERE
                whereClause = String.Format("WHERE {0}", whereClause);
            }

            return Select("{0} {1} {2}", query, whereClause, "ORDER BY expires DESC");
        }


        /// <summary>
        /// pem is read with "as", giving null when the column holds no blob, while expires and
        /// downloaded are hard casts to DateTime.
        /// </summary>
        public List<SqlCertificate> SelectCertificates(string whereClause = "")
        {
            var data = SelectWithExpires("SELECT * FROM Certificates", whereClause);
            return data.Select(row => new SqlCertificate(
                                        row["pem"] as byte[],
                                        row["serialnumber"].ToString(),
                                        row["emailaddress"].ToString(),
                                        (DateTime)row["expires"],
                                        (DateTime)row["downloaded"])
                        ).ToList();
        }

        /// <summary>
        /// An empty clause updates every row in Certificates. A null clause throws at the Length
        /// check.
        /// </summary>
        public void UpdateCertificates(byte[] pem, string serialNumber, string emailAddress, DateTime expires, DateTime downloaded, string whereClause = "")
        {

            if (whereClause.Length > 1)
            {
                //because we forget in code to set WHERE
                whereClause = String.Format("WHERE {0}", whereClause);
            }

            // Only the WHERE text is spliced into the statement; all column values go through
            // parameters.
            string localQuery = String.Format(@"UPDATE Certificates SET pem=@pem, serialnumber=@serialnumber, emailaddress=@emailaddress, expires=@expires, downloaded=@downloaded {0}", whereClause);

            SQLiteCommand command = new SQLiteCommand(localQuery, sqliteConnection);
            command.Parameters.AddWithValue("@pem", pem);
            command.Parameters.AddWithValue("@serialnumber", serialNumber);
            command.Parameters.AddWithValue("@emailaddress", emailAddress);
            // Dates are stored in UTC here, as in the insert and replace methods, so every stored
            // time uses the same base.
            command.Parameters.AddWithValue("@expires", expires.ToUniversalTime());
            command.Parameters.AddWithValue("@downloaded", downloaded.ToUniversalTime());

            command.ExecuteNonQuery();
        }

        public void DeleteAllCertificates()
        {
            string localQuery = "DELETE FROM Certificates";

            SQLiteCommand command = new SQLiteCommand(localQuery, sqliteConnection);


            command.ExecuteNonQuery();
        }
        public void DeleteCertificateBySerial(string serialnumber)
        {
            string localQuery = "DELETE FROM Certificates WHERE serialnumber=@serialnumber";

            SQLiteCommand command = new SQLiteCommand(localQuery, sqliteConnection);
            command.Parameters.AddWithValue("@serialnumber", serialnumber);

            command.ExecuteNonQuery();
        }


        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless, but it also means an existing table keeps
        /// its old columns.
        /// </summary>
        public void CreateTables()
        {
            new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Certificates(id INTEGER PRIMARY KEY AUTOINCREMENT, pem BLOB, serialnumber VARCHAR(10), emailaddress NVARCHAR(100), expires DATETIME, downloaded DATETIME);", sqliteConnection).ExecuteNonQuery();
            new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS LockedFiles(id INTEGER PRIMARY KEY AUTOINCREMENT, process_id INTEGER, filename NVARCHAR(500), appname NVARCHAR(200), data NVARCHAR(200), time DATETIME, changed DATETIME );", sqliteConnection).ExecuteNonQuery();
            new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Options(key CHAR(10) PRIMARY KEY, value NVARCHAR(10000));", sqliteConnection).ExecuteNonQuery();
            new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Groups(id INTEGER PRIMARY KEY AUTOINCREMENT, name NVARCHAR(100) UNIQUE, emails NVARCHAR(1000));", sqliteConnection).ExecuteNonQuery();
            new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS Token(id INTEGER PRIMARY KEY AUTOINCREMENT, serial VARCHAR(10), email NVARCHAR(100), data BLOB, type INTEGER);", sqliteConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Always adds a new row with a fresh id, so the same serial or email can appear more than
        /// once.
        /// </summary>
        public void InsertIntoCertificates(byte[] pem, string serialNumber, string emailAddress, DateTime expires, DateTime downloaded)
        {
            SQLiteCommand command = new SQLiteCommand(@"
INSERT INTO Certificates(pem, serialnumber, emailaddress, expires, downloaded)
VALUES(@pem, @serialnumber, @emailaddress, @expires, @downloaded);", sqliteConnection);
            command.Parameters.AddWithValue("@pem", pem);
            command.Parameters.AddWithValue("@serialnumber", serialNumber);
            command.Parameters.AddWithValue("@emailaddress", emailAddress);
            command.Parameters.AddWithValue("@expires", expires.ToUniversalTime());
            command.Parameters.AddWithValue("@downloaded", downloaded.ToUniversalTime());
            command.ExecuteNonQuery();

        }
        /// <summary>
        /// The subquery finds the id of an existing row with the same email. When it finds one,
        /// INSERT OR REPLACE overwrites that row and keeps its id. When it finds none, id is NULL
        /// and AUTOINCREMENT assigns a new one, so at most one row per email is kept.
        /// </summary>
        public void ReplaceIntoCertificates(byte[] pem, string serialNumber, string emailAddress, DateTime expires, DateTime downloaded)
        {
            SQLiteCommand command = new SQLiteCommand(@"
INSERT OR REPLACE INTO Certificates(id, pem, serialnumber, emailaddress, expires, downloaded)
VALUES((select id from Certificates where emailaddress=@emailaddress),@pem, @serialnumber, @emailaddress, @expires, @downloaded);", sqliteConnection);
            command.Parameters.AddWithValue("@pem", pem);
            command.Parameters.AddWithValue("@serialnumber", serialNumber);
            command.Parameters.AddWithValue("@emailaddress", emailAddress);
            command.Parameters.AddWithValue("@expires", expires.ToUniversalTime());
            command.Parameters.AddWithValue("@downloaded", downloaded.ToUniversalTime());
            command.ExecuteNonQuery();

        }

        /// <summary>
        /// Any failure is logged, and a missing row or an error both return an empty string, so
        /// callers cannot tell "unset" from "failed".
        /// </summary>
        public string GetMailText()
        {
            try
            {
                var query = @"SELECT value FROM Options WHERE key='mail_text'";
                var rows = this.Select(query); //yes this.Select!

                var row = rows.FirstOrDefault();
                if (row != null)
                    return row["value"].ToString();

            }
            catch (Exception ex)
            {
                Log.Write("GetMailText#287", LogErrorLevel.Error, ex);
            }
            return "";

        }

        /// <summary>
        /// Works like GetMailText, but for the license key: an empty string comes back when the row
        /// is missing or the query fails.
        /// </summary>
        public string GetLicenseString()
        {
            try
            {
                var query = @"SELECT value FROM Options WHERE key='license'";
                var rows = this.Select(query); //yes this.Select!

                var row = rows.FirstOrDefault();
                if (row != null)
                    return row["value"].ToString();

            }
            catch (Exception ex)
            {
                Log.Write("GetMailText#287", LogErrorLevel.Error, ex);
            }
            return "";

        }

        /// <summary>
        /// Upserts by serial in the same way as ReplaceIntoCertificates does by email. It returns
        /// true whenever ExecuteNonQuery does not throw.
        /// </summary>
        public bool InsertKeyToToken(string serial, string email, string data, int type)
        {
            SQLiteCommand command = new SQLiteCommand(@"
INSERT OR REPLACE INTO Token(id, serial, email, data, type)
VALUES((select id from Token where serial=@serial),@serial, @email, @data, @type);", sqliteConnection);
            command.Parameters.AddWithValue("@serial", serial);
            command.Parameters.AddWithValue("@email", email);
            command.Parameters.AddWithValue("@data", data);
            command.Parameters.AddWithValue("@type", type);
            command.ExecuteNonQuery();

            return true;
        }


        /// <summary>
        /// Rows with type 9 go to GetTempKeys and all others come here. A row with a NULL type
        /// matches neither query, because SQL comparisons with NULL are not true.
        /// </summary>
        public List<RestoreInfoCert> GetKeys()
        {
            return getKeysByWhere("WHERE type<>9");
        }


        public List<RestoreInfoCert> GetTempKeys()
        {
            return getKeysByWhere("WHERE type=9");
        }

        /// <summary>
        /// The clause is passed as a format argument without an ORDER BY, so the order of keys is
        /// whatever SQLite returns.
        /// </summary>
        private List<RestoreInfoCert> getKeysByWhere(string whereClause)
        {
            string localQuery = "SELECT * FROM Token ";
            var keys = Select("{0} {1}", localQuery, whereClause);
            return keys.Select(
                            row => new RestoreInfoCert(
                                row["email"].ToString(),
                                row["serial"].ToString(),
                                Lib.ByteToString(row["data"] as byte[])
                                )
                        ).ToList();

        }

    }


}
