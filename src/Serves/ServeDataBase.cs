/*
 * Creates, version-checks and wraps the client's local SQLite database, a password-protected file
 * DB.db in a Rec folder under the user's application data. CreateDB runs the setup. It opens an
 * existing file and compares its ClientSystem version row with Models.ClientSystem.DBVersion, and
 * any mismatch or read failure deletes the file and rebuilds it with all tables. Each instance
 * holds one connection and one command built from the shared connection string. A caller must call
 * Open before batchSql or tableSql and Close afterwards, and Close disposes both, so each instance
 * serves one open-use-close cycle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace valrarex.Serves
{
    public class ServeDataBase
    {
        private SQLiteConnection sqlitecn;
        /// <summary>
        /// Shared by batchSql and tableSql, each of which overwrites its CommandText, so an
        /// instance runs one statement at a time.
        /// </summary>
        private SQLiteCommand cmd;
        public ServeDataBase()
        {
            //创建连接
            sqlitecn = new SQLiteConnection(connstr);
            //创建命令
            cmd = new SQLiteCommand();
        }
        //静态方法创建数据表
        private static string DBPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec";
        /// <summary>
        /// Carries the password that the last branch of CreateDB sets with ChangePassword on a new
        /// file, so every instance opens the file with the same key.
        /// </summary>
        private static string connstr = "Data Source=" + DBPath + "\\DB.db;Password=YOUR_DB_PASSWORD";
        /// <summary>
        /// Brings the database file to the current schema version by recursion: once the file is
        /// deleted, the next call finds no file and takes the final branch, which builds a fresh
        /// database. Example: a stored Version that differs from DBVersion deletes the file, the
        /// rebuild inserts DBVersion, and a later call then finds a match and keeps the file.
        /// </summary>
        public static void CreateDB()
        {
            if (File.Exists(DBPath + "\\DB.db"))
            {
                ServeDataBase SDB = new ServeDataBase();
                try
                {
                    SDB.Open();
                    // Throws if the password does not open the file or the table is missing, and
                    // either error leads to the catch, which rebuilds.
                    DataTable dt = SDB.tableSql("SELECT * FROM ClientSystem");
                    SDB.Close();
                    // Only the first row's Version is compared; any further rows are ignored.
                    if (dt.Rows[0]["Version"].ToString() != Models.ClientSystem.DBVersion)
                    {
                        // Close has already disposed the connection, so the file is no longer held
                        // open and can be deleted.
                        File.Delete(DBPath + "\\DB.db");
                        CreateDB();
                    }
                }
                catch (Exception)
                {
                    // The connection is released before the delete, because SQLite keeps the file
                    // open while connected. Dispose, unlike Close, may follow the Close in the try
                    // (an empty table throws only after it).
                    SDB.sqlitecn.Dispose();
                    SDB.cmd.Dispose();
                    File.Delete(DBPath + "\\DB.db");
                    CreateDB();
                }
            }
            else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\DB.db"))
            {
                File.Copy(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Rec\\DB.db", DBPath + "\\DB.db");
                ServeDataBase SDB = new ServeDataBase();
                try
                {
                    SDB.Open();
                    DataTable dt = SDB.tableSql("SELECT * FROM ClientSystem");
                    SDB.Close();
                    if (dt.Rows[0]["Version"].ToString() != Models.ClientSystem.DBVersion)
                    {
                        File.Delete(DBPath + "\\DB.db");
                        CreateDB();
                    }
                }
                catch (Exception)
                {
                    SDB.sqlitecn.Dispose();
                    SDB.cmd.Dispose();
                    File.Delete(DBPath + "\\DB.db");
                    CreateDB();
                }
            }
            else
            {
                // Final branch: no file exists, so the folder is created when missing and an empty
                // database file is made.
                if (!Directory.Exists(DBPath))
                {
                    Directory.CreateDirectory(DBPath);
                }
                SQLiteConnection.CreateFile(DBPath + "\\DB.db");
                // The fresh file has no password yet, so this first connection omits it;
                // ChangePassword then encrypts the file with the key that connstr uses later.
                SQLiteConnection codb = new SQLiteConnection("Data Source=" + DBPath + "\\DB.db");
                codb.Open();
                codb.ChangePassword("YOUR_DB_PASSWORD");
                SQLiteCommand SQLcom = new SQLiteCommand();
                SQLcom.Connection = codb;
                List<string> ListSQL = new List<string>();
                // Each string is one CREATE TABLE statement, and the list order is the order of
                // execution.
                ListSQL.Add("CREATE TABLE ClientSystem (\r\n'Version'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE Backups_File_Info (\r\n'Backups_ID'  TEXT,\r\n'File_ID'  TEXT,\r\n'Father_ID'  TEXT,\r\n'File_Name'  TEXT,\r\n'Last_Alter_Time'  TEXT,\r\n'Local_Address'  TEXT,\r\n'Root_ID'  TEXT,\r\n'User'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'BackupsError' (\r\n'Backups_ID'  TEXT,\r\n'File_FullName'  TEXT,\r\n'ErrorTime'  TEXT,\r\n'ErrorReason'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'BackupsList' (\r\n'Backups_ID'  TEXT,\r\n'Folder_ID'  TEXT,\r\n'Local_Folder_Name'  TEXT,\r\n'Cloud_Folder_Name'  TEXT,\r\n'Backups_Type'  TEXT,\r\n'Create_Time'  TEXT,\r\n'State'  TEXT,\r\n'Circulation_Time'  TEXT,\r\n'User'  TEXT,\r\n'BackupFileCount'  TEXT,\r\n'ExState'  TEXT,\r\n'DateNowBackupsCount'  TEXT\r\n);\r\n                ");
                ListSQL.Add("CREATE TABLE 'CloseOperation' (\r\n'TabItem'  INTEGER,\r\n'IsDeleteAll'  INTEGER\r\n);\r\n                ");
                ListSQL.Add("CREATE TABLE 'DownFolder_File_Info' (\r\n'File_ID'  TEXT,\r\n'Father_ID'  TEXT,\r\n'File_Name'  TEXT,\r\n'Local_Address'  TEXT,\r\n'Root_ID'  TEXT\r\n);\r\n                ");
                ListSQL.Add("CREATE TABLE 'File_Info' (\r\n'File_ID'  TEXT,\r\n'Father_ID'  TEXT,\r\n'File_Type'  TEXT,\r\n'File_Name'  TEXT,\r\n'File_Size'  TEXT,\r\n'Last_Alter_Time'  TEXT,\r\n'Local_Address'  TEXT,\r\n'Disk_Type'  TEXT,\r\n'List_Count'  TEXT,\r\n'Type'  TEXT,\r\n'File_Hash'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'Progress' (\r\n'Progress_ID'  TEXT,\r\n'Progress_Type'  TEXT,\r\n'User'  TEXT,\r\n'DisplayIco'  TEXT,\r\n'File_Size_Display'  TEXT,\r\n'File_Size_Now'  TEXT,\r\n'File_Size_Load'  TEXT,\r\n'resume'  TEXT,\r\n'File_ID'  TEXT,\r\n'State'  TEXT,\r\n'Father_ID'  TEXT,\r\n'File_Name'  TEXT,\r\n'File_Type'  TEXT,\r\n'File_Size'  TEXT,\r\n'Local_Address'  TEXT,\r\n'File_Url'  TEXT,\r\n'Disk_Type'  TEXT,\r\n'ReadOnly'  TEXT,\r\n'UpLoadHash'  TEXT,\r\n'Upload_token' TEXT,\r\n'Display_State'  TEXT,\r\n'Load_Speed'  TEXT,\r\n'OverTime'  TEXT,\r\n'ExState'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'Progress_Chunks' (\r\n'Progress_ID'  TEXT,\r\n'file_name'  TEXT,\r\n'url'  TEXT,\r\n'formData'  TEXT,\r\n'ChunkHash'  TEXT,\r\n'Progress_Type'  TEXT,\r\n'User'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'UpFolder_File_Info' (\r\n'File_ID'  TEXT,\r\n'Father_ID'  TEXT,\r\n'File_Name'  TEXT,\r\n'Local_Address'  TEXT,\r\n'UFFIID'  TEXT\r\n);\r\n                ");
                ListSQL.Add("CREATE TABLE 'User' (\r\n'User_Number'  TEXT,\r\n'UserName'  TEXT,\r\n'PassWord'  TEXT,\r\n'UpLoadCount'  INTEGER DEFAULT 1,\r\n'DownLoadCount'  INTEGER DEFAULT 1,\r\n'BackupsCount'  INTEGER,\r\n'Last'  TEXT,\r\n'Logout'  TEXT,\r\n'IsRecUser'  TEXT,\r\n'LastPas'  TEXT,\r\n'AutoLogin'  TEXT\r\n); ");
                ListSQL.Add("CREATE TABLE 'LogName' (\r\n'Name'  TEXT\r\n); ");
                // Statements run one by one without a transaction; if one fails, the exception
                // leaves CreateDB and the tables created so far stay in the file.
                foreach (String sql in ListSQL)
                {
                    SQLcom.CommandText = sql;
                    SQLcom.ExecuteNonQuery();
                }
                //关闭连接
                codb.Close();
                SQLcom.Connection = null;

                //保存数据表版本
                ServeDataBase SDB = new ServeDataBase();
                SDB.Open();
                SDB.batchSql(new List<string> { "INSERT INTO ClientSystem VALUES('" + Models.ClientSystem.DBVersion + "')" });
                SDB.Close();
            }
        }
        //打开方法
        public void Open()
        {
            this.sqlitecn.Open();
            cmd.Connection = this.sqlitecn;
        }
        //关闭方法
        public void Close()
        {
            // Disposes the connection and command as well as closing them, so Open cannot be used
            // again on this instance and callers create a new ServeDataBase instead.
            this.sqlitecn.Close();
            this.sqlitecn.Dispose();
            this.cmd.Dispose();
        }
        //批处理方法
        public void batchSql(List<string> ListSql)
        {
            // Runs each statement in list order on the shared command, with no transaction. An
            // empty list does nothing, and a failing statement throws and stops the rest while the
            // earlier ones stay applied.
            foreach (String sql in ListSql)
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
        //查询返回DataTable
        public DataTable tableSql(string sql)
        {
            cmd.CommandText = sql;
            // The adapter runs the command and fills the table with the result's columns and rows;
            // a query that matches nothing gives a table with zero rows rather than null.
            SQLiteDataAdapter sDa = new SQLiteDataAdapter(cmd);
            DataTable dt = new DataTable();
            try
            {
                sDa.Fill(dt);
            }
            catch (Exception)
            {

                // The exception is rethrown unchanged, so callers such as CreateDB see query
                // failures.
                throw;
            }
            return dt;
        }




    }
}
