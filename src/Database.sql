-- The SyncEmployeeData database: tables, master rows, and the stored procedures that EventFile calls.
-- Batches are separated by GO lines; procedure bodies are in SQLite's dialect (stubs/sqlserver.py runs them).
CREATE TABLE PolicyConfiguration (DataName TEXT, FolderPath TEXT, ProcedureName TEXT);
INSERT INTO PolicyConfiguration VALUES
    ('Leave', 'Leave', 'Proc_TA_ImportLeaveData_Elbedex'),
    ('Onduty', 'Onduty', 'Proc_TA_ImportOndutyData_Elbedex'),
    ('Attendance', 'Attendance', 'Proc_TA_ImportAttendanceData_Elbedex');
CREATE TABLE LeaveEntry (EmployeeNumber TEXT, FromDate TEXT, ToDate TEXT, Status TEXT);
CREATE TABLE OndutyEntry (EmployeeNumber TEXT, FromDate TEXT, ToDate TEXT);
CREATE TABLE Attendance (EmpId TEXT, EmployeeName TEXT, AttendanceDate TEXT, Status TEXT);
CREATE TABLE ErrorsOfWindowsService (EmployeeId TEXT, ErrorMsg TEXT, ErrorTime TEXT);
CREATE TABLE LastEventofImport (FilePath TEXT PRIMARY KEY, DataName TEXT, RowsCount TEXT, ModifiedDate TEXT, CreationDate TEXT);
CREATE TABLE PayrollReport (PayrollDate TEXT PRIMARY KEY, PayrollReportName TEXT, PayrollReportPath TEXT);
CREATE TABLE LeaveType (LeaveTypeId INTEGER PRIMARY KEY, LeaveTypeName TEXT);
INSERT INTO LeaveType (LeaveTypeName) VALUES ('Casual Leave'), ('Sick Leave'), ('Earned Leave');
GO
CREATE PROCEDURE Proc_Ta_GetPolicyConfigurationDetails AS
SELECT DataName, FolderPath, ProcedureName FROM PolicyConfiguration;
GO
CREATE PROCEDURE Proc_TA_ImportLeaveData_Elbedex AS
INSERT INTO LeaveEntry SELECT json_extract(value, '$.EmployeeNumber'), json_extract(value, '$.FromDate'),
    json_extract(value, '$.ToDate'), json_extract(value, '$.Status') FROM json_each(@Data);
GO
CREATE PROCEDURE Proc_TA_ImportOndutyData_Elbedex AS
INSERT INTO OndutyEntry SELECT json_extract(value, '$.EmployeeNumber'), json_extract(value, '$.FromDate'),
    json_extract(value, '$.ToDate') FROM json_each(@Data);
GO
CREATE PROCEDURE Proc_TA_ImportAttendanceData_Elbedex AS
INSERT INTO Attendance SELECT json_extract(value, '$.EmpId'), json_extract(value, '$.EmployeeName'),
    json_extract(value, '$.AttendanceDate'), json_extract(value, '$.Status') FROM json_each(@Data);
GO
CREATE PROCEDURE Proc_TA_ErrorsOfWindowsService_Elbedex AS
INSERT INTO ErrorsOfWindowsService VALUES (@EmployeeId, @Erormsg, datetime('now'));
GO
CREATE PROCEDURE Proc_TA_UpdateLastEventofImport_Quavilor AS
INSERT OR REPLACE INTO LastEventofImport VALUES (@filepath, @DataName, @RowsCount, @modifiedDate, @CreationDate);
SELECT FilePath, DataName, RowsCount, ModifiedDate, CreationDate FROM LastEventofImport WHERE FilePath = @filepath;
GO
CREATE PROCEDURE Proc_TA_CheckFileUpdatedorNot AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM LastEventofImport WHERE FilePath = @PathwithFileName
    AND CreationDate = @CreationDate AND ModifiedDate = @modifiedDate) THEN 'No' ELSE 'Yes' END AS FileUpdated;
GO
CREATE PROCEDURE Proc_TA_CheckDuplicateOndutyEntry_Elbedex AS
SELECT COUNT(*) FROM OndutyEntry WHERE EmployeeNumber = @EmployeeNumber
    AND date(FromDate) <= date(@ToDate) AND date(ToDate) >= date(@FromDate);
GO
CREATE PROCEDURE Proc_TA_CheckDuplicateLeaveEntry_Elbedex AS
SELECT COUNT(*) FROM LeaveEntry WHERE EmployeeNumber = @EmployeeNumber AND Status = @Status
    AND date(FromDate) <= date(@ToDate) AND date(ToDate) >= date(@FromDate);
GO
CREATE PROCEDURE Proc_TA_RptDetailAttendance_Elbedex AS
SELECT EmpId, EmployeeName, AttendanceDate, Status FROM Attendance
WHERE date(AttendanceDate) BETWEEN date(@fromDat) AND date(@ToDat)
    AND (@empId = '' OR EmpId = @empId) AND (@EmployeeName = '' OR EmployeeName = @EmployeeName)
ORDER BY EmpId, AttendanceDate;
GO
CREATE PROCEDURE Proc_TA_RptMonthlyAttendance_Elbedex AS
SELECT EmpId, EmployeeName, SUM(Status = 'P') AS DaysPresent FROM Attendance
WHERE date(AttendanceDate) BETWEEN date(@fromDat) AND date(@ToDat)
GROUP BY EmpId, EmployeeName ORDER BY EmpId;
GO
CREATE PROCEDURE Proc_TA_GetPayrollDates_Elbedex AS
SELECT m.PayrollDate, date(m.PayrollDate, '+1 month', '-1 day') AS ToDate,
    IFNULL(p.PayrollReportName, '') AS PayrollReportName, IFNULL(p.PayrollReportPath, '') AS PayrollReportPath
FROM (SELECT DISTINCT date(AttendanceDate, 'start of month') AS PayrollDate FROM Attendance) m
LEFT JOIN PayrollReport p ON p.PayrollDate = m.PayrollDate ORDER BY m.PayrollDate;
GO
CREATE PROCEDURE Proc_TA_GetLeaveTypes_Elbedex AS
SELECT LeaveTypeId, LeaveTypeName FROM LeaveType;
GO
CREATE PROCEDURE Proc_TA_UpdatePayrollReport AS
INSERT OR REPLACE INTO PayrollReport VALUES (date(@PayrollDate), @PayrollReportName, @PayrollReportPath);
GO
