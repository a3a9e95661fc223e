using Cryptographys;
using SyncEmployeeData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Runs stubs/sqlserver.py on a new SQLite file, on the port that src/App.config names.
public class StandIn : IDisposable
{
    readonly Process server;
    /// <summary>
    /// A GUID-named file in the temp folder gives each fixture instance an empty database that no
    /// other run touches.
    /// </summary>
    readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    public StandIn()
    {
        // Walks up from the build output folder until it finds the one containing "stubs"; if no
        // ancestor has it, root eventually becomes null and the loop throws.
        DirectoryInfo root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            root = root.Parent;
        // Needs python3 on the PATH; the database file path is the script's only argument.
        server = Process.Start("python3", new[] { Path.Combine(root.FullName, "stubs", "sqlserver.py"), database });
        // Polls every 100 ms until the port accepts a connection. The when filter catches failures
        // only for tries 0 to 99, so the 101st refusal, after about 10 seconds, escapes and fails
        // the fixture.
        for (int tries = 0; ; tries++)
        {
            try
            {
                // Connecting only proves the server is listening; the client is closed at once and
                // the constructor returns.
                using (new TcpClient("127.0.0.1", 1433)) return;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose()
    {
        // Waiting for exit before deleting ensures the server no longer has the database file
        // open.
        server.Kill();
        server.WaitForExit();
        File.Delete(database);
    }
}

public class EventFileTests : IClassFixture<StandIn>
{
    /// <summary>
    /// xUnit builds a new test-class instance per test, so each test gets its own EventFile while
    /// the fixture's server is shared.
    /// </summary>
    readonly EventFile eventFile = new EventFile();

    /// <summary>
    /// Each entry is "date status" split at the space, so Attendance("M1", "2025-02-03 P") gives
    /// [{"EmpId":"M1","EmployeeName":"Name M1","AttendanceDate":"2025-02-03","Status":"P"}]. Values
    /// are inserted unescaped.
    /// </summary>
    static string Attendance(string empId, params string[] datesAndStatus) =>
        "[" + string.Join(",", datesAndStatus.Select(d => d.Split(' ')).Select(d =>
            $"{{\"EmpId\":\"{empId}\",\"EmployeeName\":\"Name {empId}\",\"AttendanceDate\":\"{d[0]}\",\"Status\":\"{d[1]}\"}}")) + "]";

    // The error table's rows as "EmployeeId|ErrorMsg", read with a SQL batch.
    static List<string> Errors()
    {
        List<string> rows = new List<string>();
        using (SqlConnection cn = new SqlConnection(Cryptography.GetDecryptedConnectionString()))
        using (SqlCommand cmd = new SqlCommand("SELECT EmployeeId, ErrorMsg FROM ErrorsOfWindowsService", cn))
        {
            cn.Open();
            using (SqlDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                    rows.Add(reader.GetString(0) + "|" + reader.GetString(1));
        }
        return rows;
    }

    [Fact]
    public void ImportedLeaveCountsOnlyOverlappingEntriesOfTheStatusAsked()
    {
        eventFile.ImportFilesContent("[{\"EmployeeNumber\":\"L1\",\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-03\",\"Status\":\"Approved\"}]", "Proc_TA_ImportLeaveData_Elbedex", "leave.json");
        // The imported leave runs from 03-01 to 03-03, and the queried range 03-03 to 03-05 shares
        // 03-03, so the count is "1". The same range with another status, or a range starting
        // 03-04, gives "0".
        Assert.Equal("1", eventFile.CheckDuplicateLeaveRecord("L1", "2026-03-03", "2026-03-05", "Approved"));
        Assert.Equal("0", eventFile.CheckDuplicateLeaveRecord("L1", "2026-03-03", "2026-03-05", "Rejected"));
        Assert.Equal("0", eventFile.CheckDuplicateLeaveRecord("L1", "2026-03-04", "2026-03-05", "Approved"));
    }

    [Fact]
    public void ImportedOndutyCountsOnlyOverlappingEntries()
    {
        eventFile.ImportFilesContent("[{\"EmployeeNumber\":\"O1\",\"FromDate\":\"2026-03-05\",\"ToDate\":\"2026-03-06\"}]", "Proc_TA_ImportOndutyData_Elbedex", "onduty.json");
        // The on-duty entry covers 03-05 to 03-06; a query ending on 03-05 touches it, while 03-07
        // to 03-08 does not.
        Assert.Equal("1", eventFile.CheckDuplicateOndutyRecord("O1", "2026-03-01", "2026-03-05"));
        Assert.Equal("0", eventFile.CheckDuplicateOndutyRecord("O1", "2026-03-07", "2026-03-08"));
    }

    [Fact]
    public void ImportThroughAnUnknownProcedureLogsTheFile()
    {
        eventFile.ImportFilesContent("[]", "Proc_TA_ImportMissing", "missing.json");
        // The failure does not throw. It is logged with EmployeeId "ImportFilesContent_Elbedex"
        // and a message of file name, " Error : " and the SQL Server message.
        Assert.Contains("ImportFilesContent_Elbedex|missing.json Error : Could not find stored procedure 'Proc_TA_ImportMissing'.", Errors());
    }

    [Fact]
    public void InsertErrorsIntoDatabaseAddsARow()
    {
        eventFile.InsertErrorsIntoDatabase("I1", "written by a test");
        Assert.Contains("I1|written by a test", Errors());
    }

    [Fact]
    public void FileIsUpdatedUntilItsImportIsRecordedAndAgainOnceItChanges()
    {
        // The new empty file has no recorded import yet, so it reports "Yes".
        FileInfo file = new FileInfo(Path.GetTempFileName());
        Assert.Equal("Yes", eventFile.CheckFileUpdatedorNot(file.FullName, file.CreationTime, file.LastWriteTime));
        DataSet recorded = eventFile.UpdateLastEventofDataImport("3", "Leave", file.FullName, file.LastWriteTime, file.CreationTime);
        // RowsCount comes back as the string "3", the value passed in.
        Assert.Equal("3", recorded.Tables[0].Rows[0]["RowsCount"]);
        Assert.Equal("No", eventFile.CheckFileUpdatedorNot(file.FullName, file.CreationTime, file.LastWriteTime));
        file.LastWriteTime = file.LastWriteTime.AddMinutes(1);
        // Refresh makes the FileInfo re-read the file's times, so the next call passes the moved
        // write time. One minute later than the recorded value, it reports "Yes" again.
        file.Refresh();
        Assert.Equal("Yes", eventFile.CheckFileUpdatedorNot(file.FullName, file.CreationTime, file.LastWriteTime));
    }

    [Fact]
    public void GetFolderPathNamesEachDataWithItsImportProcedure()
    {
        DataTable policy = eventFile.GetFolderPath().Tables[0];
        // Assert.Equal compares the sequences in order, so the rows must come back in exactly this
        // order.
        Assert.Equal(new[] { "Leave|Proc_TA_ImportLeaveData_Elbedex", "Onduty|Proc_TA_ImportOndutyData_Elbedex", "Attendance|Proc_TA_ImportAttendanceData_Elbedex" },
            policy.Rows.Cast<DataRow>().Select(r => r["DataName"] + "|" + r["ProcedureName"]));
    }

    [Fact]
    public void SelectDetailAttendendanceLogsOnlyARangeWithoutRows()
    {
        eventFile.ImportFilesContent(Attendance("D1", "2025-03-03 P"), "Proc_TA_ImportAttendanceData_Elbedex", "attendance.json");
        // Counting before and after, rather than checking absence, tolerates the same message
        // logged earlier in the shared database.
        int NoRecords() => Errors().Count(e => e == "SelectDetailAttendendance Error | No Records Found");
        int before = NoRecords();
        eventFile.SelectDetailAttendendance("2025-03-01", "2025-03-31", "D1", "", "", "", "", "", 0, 0, "", 0, 0, 0, "");
        Assert.Equal(before, NoRecords());
        eventFile.SelectDetailAttendendance("2025-04-01", "2025-04-30", "D1", "", "", "", "", "", 0, 0, "", 0, 0, 0, "");
        // April has no D1 attendance, so only this call adds one "No Records Found" row, while the
        // March call with data adds none.
        Assert.Equal(before + 1, NoRecords());
    }

    [Fact]
    public void SelectMonthlyAttendanceReportCountsDaysPresentAndLetsErrorsThrough()
    {
        eventFile.ImportFilesContent(Attendance("M1", "2025-02-03 P", "2025-02-04 A", "2025-02-05 P"), "Proc_TA_ImportAttendanceData_Elbedex", "attendance.json");
        DataTable report = eventFile.SelectMonthlyAttendanceReport("Proc_TA_RptMonthlyAttendance_Elbedex", new DateTime(2025, 2, 1), new DateTime(2025, 2, 28), "").Tables[0];
        // Of M1's three February days, two are "P", so DaysPresent is 2. M1 is the only employee
        // whose attendance other tests place in that month.
        Assert.Equal("M1|2", string.Join(";", report.Rows.Cast<DataRow>().Select(r => r["EmpId"] + "|" + r["DaysPresent"])));
        // An unknown report procedure throws SqlException to the caller instead of being logged,
        // unlike the GetPayrollDates case below.
        Assert.Throws<SqlException>(() => eventFile.SelectMonthlyAttendanceReport("Proc_TA_RptMissing", new DateTime(2025, 2, 1), new DateTime(2025, 2, 28), ""));
    }

    [Fact]
    public void UpdatePayrollReportShowsInGetPayrollDatesForItsMonth()
    {
        eventFile.ImportFilesContent(Attendance("P1", "2025-05-06 P"), "Proc_TA_ImportAttendanceData_Elbedex", "attendance.json");
        eventFile.UpdatePayrollReport("2025-05-01", "May.pdf", "/reports/May.pdf");
        // Single throws unless exactly one row for 2025-05-01 exists, and that row must end on the
        // month's last day, 2025-05-31.
        DataRow may = eventFile.GetPayrollDates("Proc_TA_GetPayrollDates_Elbedex").Tables[0].Select("PayrollDate = '2025-05-01'").Single();
        Assert.Equal("2025-05-31|May.pdf|/reports/May.pdf", may["ToDate"] + "|" + may["PayrollReportName"] + "|" + may["PayrollReportPath"]);
    }

    [Fact]
    public void GetPayrollDatesThroughAnUnknownProcedureIsEmptyAndLogged()
    {
        // The failure yields a DataSet with no tables. The log row's message is an empty prefix,
        // then " Error : ", then the SQL Server message, which is why a space follows the pipe.
        Assert.Empty(eventFile.GetPayrollDates("Proc_TA_PayrollMissing").Tables);
        Assert.Contains("GetPayrollDates| Error : Could not find stored procedure 'Proc_TA_PayrollMissing'.", Errors());
    }

    [Fact]
    public void GetLeaveTypesReturnsTheLeaveTypes()
    {
        // The three leave type names must come back in this exact order.
        Assert.Equal(new[] { "Casual Leave", "Sick Leave", "Earned Leave" }, eventFile.GetLeaveTypes().Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["LeaveTypeName"]));
    }
}
