/*
 * Checks every ClassDashboards figure against values worked out by hand from the test data, served
 * over TDS by an in-process SqlServer. IClassFixture creates StandInFixture once for the test
 * class. It starts the server on a free loopback port with the schema and data scripts, writes the
 * static connection string the library reads, and stops the server on dispose. That connection
 * string is shared static state, so the no-server test overwrites it and restores the fixture's
 * value in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;
using Xunit;

namespace ClassLibraryMSDasboard.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in with the schema and TestData.sql, and points the library at it
    /// </summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the listener pick a free port; the schema script runs before the data
        /// script, both on one fresh in-memory database read from the test output directory.
        /// </summary>
        public SqlServer Server { get; } = new SqlServer(0,
            Path.Combine(AppContext.BaseDirectory, "msbe_cleanSQL.sql"), Path.Combine(AppContext.BaseDirectory, "TestData.sql"));

        /// <summary>
        /// Data Source uses the host,port form, so it points at whatever port the server was given.
        /// </summary>
        public string ConnectionString => "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=msbe_cleanSQL;User ID=sa;Password=standin";

        public StandInFixture()
        {
            ClassConnectionString.connectionString = ConnectionString;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Each figure worked out by hand from TestData.sql: 5 tasks closed from 2026-03-01 to 2026-03-11 (10 days)
    /// by technicians T1 and T2, one of them rescheduled, 21 labour hours, one open task
    /// </summary>
    public class ClassDashboardsTests : IClassFixture<StandInFixture>
    {
        static readonly DateTime startDate = new DateTime(2026, 3, 1);
        static readonly DateTime endDate = new DateTime(2026, 3, 11);

        readonly StandInFixture myFixture;

        public ClassDashboardsTests(StandInFixture fixture)
        {
            myFixture = fixture;
        }

        [Fact]
        public void GetNumberOfOutstandingTasksCountsOpenTasks()
        {
            Assert.Equal(1, ClassDashboards.GetNumberOfOutstandingTasks(startDate, endDate));
        }

        [Fact]
        public void AverageRepairTimeTaskDividesLabourHoursByClosedTasks()
        {
            // 21 labour hours over 5 closed tasks gives 4.2, compared to 4 decimal places; for the
            // range the other tests treat as having no closed task, exactly 888 is expected.
            Assert.Equal(21f / 5, ClassDashboards.AverageRepairTimeTask(startDate, endDate), 4);
            Assert.Equal(888f, ClassDashboards.AverageRepairTimeTask(new DateTime(2025, 1, 1), new DateTime(2025, 2, 1)));
        }

        [Fact]
        public void AverageCallsTechnicianDayCountsTasksPerTechnicianPerDay()
        {
            // 5 closed tasks / 2 technicians / 10 days = 0.25.
            Assert.Equal(5f / 2 / 10, ClassDashboards.AverageCallsTechnicianDay(startDate, endDate), 4);

            // no task closed in the range, and a range of no days
            Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianDay(new DateTime(2025, 1, 1), new DateTime(2025, 2, 1)));
            // Equal start and end span zero days, and the figure must come back 0 rather than from
            // a division by zero.
            Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianDay(new DateTime(2026, 3, 2), new DateTime(2026, 3, 2)));
        }

        [Fact]
        public void AverageCallsTechnicianRangeDayCountsTheSetOrAll()
        {
            // For the set naming two technicians: 3 / 2 / 10 = 0.15; the empty set gives the same
            // 0.25 as AverageCallsTechnicianDay.
            Assert.Equal(3f / 2 / 10, ClassDashboards.AverageCallsTechnicianRangeDay(startDate, endDate, "T2;T3"), 4);
            Assert.Equal(5f / 2 / 10, ClassDashboards.AverageCallsTechnicianRangeDay(startDate, endDate, ""), 4);

            // no task closed in the range, and a range of no days
            Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianRangeDay(new DateTime(2025, 1, 1), new DateTime(2025, 2, 1), ""));
            Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianRangeDay(new DateTime(2026, 3, 2), new DateTime(2026, 3, 2), "T1"));
        }

        [Fact]
        public void FirstCallResolutionAndRescheduledCallsSplitClosedTasks()
        {
            // 4 of 5 closed tasks not rescheduled gives 80%, the 1 rescheduled gives 20%.
            Assert.Equal(80f, ClassDashboards.FirstCallResolution(startDate, endDate), 4);
            Assert.Equal(20f, ClassDashboards.RescheduledCalls(startDate, endDate), 4);

            // no task closed in the range
            Assert.Equal(0f, ClassDashboards.FirstCallResolution(new DateTime(2025, 1, 1), new DateTime(2025, 2, 1)));
            Assert.Equal(0f, ClassDashboards.RescheduledCalls(new DateTime(2025, 1, 1), new DateTime(2025, 2, 1)));
        }

        [Fact]
        public void PartsCostTechnicianSumsPartsOfActiveTechnicians()
        {
            // Carol appears with 0, so an active technician with no parts still gets a row; both
            // query versions must give the same map.
            Dictionary<string, double> expected = new Dictionary<string, double> { ["Alice"] = 33, ["Bob"] = 112, ["Carol"] = 0 };

            Assert.Equal(expected, PartCosts(ClassDashboards.PartsCostTechnician(startDate, endDate)));
            Assert.Equal(expected, PartCosts(ClassDashboards.PartsCostTechnicianVersion2(startDate, endDate)));
        }

        [Fact]
        public void GetTechniciansListsActiveProviders()
        {
            Dictionary<string, string> expected = new Dictionary<string, string> { ["T1"] = "Alice", ["T2"] = "Bob", ["T3"] = "Carol" };

            Assert.Equal(expected, ClassDashboards.GetTechnicians());
        }

        [Fact]
        public void EveryCallReturnsZeroOrEmptyWithNoServer()
        {
            // a loopback port where nothing listens
            TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 and stopping at once yields a port that was just free, so the
            // connection is refused; Connect Timeout=2 keeps each failure short.
            myListener.Start();
            int port = ((IPEndPoint)myListener.LocalEndpoint).Port;
            myListener.Stop();

            ClassConnectionString.connectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=msbe_cleanSQL;User ID=sa;Password=standin;Connect Timeout=2";
            try
            {
                // Each call must absorb the connection failure and return 0 or an empty result
                // instead of throwing.
                Assert.Equal(0, ClassDashboards.GetNumberOfOutstandingTasks(startDate, endDate));
                Assert.Equal(0f, ClassDashboards.AverageRepairTimeTask(startDate, endDate));
                Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianDay(startDate, endDate));
                Assert.Equal(0f, ClassDashboards.AverageCallsTechnicianRangeDay(startDate, endDate, "T1"));
                Assert.Equal(0f, ClassDashboards.FirstCallResolution(startDate, endDate));
                Assert.Equal(0f, ClassDashboards.RescheduledCalls(startDate, endDate));
                Assert.Empty(ClassDashboards.PartsCostTechnician(startDate, endDate).Rows);
                Assert.Empty(ClassDashboards.PartsCostTechnicianVersion2(startDate, endDate).Rows);
                Assert.Empty(ClassDashboards.GetTechnicians());
            }
            finally
            {
                // Restores the fixture's string so later tests in the class reach the server
                // again.
                ClassConnectionString.connectionString = myFixture.ConnectionString;
            }
        }

        /// <summary>
        /// Turns the typed table into a name-to-cost map so Assert.Equal compares contents
        /// regardless of row order; a duplicate technician name would make ToDictionary throw.
        /// </summary>
        static Dictionary<string, double> PartCosts(DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable table)
        {
            return table.Rows.Cast<DataSetDashboardPartCostTechnician.tblPartCostTechnicianRow>().ToDictionary(row => row.Technician, row => row.PartCost);
        }
    }
}
