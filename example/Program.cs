/*
 * Prints every dashboard figure for a date range to the console, as a command-line example of
 * ClassDashboards. Main stores the first argument in the static
 * ClassConnectionString.connectionString ahead of every dashboard call. It then parses the start
 * and end dates, takes an optional technician set and calls each figure in turn. PrintPartsCost
 * formats the two parts-cost tables.
 */
using System;
using System.Globalization;
using System.Linq;
using ClassLibraryMSDasboard;

namespace DashboardExample
{
    public class Program
    {
        /// <summary>
        /// dotnet run --project example -- "CONNECTION STRING" START END [TECHNICIANS]
        /// </summary>
        public static void Main(string[] args)
        {
            // point the library at the server, and read the date range and technician set
            ClassConnectionString.connectionString = args[0];
            // ParseExact with the invariant culture accepts only the yyyy-MM-dd form, so a month
            // or day without its leading zero throws FormatException instead of being read in the
            // local format.
            DateTime startDate = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime endDate = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The set is optional; when it is left out, the empty string is passed, which the
            // tests show gives the figure over all technicians.
            string technicianSet = args.Length > 3 ? args[3] : string.Empty;

            // print every figure of the dashboard
            Console.WriteLine("Active technicians: " + string.Join(", ", ClassDashboards.GetTechnicians().Select(technician => technician.Key + " " + technician.Value)));
            Console.WriteLine("Open tasks: " + ClassDashboards.GetNumberOfOutstandingTasks(startDate, endDate));
            Console.WriteLine("Average repair hours per task: " + ClassDashboards.AverageRepairTimeTask(startDate, endDate));
            Console.WriteLine("Calls per technician per day: " + ClassDashboards.AverageCallsTechnicianDay(startDate, endDate));
            Console.WriteLine("Calls per technician per day for '" + technicianSet + "': " + ClassDashboards.AverageCallsTechnicianRangeDay(startDate, endDate, technicianSet));
            Console.WriteLine("First call resolution %: " + ClassDashboards.FirstCallResolution(startDate, endDate));
            Console.WriteLine("Rescheduled calls %: " + ClassDashboards.RescheduledCalls(startDate, endDate));
            PrintPartsCost("Parts cost per technician", ClassDashboards.PartsCostTechnician(startDate, endDate));
            PrintPartsCost("Parts cost per technician (version 2)", ClassDashboards.PartsCostTechnicianVersion2(startDate, endDate));
        }

        /// <summary>
        /// Casts each row to the typed row to read Technician and PartCost, joined as "name cost"
        /// pairs with commas; an empty table prints only the label and colon.
        /// </summary>
        static void PrintPartsCost(string label, DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable partCosts)
        {
            Console.WriteLine(label + ": " + string.Join(", ", partCosts.Rows.Cast<DataSetDashboardPartCostTechnician.tblPartCostTechnicianRow>().Select(row => row.Technician + " " + row.PartCost)));
        }
    }
}
