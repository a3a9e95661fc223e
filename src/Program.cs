/*
 * Command-line entry point that runs one EventFile method per invocation. args[0] picks the
 * method, the remaining arguments are passed to it by position, and whatever it returns goes to
 * standard output. Methods whose result is not stored leave result null and print nothing. An
 * empty or unrecognised command prints the list of accepted command names.
 */
using System;
using System.Data;
using System.IO;

namespace SyncEmployeeData
{
    class Program
    {
        // Runs the EventFile job that args[0] names with the rest of the arguments in the method's order.
        static void Main(string[] args)
        {
            EventFile eventFile = new EventFile();
            // Arg(i) reads args[i + 1] because args[0] is the command, so "GetPayrollDates Proc_X"
            // gives Arg(0) = "Proc_X", and any absent position yields an empty string instead of
            // throwing.
            string Arg(int i) => i + 1 < args.Length ? args[i + 1] : string.Empty;
            // Missing positions give 0, but a present value that is not an integer makes int.Parse
            // throw FormatException and the command does not run.
            int Number(int i) => i + 1 < args.Length ? int.Parse(args[i + 1]) : 0;
            // The file shares the args[1] slot with Arg(0), so the file-based commands read their
            // other arguments from Arg(1) onward; with no second argument file stays null and
            // those commands throw NullReferenceException.
            FileInfo file = args.Length > 1 ? new FileInfo(args[1]) : null;
            object result = null;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "ImportFilesContent":
                    // Reads the whole file as text; the file's bare name, not its path, is what
                    // ImportFilesContent receives as its third argument.
                    eventFile.ImportFilesContent(File.ReadAllText(file.FullName), Arg(1), file.Name);
                    break;
                case "UpdateLastEventofDataImport":
                    // Last-write time comes before creation time here, while CheckFileUpdatedorNot
                    // below takes them the other way round, matching each method's own parameter
                    // order.
                    result = eventFile.UpdateLastEventofDataImport(Arg(1), Arg(2), file.FullName, file.LastWriteTime, file.CreationTime);
                    break;
                case "CheckFileUpdatedorNot":
                    result = eventFile.CheckFileUpdatedorNot(file.FullName, file.CreationTime, file.LastWriteTime);
                    break;
                case "GetFolderPath":
                    result = eventFile.GetFolderPath();
                    break;
                case "InsertErrorsIntoDatabase":
                    eventFile.InsertErrorsIntoDatabase(Arg(0), Arg(1));
                    break;
                case "CheckDuplicateOndutyRecord":
                    result = eventFile.CheckDuplicateOndutyRecord(Arg(0), Arg(1), Arg(2));
                    break;
                case "CheckDuplicateLeaveRecord":
                    result = eventFile.CheckDuplicateLeaveRecord(Arg(0), Arg(1), Arg(2), Arg(3));
                    break;
                case "SelectDetailAttendendance":
                    // Positions 8, 9, 11, 12 and 13 are parsed as integers; all other positions
                    // pass through as strings, so this command needs up to 16 arguments including
                    // the command itself.
                    eventFile.SelectDetailAttendendance(Arg(0), Arg(1), Arg(2), Arg(3), Arg(4), Arg(5), Arg(6), Arg(7), Number(8), Number(9), Arg(10), Number(11), Number(12), Number(13), Arg(14));
                    break;
                case "SelectMonthlyAttendanceReport":
                    // DateTime.Parse throws FormatException on an empty or missing date, so both
                    // dates must be given.
                    result = eventFile.SelectMonthlyAttendanceReport(Arg(0), DateTime.Parse(Arg(1)), DateTime.Parse(Arg(2)), Arg(3));
                    break;
                case "GetPayrollDates":
                    result = eventFile.GetPayrollDates(Arg(0));
                    break;
                case "GetLeaveTypes":
                    result = eventFile.GetLeaveTypes();
                    break;
                case "UpdatePayrollReport":
                    eventFile.UpdatePayrollReport(Arg(0), Arg(1), Arg(2));
                    break;
                default:
                    Console.WriteLine("Commands: ImportFilesContent, UpdateLastEventofDataImport, CheckFileUpdatedorNot, GetFolderPath, InsertErrorsIntoDatabase, CheckDuplicateOndutyRecord, CheckDuplicateLeaveRecord, SelectDetailAttendendance, SelectMonthlyAttendanceReport, GetPayrollDates, GetLeaveTypes, UpdatePayrollReport");
                    break;
            }
            // A DataSet is printed as XML followed by a newline; any other non-null result is
            // printed through its ToString.
            if (result is DataSet ds)
            {
                ds.WriteXml(Console.Out);
                Console.WriteLine();
            }
            else if (result != null)
                Console.WriteLine(result);
        }
    }
}
