/*
 * Static helpers for two jobs: writing text logs under a folder inside an application path, and
 * forwarding SQL text or stored procedure calls to SqlHelper for a DataSet, a scalar or no result.
 * Each writer builds appPath\FolderName and creates it if missing. The file name comes from the
 * current date, plus the hour and minute in WriteJsonFormat, so entries in the same period append
 * to one file. The writers discard any exception, so logging never fails the caller.
 * DeleteJsonFile and the SQL wrappers have no catch, so their errors reach the caller.
 * invalidgetorders is just a status and message pair.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;

using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace BrateVex.Models
{
    public class BusinessLogic
    {
        public BusinessLogic()
        { }

        /// <summary>
        /// This Method is used to Delete XL file from appPath
        /// </summary>
        public static void DeletepreviousXLFile(string Path)
        {
            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(Path);
                // Creating the folder first means a missing path yields an empty file list instead
                // of an exception from GetFiles.
                if (!Directory.Exists(Path))
                    Directory.CreateDirectory(Path);
                FileInfo[] files = dirinfo.GetFiles("*.*");
                // One catch wraps the whole loop, so the first file that fails to delete ends the
                // loop and the remaining files stay.
                foreach (FileInfo file in files)
                    File.Delete(Path + "\\" + file);
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// This Method is Used to Delete File
        /// </summary>
        public static void DeleteJsonFile(string filename)
        {
            // Unlike the other file helpers this has no catch: an access error or locked file
            // propagates to the caller, while a missing file is simply skipped.
            FileInfo fi = new FileInfo(filename);
            if (fi.Exists)
            {
                File.Delete(filename);
            }
        }

        //This Method is used to Get Json Format
        public static string GetJsonFormat(string filename)
        {
            StringBuilder ReturnMsg = new StringBuilder();
            try
            {
                ReturnMsg.Append(string.Empty);
                FileInfo fi = new FileInfo(filename);
                // A missing file or any read error leaves the builder empty, so the caller gets an
                // empty string, never null.
                if (fi.Exists)
                    ReturnMsg.Append(File.ReadAllText(filename));
            }
            catch (Exception e)
            {
            }
            return Convert.ToString(ReturnMsg);
        }

        /// <summary>
        /// This Method is used to write Json Format in txt format in appPath
        /// </summary>
        public static void WriteJsonFormat(string JsonFmt, string appPath, string FolderName)
        {
            try
            {
                if (!Directory.Exists(appPath + "\\" + FolderName))
                    Directory.CreateDirectory(appPath + "\\" + FolderName);

                // Day, month, hour and minute are not zero padded, so day 5, month 3 at 9:07 gives
                // JFmt5 - 3 - <year> - 9 - 7.txt. Every call within one minute appends to that
                // file, and the next minute starts a new one.
                string strDirName = appPath + "\\" + FolderName + "\\JFmt" + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + " - " + DateTime.Now.Hour + " - " + DateTime.Now.Minute + ".txt";
                StreamWriter sw = null;
                FileInfo fi = new FileInfo(strDirName);
                try
                {
                    if (fi.Exists)
                    {
                        sw = File.AppendText(strDirName);
                        sw.WriteLine(JsonFmt);
                    }
                    else
                    {
                        sw = File.CreateText(strDirName);
                        sw.WriteLine(JsonFmt);
                    }
                    sw.Flush();
                }
                finally
                {
                    // The finally closes the writer even when WriteLine throws, so the file handle
                    // is released before the outer catch discards the error.
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This Method is used to Write Mail Json Format
        /// </summary>
        public static void WriteMailJsonFormat(string JsonFmt, string appPath, string FolderName)
        {
            try
            {
                if (!Directory.Exists(appPath + "\\" + FolderName))
                    Directory.CreateDirectory(appPath + "\\" + FolderName);

                // One file per day here. Entries are told apart by the HH:mm line, with a trailing
                // space, written before each JSON block.
                string strDirName = appPath + "\\" + FolderName + "\\JFmt" + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";
                StreamWriter sw = null;
                FileInfo fi = new FileInfo(strDirName);
                try
                {
                    if (fi.Exists)
                    {
                        sw = File.AppendText(strDirName);
                        sw.WriteLine(System.DateTime.Now.ToString("HH:mm") + " ");
                        sw.WriteLine(JsonFmt);
                    }
                    else
                    {
                        sw = File.CreateText(strDirName);
                        sw.WriteLine(System.DateTime.Now.ToString("HH:mm") + " ");
                        sw.WriteLine(JsonFmt);
                    }
                    sw.Flush();
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This Method is used to create directory
        /// </summary>
        public static void CreateDirectoryBackgroupExcel(string strDirName)
        {
            try
            {
                // Create also makes any missing parent folders. Errors such as an invalid path are
                // discarded.
                DirectoryInfo dirInfo = new DirectoryInfo(strDirName);
                if (!dirInfo.Exists)
                    dirInfo.Create();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This Method is used to write Json Format Backup in txt format in appPath
        /// </summary>
        public static void WriteJFmtBackUp(string JsonFmt, string appPath, string FolderName)
        {
            try
            {
                if (!Directory.Exists(appPath + "\\" + FolderName))
                    Directory.CreateDirectory(appPath + "\\" + FolderName);

                // This uses the same daily file name as WriteMailJsonFormat, so calls to both with
                // the same appPath and FolderName write into one file. Here the time and the JSON
                // share a single line.
                string strDirName = appPath + "\\" + FolderName + "\\JFmt" + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";
                StreamWriter sw = null;
                FileInfo fi = new FileInfo(strDirName);
                try
                {
                    if (fi.Exists)
                    {
                        sw = File.AppendText(strDirName);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + JsonFmt);
                    }
                    else
                    {
                        sw = File.CreateText(strDirName);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + JsonFmt);
                    }
                    sw.Flush();
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This Method is used to Get Error Message; one call at a time, so errors logged at the
        /// same moment are all kept
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void GetErrorMessage(String SystemError, String Message, String appPath, String FolderName)
        {
            try
            {
                if (!Directory.Exists(appPath + "\\" + FolderName))
                    Directory.CreateDirectory(appPath + "\\" + FolderName);

                // On a static method, Synchronized locks on the BusinessLogic type, so concurrent
                // calls here run one at a time and do not collide on the daily ErrLog file.
                // Timestamps carry milliseconds (for example 14:03:07.250) to order entries within
                // a second.
                string strDirName = appPath + "\\" + FolderName + "\\ErrLog " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";
                StreamWriter sw = null;
                FileInfo fi = new FileInfo(strDirName);
                try
                {
                    if (fi.Exists)
                    {
                        sw = File.AppendText(strDirName);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + SystemError + " Details: " + Message);
                    }
                    else
                    {
                        sw = File.CreateText(strDirName);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + SystemError + " Details: " + Message);
                    }
                    sw.Flush();
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// This Method is used to Write request and Response Log
        /// </summary>
        public static void WriterequestNResposeLog(String SystemError, String Message, String Folder, String appPath)
        {
            try
            {
                if (!Directory.Exists(appPath + "\\" + Folder))
                    Directory.CreateDirectory(appPath + "\\" + Folder);

                // The argument order here is folder before appPath, the reverse of the other
                // writers. The file name uses the same ErrLog pattern as GetErrorMessage, so with
                // the same folder both write to one daily file. This method takes no lock, and
                // each entry is preceded by a dashed separator line and has only minute precision.
                string strDirName = appPath + "\\" + Folder + "\\ErrLog " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";
                StreamWriter sw = null;
                FileInfo fi = new FileInfo(strDirName);
                try
                {
                    if (fi.Exists)
                    {
                        sw = File.AppendText(strDirName);
                        sw.WriteLine("---------------");
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);
                    }
                    else
                    {
                        sw = File.CreateText(strDirName);
                        sw.WriteLine("---------------");
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " Details: " + Message);
                    }
                    sw.Flush();
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }

            }
            catch (Exception e)
            {
            }
        }

        //This Method is used to Execute Dataset
        public static DataSet SqlData(string SQL, string ConnectionString)
        {
            // The SQL string is run as given, as command text with no parameters. ExecuteDataSet
            // makes the identical call.
            return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, SQL);
        }

        //This Method is used to Execute Dataset
        public static DataSet ExecuteDataSet(string Sql, string ConnectionString)
        {
            return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, Sql);
        }

        //This Method is used to get sql data
        public static DataSet GetSqldata(string spName, string ConnectionString)
        {
            // These overloads pass the procedure name and values straight to
            // SqlHelper.ExecuteDataset; how the values map to procedure parameters is decided
            // there.
            return SqlHelper.ExecuteDataset(ConnectionString, spName);
        }

        //This Method is used to get sql data
        public static DataSet GetSqldata(string spName, string Parameter1, string parameter2, string ConnectionString)
        {
            return SqlHelper.ExecuteDataset(ConnectionString, spName, Parameter1, parameter2);
        }

        //This Method is used to get sql data
        public static DataSet GetSqldata(string spName, int parameter1, string ConnectionString)
        {
            return SqlHelper.ExecuteDataset(ConnectionString, spName, parameter1);
        }

        //This Method is used to get sql data
        public static DataSet GetSqldata(string spName, int parameter1, string parameter2, string ConnectionString)
        {
            return SqlHelper.ExecuteDataset(ConnectionString, spName, parameter1, parameter2);
        }

        //This Method is used to Get Sql Data
        public static string GetSqlData(string SQL, string ConnectionString)
        {
            // Convert.ToString turns a null or DBNull scalar into an empty string, so no row and a
            // NULL value look the same to the caller.
            return Convert.ToString(SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text, SQL));
        }

        //This Method is used to Execute Non Query
        public static void ExecuteNonQuery(string Sql, string ConnectionString)
        {
            // Any result is discarded and any error propagates to the caller.
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, Sql);
        }
    }

    //This Class is used to Store Invalid Sections Value
    public class invalidgetorders
    {
        public int status { get; set; }
        public string message { get; set; }

    }



}
