/*
 * Provides two sets of static helpers: one runs a caller-built SQL string against a given
 * connection string, the other appends text to daily log files. Each SQL helper opens its own
 * SqlConnection, runs one command or adapter fill, and closes the connection before returning.
 * Each log helper builds a folder under the application base directory and a file named after the
 * current day, then creates or appends to it. Whether a log helper writes anything depends on the
 * two app-setting flags, which are read once when the class is first used; GetErrorMessage ignores
 * both flags and always writes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace BrateVex
{
    /// <summary>
    /// Every member is static and the only shared state is the three fields below, so callers use
    /// the helpers without an instance and without any required call order.
    /// </summary>
    public class SqlClass
    {
        /// <summary>
        /// Read once by the static initializer, so a change to the LogWrite setting takes effect
        /// only after the process restarts. The key must exist, because ToString on a missing
        /// setting throws during type initialization and makes every member of the class unusable,
        /// the SQL helpers included. The log methods compare its upper-cased value with "Y", so "y"
        /// and "Y" both enable logging and any other value disables it.
        /// </summary>
        public static string LogwriteFlag = System.Configuration.ConfigurationSettings.AppSettings["LogWrite"].ToString();

        /// <summary>
        /// Same rules as LogwriteFlag, but this flag gates only WriteGetNewOrderfile, so that
        /// output can be switched on or off separately from the other logs.
        /// </summary>
        public static string LogWriteGetNewOrderFlag = System.Configuration.ConfigurationSettings.AppSettings["LogWriteGetNewOrder"].ToString();


        /// <summary>
        /// Root for every log folder; each writer appends a backslash and the FolderName argument,
        /// so the folders sit beside the running application's files.
        /// </summary>
        public static string appPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Returns the first column of the first row from the query, or null when the query yields
        /// no rows. A database NULL in that cell comes back as DBNull.Value, not null, so callers
        /// must check for both before casting.
        /// </summary>
        public static object GetExecuteScalar(string sql, string FolderName, string ConnectionString)
        {
            object obj = null;

            // The connection exists only for this call; the using block disposes it even when Open
            // or ExecuteScalar throws, and the exception still reaches the caller because there is
            // no catch.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    obj = command.ExecuteScalar();
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            return obj;
        }
        /// <summary>
        /// Same query path as GetExecuteScalar, but the scalar is turned into a string so callers
        /// never receive null.
        /// </summary>
        public static string StringExecuteScalar(string sql, string FolderName, string ConnectionString)
        {
            string obj = string.Empty;
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    // Convert.ToString maps both a missing row (null) and a database NULL
                    // (DBNull.Value) to an empty string. An empty result therefore cannot be told
                    // apart from a stored empty string.
                    obj = Convert.ToString(command.ExecuteScalar());
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            return obj;
        }


        /// <summary>
        /// Runs the query through a data adapter and returns every result set it produces. The
        /// first table is named "T", so callers can read it as Tables["T"] or Tables[0].
        /// </summary>
        public static DataSet GetDataSet(string Sql, string FolderName, string ConnectionString)
        {
            DataSet obj_Ds = new DataSet();
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    // The connection is never opened here because Fill opens a closed connection
                    // itself and closes it again when it finishes.
                    SqlDataAdapter obj_Adpt = new SqlDataAdapter(Sql, connection);
                    // If the SQL returns several result sets, the adapter names the later tables
                    // T1, T2 and so on after this base name. A query that returns no rows still
                    // yields a "T" table with its columns and zero rows.
                    obj_Adpt.Fill(obj_Ds, "T");
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            return obj_Ds;
        }

        /// <summary>
        /// Runs a command whose row count is discarded, so the caller learns nothing about how many
        /// rows changed. Any SQL or connection error propagates to the caller after the finally
        /// block closes the connection.
        /// </summary>
        public static void GetExecuteNonQuery(string Sql, string FolderName,string ConnectionString)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A newly created connection starts Closed, so this branch opens it on every
                    // call.
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    SqlCommand obj_Cmd = new SqlCommand(Sql, connection);
                    obj_Cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Behaves exactly like GetExecuteScalar: it returns the first cell of the first row, null
        /// for no rows, or DBNull.Value for a stored NULL.
        /// </summary>
        public static object CheckTable(string sql, string FolderName, string ConnectionString)
        {
            object OBJResult = null;

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    OBJResult = command.ExecuteScalar();
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            return OBJResult;
        }
        /// <summary>
        /// Returns true when the query yields at least one row and false when it yields none. The
        /// SQL should select a single value such as a key or a constant, since only the first cell
        /// is read.
        /// </summary>
        public static bool RecordExists(string sql, string FolderName, string ConnectionString)
        {
            object OBJResult = null;

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    OBJResult = command.ExecuteScalar();
                    // ExecuteScalar returns null only when there is no row. A row whose first
                    // column is NULL gives DBNull.Value and therefore still counts as existing.
                    // The early return leaves through the finally block, so the connection is
                    // closed first.
                    if (OBJResult != null)
                    {
                        // Data Exists
                        return true; 
                    }
                        
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            // Reached only when ExecuteScalar returned null; exceptions do not reach this line
            // because nothing catches them.
            return false;
        }

        /// <summary>
        /// Reports true once ExecuteNonQuery completes, whatever number of rows it affected; a
        /// statement that changes zero rows still returns true.
        /// </summary>
        public static bool GetBoolExecuteNonQuery(string Sql, string FolderName, string ConnectionString)
        {
            bool output = false;
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Open();
                    SqlCommand obj_Cmd = new SqlCommand(Sql, connection);
                    obj_Cmd.ExecuteNonQuery();
                    // Set only after the command returns without throwing. An error skips this
                    // line and propagates to the caller once the finally block has closed the
                    // connection.
                    output = true;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// The attribute makes the runtime lock on the SqlClass type for every call, so concurrent
        /// error writes run one at a time. The other log methods in this class do not carry this
        /// attribute. Unlike them, this method writes whatever the LogWrite flags say.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void GetErrorMessage(string SystemError, string Message, string FolderName)
        {
            try
            {
                // CreateDirectory also creates any missing parent folders, so a nested FolderName
                // such as "A\\B" works on the first call.
                if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                {
                    Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                }
                // Day and month are not zero-padded, so day 5 of month 3 gives "ErrorLog 5 - 3 - "
                // followed by the four-digit year and ".txt". A new file starts at the first error
                // written on each day.
                string Path = appPath + "\\" + FolderName + "\\" + "ErrorLog " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                StreamWriter sw = null;

                ////To check file existence
                FileInfo flinfo = new FileInfo(Path);
                try
                {
                    // Both branches write the same separator and entry; one appends to the day's
                    // existing file and the other creates it.
                    if (flinfo.Exists)
                    {
                        sw = File.AppendText(Path);
                        sw.WriteLine("-------------");
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " " + "Details: " + Message);                    
                    }
                    else
                    {
                        sw = File.CreateText(Path);
                        sw.WriteLine("-------------");
                        sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError + " " + "Details: " + Message);                    
                    }
                    // Flushing before Close pushes the buffered text to disk. The finally block
                    // still closes the writer if a WriteLine throws, which releases the file for
                    // the next call.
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
            catch (Exception ex)
            {
                // Any failure to create the folder or write the file ends here and is not
                // rethrown, so logging an error never throws into the caller.
                string dd = ex.ToString();
            }
        }

        /// <summary>
        /// Serializes the request object to JSON and appends it to the day's "Log" file on one
        /// line, but only when LogwriteFlag is "Y". With the flag off, nothing is serialized and
        /// the method returns at once.
        /// </summary>
        public static void WriteJsonLogfile(string msg, Models.SecondSale.PostSecondSaleProp Json, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Raises the serializer's length limit to about two billion characters, so a
                    // large object does not fail serialization because of the default cap.
                    ser.MaxJsonLength = 2140000000;
                    string jsonMsg = ser.Serialize(Json);
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    // The same "Log d - m - yyyy.txt" name is used by WriteLogfile,
                    // WriteLogJsonfile and WriteGetNewOrderfile. Calls that pass the same
                    // FolderName therefore write into one shared daily file.
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            // No space follows the time, so a msg of "Request" produces a line
                            // that starts "14:05Request" and then has a space before the JSON.
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + msg + " " + jsonMsg);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + msg + " " + jsonMsg);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }
        /// <summary>
        /// Same steps, file name and single-line format as the PostSecondSaleProp overload; only
        /// the serialized type differs.
        /// </summary>
        public static void WriteJsonLogfile(string msg, Models.SecondSale.ResponseSecondsale Json, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    ser.MaxJsonLength = 2140000000;
                    string jsonMsg = ser.Serialize(Json);
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    string Path = appPath + "\\" + FolderName +  "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + msg + " " + jsonMsg);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + msg + " " + jsonMsg);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }      

        /// <summary>
        /// Writes a separator, a time line with SystemError, and then Message on its own line. It
        /// is gated by LogwriteFlag, and its file name has no prefix, so its output stays apart
        /// from the "Log" and "ErrorLog" files even in the same folder.
        /// </summary>
        public static void PostOrderFormat(string SystemError, string Message, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    // For day 5 of month 3 the name is "5 - 3 - " followed by the year and ".txt".
                    // The name has no "Log " prefix.
                    string Path = appPath + "\\" + FolderName + "\\" + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            sw.WriteLine("-------------");
                            // A space separates the time from SystemError here, unlike the JSON
                            // writers, so the line reads like "14:05 " followed by the error text.
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError);
                            sw.WriteLine(Message);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine("-------------");
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + " " + SystemError);
                            sw.WriteLine(Message);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }


        /// <summary>
        /// Writes a three-line entry: a dashed separator, the HH:mm time, and then the message. The
        /// entry goes to the shared daily "Log" file and is gated by LogwriteFlag.
        /// </summary>
        public static void WriteLogfile(string Message, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName  ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            // This separator has fifteen dashes, while the one written when the
                            // file is new has sixteen, so the first entry of each day has a
                            // slightly longer rule.
                            sw.WriteLine("---------------");
                            sw.WriteLine(DateTime.Now.ToString("HH:mm"));
                            sw.WriteLine(Message);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine("----------------");
                            sw.WriteLine(DateTime.Now.ToString("HH:mm"));
                            sw.WriteLine(Message);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }


        /// <summary>
        /// Unlike WriteJsonLogfile, this writes the time, then Message, then the serialized object,
        /// with no space between any of them. It is gated by LogwriteFlag and writes to the same
        /// daily "Log" file.
        /// </summary>
        public static void WriteLogJsonfile(string Message, Models.SecondSale.LogInProp Messages, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    ser.MaxJsonLength = 2140000000;
                    // Serializing after the folder is created means a serialization failure still
                    // leaves the folder in place; that failure is swallowed by the outer catch,
                    // and no line is written.
                    string jsonMsg = ser.Serialize(Messages);

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            // Because nothing separates the parts, a Message of "Login:" gives a
                            // line that starts "14:05Login:{".
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + Message + jsonMsg);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + Message + jsonMsg);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }
        /// <summary>
        /// Same steps and single-line layout as the LogInProp overload; only the type passed to the
        /// serializer differs.
        /// </summary>
        public static void WriteLogJsonfile(string Message, Models.SecondSale.RTVListprop Messages, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    ser.MaxJsonLength = 2140000000;
                    string jsonMsg = ser.Serialize(Messages);

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + Message + jsonMsg);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + Message + jsonMsg);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Same layout as the other WriteLogJsonfile overloads; the skudetails text takes the place
        /// of Message ahead of the JSON.
        /// </summary>
        public static void WriteLogJsonfile(string skudetails, Models.SecondSale.skumasterlist Messages, string FolderName)
        {
            if (LogwriteFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    ser.MaxJsonLength = 2140000000;
                    string jsonMsg = ser.Serialize(Messages);

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + skudetails + jsonMsg);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            sw.WriteLine(DateTime.Now.ToString("HH:mm") + skudetails + jsonMsg);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Same three-line entry as WriteLogfile, but gated by LogWriteGetNewOrderFlag. That lets
        /// this output be switched on while the general LogWrite flag is off, or the other way
        /// round.
        /// </summary>
        public static void WriteGetNewOrderfile(string Message, string FolderName)
        {
            if (LogWriteGetNewOrderFlag.ToUpper() == "Y")
            {
                try
                {
                    if (!Directory.Exists(appPath + "\\" + FolderName ?? ""))
                    {
                        Directory.CreateDirectory(appPath + "\\" + FolderName ?? "");
                    }
                    // This uses the same file name as WriteLogfile, so the same FolderName puts
                    // both kinds of entry into one daily file.
                    string Path = appPath + "\\" + FolderName + "\\" + "Log " + DateTime.Now.Day + " - " + DateTime.Now.Month + " - " + DateTime.Now.Year + ".txt";

                    StreamWriter sw = null;

                    ////To check file existence
                    FileInfo flinfo = new FileInfo(Path);
                    try
                    {
                        if (flinfo.Exists)
                        {
                            sw = File.AppendText(Path);
                            sw.WriteLine("---------------");
                            sw.WriteLine(DateTime.Now.ToString("HH:mm"));
                            sw.WriteLine(Message);
                        }
                        else
                        {
                            sw = File.CreateText(Path);
                            // As in WriteLogfile, the separator for a new file has one more dash
                            // than the separator for an existing file.
                            sw.WriteLine("----------------");
                            sw.WriteLine(DateTime.Now.ToString("HH:mm"));
                            sw.WriteLine(Message);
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
                catch (Exception ex)
                {
                    string dd = ex.ToString();
                }
            }
        }

    }
}
