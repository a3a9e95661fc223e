/*
 * Wraps stored-procedure calls against one SQL Server database for a data-sync process: importing
 * file content, recording and checking file import events, duplicate checks for on-duty and leave
 * entries, attendance, leave-type and payroll lookups, and error logging. The constructor loads a
 * connection string once into a field that every method reads, and each call opens and disposes
 * its own connection. Most methods catch exceptions and pass the message to
 * InsertErrorsIntoDatabase, which writes it to the database and swallows its own failures. The
 * query methods then return whatever they held, usually an empty DataSet or string.
 * UpdateLastEventofDataImport and SelectMonthlyAttendanceReport have no catch, so their exceptions
 * reach the caller.
 */
using Cryptographys;
using System;
using System.Data;
using System.Data.SqlClient;

namespace SyncEmployeeData
{
    class EventFile
    {
        /// <summary>
        /// Shared by every method. It is set only in the constructor, so each instance uses one
        /// connection string for its whole life.
        /// </summary>
        string constr = string.Empty;
        public EventFile()
        {
            // Reads the connection string from Cryptography.GetDecryptedConnectionString when the
            // instance is built, not on each call. An exception here escapes the constructor,
            // because no logging path exists yet.
            constr = Cryptography.GetDecryptedConnectionString();
        }
        public void ImportFilesContent(string data, string ProcedureName, string Filedataname)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand(ProcedureName))
                    {
                        cmd.Connection = cn;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Data", data);
                        // Zero means the command waits with no time limit, which suits
                        // long-running imports.
                        cmd.CommandTimeout = 0;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        cn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("ImportFilesContent_Elbedex", Filedataname + " Error : " + ex.Message);
            }
        }

       
        /// <summary>
        /// Records an import event for a file and returns whatever result sets the procedure
        /// selects. With no catch here, a SQL error propagates to the caller instead of being
        /// logged. The row count is sent as a string, as passed in.
        /// </summary>
        public DataSet UpdateLastEventofDataImport(string Rowcount, string DataName, string filepath, DateTime modifiedTime, DateTime CreationTime)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(constr))
            {
                using (SqlCommand cmd = new SqlCommand("Proc_TA_UpdateLastEventofImport_Quavilor"))
                {
                    cmd.Connection = cn;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RowsCount", Rowcount);
                    cmd.Parameters.AddWithValue("@DataName", DataName);
                    cmd.Parameters.AddWithValue("@filepath", filepath);
                    cmd.Parameters.AddWithValue("@modifiedDate", modifiedTime);
                    cmd.Parameters.AddWithValue("@CreationDate", CreationTime);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = cmd;
                    // Fill opens the closed connection, reads every result set into ds and closes
                    // it again. The using block disposes it either way.
                    da.Fill(ds);
                }
            }
            return ds;
        }

        /// <summary>
        /// Loads configuration rows, presumably including folder paths, using the default command
        /// timeout. On error the failure is logged and an empty DataSet is returned, so callers
        /// should check the table count before indexing.
        /// </summary>
        public DataSet GetFolderPath()
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    SqlCommand cmd = new SqlCommand("Proc_Ta_GetPolicyConfigurationDetails", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(ds);

                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("GetFolderPath", " Error : " + ex.Message);
            }
            return ds;
        }
        public void InsertErrorsIntoDatabase(string data, string ErrorMsg)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand("Proc_TA_ErrorsOfWindowsService_Elbedex"))
                    {
                        cmd.Connection = cn;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeId", data);
                        cmd.Parameters.AddWithValue("@Erormsg", ErrorMsg);
                        cmd.CommandTimeout = 0;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        cn.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Logging itself failed; nothing more can be recorded in the database.
            }
        }

        /// <summary>
        /// Returns the procedure's scalar result as text. Example: if the procedure returns no row
        /// for employee E1, ExecuteScalar gives null and ToString throws. The catch logs "Error :
        /// E1-…" and the method returns an empty string, so callers can't tell "no result" from
        /// "error".
        /// </summary>
        public string CheckDuplicateOndutyRecord(string employeenumber, string From, string To)
        {
            string data = string.Empty;
            try
            {
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand("Proc_TA_CheckDuplicateOndutyEntry_Elbedex"))
                    {
                        cmd.Connection = con;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeNumber", employeenumber);
                        cmd.Parameters.AddWithValue("@FromDate", From);
                        cmd.Parameters.AddWithValue("@ToDate", To);
                        cmd.CommandTimeout = 0;
                        con.Open();
                        // A DBNull result becomes an empty string through ToString, while a null
                        // result throws and is caught below.
                        data = cmd.ExecuteScalar().ToString();
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("CheckDuplicateOndutyRecord", " Error : " + employeenumber + "-" + ex.Message);
            }
            return data;
        }
        public string CheckDuplicateLeaveRecord(string employeenumber, string From, string To, string status)
        {
            string data = string.Empty;
            try
            {

                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand("Proc_TA_CheckDuplicateLeaveEntry_Elbedex"))
                    {
                        cmd.Connection = con;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeNumber", employeenumber);
                        cmd.Parameters.AddWithValue("@FromDate", From);
                        cmd.Parameters.AddWithValue("@ToDate", To);
                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.CommandTimeout = 0;
                        con.Open();
                        data = cmd.ExecuteScalar().ToString();
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("CheckDuplicateLeaveRecord", " Error : " + employeenumber + "-" + ex.Message);
            }
            return data;
        }
        /// <summary>
        /// Asks the database whether the file at this path, with these creation and modification
        /// times, is new or changed.
        /// </summary>
        public string CheckFileUpdatedorNot(string PathwithFileName, DateTime creationtime, DateTime modificationtime)
        {
            string data = string.Empty;
            try
            {
                using (SqlConnection con = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand("Proc_TA_CheckFileUpdatedorNot"))
                    {
                        cmd.Connection = con;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@PathwithFileName", PathwithFileName);
                        cmd.Parameters.AddWithValue("@CreationDate", creationtime);
                        cmd.Parameters.AddWithValue("@modifiedDate", modificationtime);
                        cmd.CommandTimeout = 0;
                        con.Open();
                        // A direct cast, not ToString. A null result returns null, while a DBNull
                        // or non-string value throws InvalidCastException, which is logged and
                        // leaves the empty string.
                        data = (string)cmd.ExecuteScalar();
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("CheckFileUpdatedorNot", PathwithFileName + " Error : " + ex.Message);

            }
            return data;

        }
        /// <summary>
        /// Runs the detail attendance procedure with fourteen parameters and reads through every
        /// row it returns. The only visible effect is a log entry when the result is empty or the
        /// call fails. FolderPath is not passed to the procedure.
        /// </summary>
        public void SelectDetailAttendendance(string dtFromDate, string dtToDate, string empId, string empName, string levId, string UserGroupName, string GradeLevel, string strSwipeCard, int ParentId, int DesignationId, string Gender, int EmployeeCategory, int EmployeeType, int EmpAutoID, string FolderPath)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    cn.Open();
                    SqlCommand cmd = new SqlCommand("Proc_TA_RptDetailAttendance_Elbedex", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@fromDat", dtFromDate);
                    cmd.Parameters.AddWithValue("@ToDat", dtToDate);
                    cmd.Parameters.AddWithValue("@empId", empId);
                    cmd.Parameters.AddWithValue("@EmployeeName", empName);
                    cmd.Parameters.AddWithValue("@LevelID", levId);
                    cmd.Parameters.AddWithValue("@UserGroupName", UserGroupName);
                    cmd.Parameters.AddWithValue("@GradeLevel", GradeLevel);
                    cmd.Parameters.AddWithValue("@EmpSwipeCard", strSwipeCard);
                    cmd.Parameters.AddWithValue("@ParentId", ParentId);
                    cmd.Parameters.AddWithValue("@DesignationID", DesignationId);
                    cmd.Parameters.AddWithValue("@Gender", Gender);
                    cmd.Parameters.AddWithValue("@EmployeeCategory", EmployeeCategory);
                    cmd.Parameters.AddWithValue("@EmployeeType", EmployeeType);
                    cmd.Parameters.AddWithValue("@EmpAutoID", EmpAutoID);
                    // The reader is not in a using block. It is released when the connection is
                    // disposed at the end of the outer using.
                    SqlDataReader drDetailAttendanceLedger = cmd.ExecuteReader();
                    int count = 0;
                    // HasRows is checked before reading, so an empty result still leaves a record
                    // in the error table.
                    if (drDetailAttendanceLedger.HasRows)
                    {

                        while (drDetailAttendanceLedger.Read())
                        {
                            count++;

                        }
                    }
                    else
                    {
                        InsertErrorsIntoDatabase("SelectDetailAttendendance Error ", " No Records Found");
                    }
                }
            }
            catch (Exception ex)
            {
                // The values are joined with no separators. Example: from "A", to "B", level "L",
                // parent 3 and grade "G" give " Error : ABL3G-" followed by the exception message.
                InsertErrorsIntoDatabase("SelectDetailAttendendance", " Error : " + dtFromDate + dtToDate + levId + ParentId + GradeLevel + "-" + ex.Message);
            }
        }


        /// <summary>
        /// Runs a caller-named procedure with a date range and returns all its result sets. It has
        /// no catch, so failures propagate. FolderPath is not used in the call.
        /// </summary>
        public DataSet SelectMonthlyAttendanceReport(string procedureName, DateTime dtFromDate, DateTime dtToDate, string FolderPath)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(constr))
            {
                // Opened explicitly, so Fill leaves the connection open afterwards. The using
                // block closes it.
                cn.Open();
                SqlCommand cmd = new SqlCommand(procedureName, cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@fromDat", dtFromDate);
                cmd.Parameters.AddWithValue("@ToDat", dtToDate);
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
            }
            return ds;
        }
        /// <summary>
        /// The procedure name comes from the caller and no parameters are sent. On error an empty
        /// DataSet is returned after logging.
        /// </summary>
        public DataSet GetPayrollDates(string procedureName)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    SqlCommand cmd = new SqlCommand(procedureName, cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                }

            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("GetPayrollDates", " Error : " + ex.Message);
            }
            return ds;
        }
        /// <summary>
        /// Returns leave types from a fixed procedure, or an empty DataSet after logging a failure.
        /// </summary>
        public DataSet GetLeaveTypes()
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    SqlCommand cmd = new SqlCommand("Proc_TA_GetLeaveTypes_Elbedex", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("GetLeaveTypes", " Error : " + ex.Message);
            }
            return ds;
        }
        /// <summary>
        /// Stores the name and path of a generated payroll report for a payroll date, passed as a
        /// string. Failures are logged with the report name in front.
        /// </summary>
        public void UpdatePayrollReport(string PayrollDate, string PayrollReportName, string PayrollReportPath)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(constr))
                {
                    using (SqlCommand cmd = new SqlCommand("Proc_TA_UpdatePayrollReport"))
                    {
                        cmd.Connection = cn;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@PayrollDate", PayrollDate);
                        cmd.Parameters.AddWithValue("@PayrollReportName", PayrollReportName);
                        cmd.Parameters.AddWithValue("@PayrollReportPath", PayrollReportPath);
                        // No CommandTimeout is set here, so the ADO.NET default of 30 seconds
                        // applies, unlike the unlimited waits elsewhere.
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        cn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorsIntoDatabase("UpdatePayrollReport", PayrollReportName + " Error : " + ex.Message);
            }
        }
    }
}
