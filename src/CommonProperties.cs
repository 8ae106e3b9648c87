/*
 * Shared helpers for logging and settings: AuditWebLog inserts one audit row through SQL,
 * WriteJsonLog and GetExceptionLog append timestamped entries to per-day text files under the
 * application folder, and GetIniSettingValue reads one value from INISetting with a fallback
 * default. Both file writers put their files either directly under FolderName or, given a
 * LocationCode, in a subfolder resolved by GetLocationLogDirectory, which rejects paths that leave
 * that folder. They share the static appPath root and one type-wide lock. WriteJsonLog and
 * AuditWebLog pass failures to the caller, while GetExceptionLog and GetIniSettingValue absorb
 * them.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using BrateVex.Models;

namespace BrateVex
{
    public class CommonProperties
    {
    }

    #region Request and Response Class

    public class Response
    {
        public int status { get; set; }
        public string msg { get; set; }
    }

    #endregion Request and Response Class

    public static class ExtensionLog
    {
        #region WriteAuditWebLog

        private static string Query = string.Empty;

        /// <summary>
        /// Inserts one AuditWeb row per call over a connection opened from ConnStr and disposed at
        /// the end of the using block.
        /// </summary>
        public static void AuditWebLog(string RequestType,string User, string LocalIp, string IspIp, string Particulars, string ConnStr)
        {
            try
            {
                using (var sqlCon = new SqlConnection(ConnStr))
                {
                    // With no column list, the values bind to AuditWeb's columns in table order,
                    // so the table layout must match this sequence. The third value takes
                    // POSMAIN's BUSINESSDT, drops its time part by casting to float and flooring,
                    // then adds the current server time; POSMAIN must return at most one row or
                    // SQL Server rejects the subquery, and with none the value is NULL.
                    Query = "INSERT INTO AuditWeb " +
                                   "VALUES(@RequestType, " +
                                   "@User, " +
                                   "(SELECT CAST(FLOOR(CAST(BUSINESSDT AS FLOAT)) AS DATETIME) + CONVERT(TIME, GETDATE()) AS BUSINESSDT FROM POSMAIN (NOLOCK)), " +
                                   "@LocalIp, " +
                                   "'48.48.48.48', " +
                                   "@Particulars, " +
                                   "'1', " +
                                   "GETDATE())";

                    SqlCommand cmd = new SqlCommand(Query, sqlCon);
                    // Null arguments become empty strings, because a parameter added with a null
                    // value is not sent and the command would fail.
                    cmd.Parameters.AddWithValue("@RequestType", RequestType ?? string.Empty);
                    cmd.Parameters.AddWithValue("@User", User ?? string.Empty);
                    cmd.Parameters.AddWithValue("@LocalIp", LocalIp ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Particulars", Particulars ?? string.Empty);
                    sqlCon.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Any database failure is passed on to the caller.
                throw ex;
            }
        }

        #endregion WriteAuditWebLog


        #region Json.txt

        /// <summary>
        /// Root for every log folder; WriteJsonLog and GetExceptionLog join FolderName onto it.
        /// </summary>
        public static string appPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read once when the class is first used; WriteJsonLog writes only when this is Y, in
        /// either case.
        /// </summary>
        public static string FenmedorApiLogWriteFlag = ConfigurationSettings.AppSettings["FenmedorApiLogWrite"].ToString();

        /// <summary>
        /// Returns base folder plus LocationCode plus Suffix after normalizing it with
        /// Path.GetFullPath; with FolderName Logs, LocationCode S01 and Suffix _JsonLog the result
        /// is the application folder's Logs\S01_JsonLog.
        /// </summary>
        private static string GetLocationLogDirectory(string FolderName, string LocationCode, string Suffix)
        {
            string baseDir = Path.GetFullPath(appPath + "\\" + FolderName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string logDir = Path.GetFullPath(baseDir + LocationCode + Suffix);
            // Normalization resolves .. segments, so a LocationCode such as ..\X would land beside
            // Logs rather than inside it; the prefix test rejects any such result, and the
            // trailing separator on baseDir stops a sibling like LogsOld from matching.
            if (!logDir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid location code.", "LocationCode");
            }
            return logDir;
        }
        // One request at a time writes, so requests at the same moment do not collide on the day's file.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteJsonLog(string JsonLog, string FolderName, string LocationCode)
        {
            // ToUpper makes the flag case-insensitive; any other value skips logging silently.
            if (FenmedorApiLogWriteFlag.ToUpper() == "Y")
            {
                try
                {
                    // A non-empty code gets its own subfolder named LocationCode_JsonLog; null
                    // also takes this branch, since null differs from the empty string, and then
                    // yields a folder named just _JsonLog.
                    if (LocationCode != "")
                    {
                        string LogDir = GetLocationLogDirectory(FolderName, LocationCode, "_JsonLog");
                        if (!Directory.Exists(LogDir))
                        {
                            Directory.CreateDirectory(LogDir);
                        }

                        // One file per day; day and month are not zero-padded, so the 5th of month
                        // 3 goes to JsonLog 5 - 3 - followed by the year and .txt.
                        string Filpathname = LogDir + "\\" + "JsonLog " + System.DateTime.Now.Day + " - " + System.DateTime.Now.Month + " - " + System.DateTime.Now.Year + ".txt";
                        StreamWriter Logfile = null;
                        FileInfo fi = new FileInfo(Filpathname);
                        try
                        {
                            // Each entry is a dashed separator, the HH:mm time and the JSON text;
                            // an existing file is appended to, otherwise it is created.
                            if (fi.Exists)
                            {
                                Logfile = System.IO.File.AppendText(Filpathname);
                                Logfile.WriteLine("------------------------------------------------------------------------------------------");
                                Logfile.WriteLine(DateTime.Now.ToString("HH:mm"));
                                Logfile.WriteLine(JsonLog);

                            }
                            else
                            {
                                Logfile = System.IO.File.CreateText(Filpathname);
                                Logfile.WriteLine("------------------------------------------------------------------------------------------");
                                Logfile.WriteLine(DateTime.Now.ToString("HH:mm"));
                                Logfile.WriteLine(JsonLog);

                            }
                            Logfile.Flush();
                        }
                        finally
                        {
                            // Logfile is still null if opening the file threw, so the guard avoids
                            // a second exception hiding the first.
                            if (Logfile != null)
                            {
                                Logfile.Close();
                            }
                        }
                    }
                    else
                    {
                        // An empty code writes straight into FolderName under appPath, without the
                        // containment check used above.
                        if (!Directory.Exists(appPath + "\\" + FolderName + ""))
                        {
                            Directory.CreateDirectory(appPath + "\\" + FolderName + "");
                        }

                        string Filpathname = appPath + "\\" + FolderName + "\\" + "JsonLog " + System.DateTime.Now.Day + " - " + System.DateTime.Now.Month + " - " + System.DateTime.Now.Year + ".txt";
                        StreamWriter Logfile = null;
                        FileInfo fi = new FileInfo(Filpathname);
                        try
                        {
                            if (fi.Exists)
                            {
                                Logfile = System.IO.File.AppendText(Filpathname);
                                Logfile.WriteLine("------------------------------------------------------------------------------------------");
                                Logfile.WriteLine(DateTime.Now.ToString("HH:mm"));
                                Logfile.WriteLine(JsonLog);

                            }
                            else
                            {
                                Logfile = System.IO.File.CreateText(Filpathname);
                                Logfile.WriteLine("------------------------------------------------------------------------------------------");
                                Logfile.WriteLine(DateTime.Now.ToString("HH:mm"));
                                Logfile.WriteLine(JsonLog);

                            }
                            Logfile.Flush();
                        }
                        finally
                        {
                            if (Logfile != null)
                            {
                                Logfile.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                { throw ex; }
            }
        }

        #endregion Json.txt

        #region Write Error Log

        /// <summary>
        /// Synchronized on a static method locks the ExtensionLog type itself, so this method and
        /// WriteJsonLog also wait for each other. Unlike WriteJsonLog it ignores the config flag
        /// and writes on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void GetExceptionLog(string SystemError, string Message, string FolderName, string LocationCode)
        {
            // Every exception, including the ArgumentException from GetLocationLogDirectory, is
            // caught and discarded, so a failed error log never reaches the caller.
            try
            {
                // Same folder choice as WriteJsonLog, with _ErrorLog as the subfolder suffix.
                if (LocationCode != "")
                {
                    string LogDir = GetLocationLogDirectory(FolderName, LocationCode, "_ErrorLog");
                    if (!Directory.Exists(LogDir))
                    {
                        Directory.CreateDirectory(LogDir);
                    }

                    string Filpathname = LogDir + "\\" + "ErrorLog " + System.DateTime.Now.Day + " - " + System.DateTime.Now.Month + " - " + System.DateTime.Now.Year + ".txt";
                    StreamWriter Logfile = null;
                    FileInfo fi = new FileInfo(Filpathname);
                    try
                    {
                        // Each entry is a separator and one line such as 14:05 Timeout Details:
                        // followed by Message.
                        if (fi.Exists)
                        {
                            Logfile = System.IO.File.AppendText(Filpathname);
                            Logfile.WriteLine("-----------------------------------------------------------------");
                            Logfile.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);

                        }
                        else
                        {
                            Logfile = System.IO.File.CreateText(Filpathname);
                            Logfile.WriteLine("-----------------------------------------------------------------");
                            Logfile.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);

                        }
                        Logfile.Flush();
                    }
                    finally
                    {
                        if (Logfile != null)
                        {
                            Logfile.Close();
                        }
                    }
                }
                else
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName + ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName + "");
                    }

                    string Filpathname = appPath + "\\" + FolderName + "\\" + "ErrorLog " + System.DateTime.Now.Day + " - " + System.DateTime.Now.Month + " - " + System.DateTime.Now.Year + ".txt";
                    StreamWriter Logfile = null;
                    FileInfo fi = new FileInfo(Filpathname);
                    try
                    {
                        if (fi.Exists)
                        {
                            Logfile = System.IO.File.AppendText(Filpathname);
                            Logfile.WriteLine("-----------------------------------------------------------------");
                            Logfile.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);

                        }
                        else
                        {
                            Logfile = System.IO.File.CreateText(Filpathname);
                            Logfile.WriteLine("-----------------------------------------------------------------");
                            Logfile.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);

                        }
                        Logfile.Flush();
                    }
                    finally
                    {
                        if (Logfile != null)
                        {
                            Logfile.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion Write Error Log

        #region Common Method

        /// <summary>
        /// Reads INIValue for the IniHead and IniStr pair from INISetting and returns it as a
        /// string, falling back to DefVal when no row matches or the lookup fails.
        /// </summary>
        public static string GetIniSettingValue(string IniHead, string IniStr, string DefVal, string LocCode, string ConnStr)
        {
            String qry = "";
            string Result = DefVal;
            try
            {
                using (SqlConnection con = new SqlConnection(ConnStr))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        qry = "Select INIValue from INISetting (NoLock) Where INIHead = @IniHead And INIStr = @IniStr";
                        cmd.CommandText = qry;
                        // Keys are upper-cased and trimmed first, so a head of " pos " is matched
                        // as POS.
                        cmd.Parameters.AddWithValue("@IniHead", IniHead.ToUpper().Trim());
                        cmd.Parameters.AddWithValue("@IniStr", IniStr.ToUpper().Trim());
                        cmd.Connection = con;
                        if (con.State == ConnectionState.Closed)
                        con.Open();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        cmd.Dispose();
                        con.Close();

                        // Only the first row's first column is used; a NULL INIValue becomes an
                        // empty string through DBNull.ToString, not DefVal.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Result = ds.Tables[0].Rows[0][0].ToString();
                        }
                        else
                        {
                            Result = DefVal;
                        }
                    }
                    return Result;
                }
            }
            catch (Exception ex)
            {
                // On failure, including a null IniHead or IniStr, the error and the query text go
                // to SqlClass.GetErrorMessage under LocCode_CommonMethod, and Result, still
                // DefVal, is returned.
                SqlClass.GetErrorMessage("GetIniSetting", ex.Message + " Qry:" + qry.ToString(), LocCode + "_CommonMethod");
                return Result;
            }
        }
        #endregion Common Method
    }
}
