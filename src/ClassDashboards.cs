using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace ClassLibraryMSDasboard
{
    /// <summary>
    /// Dashboard figures computed from the service task tables. Each method opens its own
    /// connection and catches exceptions thrown inside its try. It returns the default value, or
    /// the partial result built before the failure.
    /// </summary>
    public class ClassDashboards
    {
        /// <summary>
        /// The number of tasks still open, not closed
        /// </summary>
        /// <param name="startdate">Start date</param>
        /// <param name="enddate">End date</param>
        /// <returns>Return int value with the number of tasks open</returns>
        public static int GetNumberOfOutstandingTasks(DateTime startdate, DateTime enddate)
        {
            // return value
            int numberOfTasks = 0;

            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Counts every task whose ysnOpen flag is 1. The count is 0 when the query fails.
                try
                {
                    // open connection
                    myConnection.Open();
                    
                    // Create sql command
                    SqlCommand myCommand = new SqlCommand("SELECT COUNT(lngServiceTaskID) FROM tblServiceTask WHERE ysnOpen = 1", myConnection);

                    // execute and read first row
                    numberOfTasks = Convert.ToInt32(myCommand.ExecuteScalar());
                    
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // close connection
                    myConnection.Close();
                }
            }
            return numberOfTasks;
        }

        /// <summary>
        /// The average number of hours it took to complete a task.
        /// </summary>
        /// <param name="startdate">Start date</param>
        /// <param name="enddate">End date</param>
        /// <returns>Return float value with the average number of hours it took to complete a task.</returns>
        public static float AverageRepairTimeTask(DateTime startDate, DateTime endDate)
        {
            // return value, hours it took to complete the task
            float averageRepairTimePreTask = 0;

            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Average labour hours per task. The labour spans of closed tasks whose end date
                // falls in the range are summed, then divided by the number of those tasks.
                try
                {
                    // open connection
                    myConnection.Open();

                    // get number of tasks completed in date range                                       
                    SqlCommand numberTasksCommand = new SqlCommand("SELECT COUNT(lngServiceTaskID) FROM tblServiceTask " +
                            "WHERE dtmServiceTaskEndDate >= @startdate " +
                            "AND dtmServiceTaskEndDate <= @enddate " +
                            "AND ysnOpen = 0", myConnection);

                    // Both bounds are inclusive, as in the labour query below, so the count and
                    // the hours cover the same tasks.
                    numberTasksCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksCommand.Parameters["@enddate"].Value = endDate;

                    // Closed tasks with no labour rows still count here, so they lower the
                    // average.
                    int numberTasks = Convert.ToInt32(numberTasksCommand.ExecuteScalar());

                    // creation of table with laber time in a specfic task and labout out
                    SqlCommand laborCommand = new SqlCommand("SELECT tblServiceTaskLabour.dtmStartDate, "
                            + "tblServiceTaskLabour.dblStartTime, tblServiceTaskLabour.dtmEndDate, "
                            + "tblServiceTaskLabour.dblEndTime FROM tblServiceTask INNER JOIN "
                            + "tblServiceTaskTech ON tblServiceTask.lngServiceTaskID = "
                            + "tblServiceTaskTech.lngServiceTaskID INNER JOIN  "
                            + "tblServiceTaskLabour ON tblServiceTaskTech.lngServiceTaskTechID "
                            + "= tblServiceTaskLabour.lngServiceTaskTechID "
                            + "WHERE  tblServiceTask.dtmServiceTaskEndDate >= @startdate "
                            + "AND tblServiceTask.dtmServiceTaskEndDate <= @enddate "
                            + "AND tblServiceTask.ysnOpen = 0", myConnection);

                    laborCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    laborCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    laborCommand.Parameters["@startdate"].Value = startDate;
                    laborCommand.Parameters["@enddate"].Value = endDate;

                    // The joins return one row per labour entry of each technician on each task,
                    // so a task worked by two technicians adds both technicians' time.
                    SqlDataReader laborReader = laborCommand.ExecuteReader();

                    // time span for labor number 
                    TimeSpan totallabor = new TimeSpan(0, 0, 0);

                    while (laborReader.Read())
                    {
                        // A row with a null date or time fails its cast and is skipped by this
                        // catch. The remaining rows still add to the total.
                        try
                        {
                            // get teach task labor start and end time
                            DateTime laborStartDate = (DateTime)laborReader["dtmStartDate"];
                            // Start and end times are fractions of a day, turned into a time of
                            // day by ClassUtils.CombineDateTimeDouble.
                            double laborStartTime = (double)laborReader["dblStartTime"];
                            DateTime laborEndDate = (DateTime)laborReader["dtmEndDate"];
                            double laborEndTime = (double)laborReader["dblEndTime"];

                            // calculate start and end time spans
                            DateTime myStartDate = ClassUtils.CombineDateTimeDouble(laborStartDate, laborStartTime);
                            // A labour row from 0.25 to 0.5 on the same date runs from 06:00 to
                            // 12:00, giving 6 hours. An end before the start gives a negative span
                            // that lowers the total.
                            TimeSpan laborTimeTect = ClassUtils.CombineDateTimeDouble(laborEndDate, laborEndTime) - myStartDate;

                            // add result to result hours variable
                            totallabor = totallabor.Add(laborTimeTect);
                        }
                        catch (Exception ex)
                        {

                        }
                    }

                    // hours it took to complete the labor parts for all tasks cimpleted in date range
                    double laborHours = totallabor.TotalHours;

                    // divide labor hours by number of task to get hours to complete the task averaged
                    if (numberTasks != 0)
                    {
                        // For example, 30 labour hours over 4 tasks gives 7.5.
                        averageRepairTimePreTask = Convert.ToSingle(laborHours) / Convert.ToSingle(numberTasks);
                    }
                    else
                    {
                        // With no closed task in the range the result is 888 instead of a division
                        // by zero.
                        averageRepairTimePreTask = 888f;
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // close connections
                    myConnection.Close();
                }
            }
            // Stays 0 when a query fails before the average is set.
            return averageRepairTimePreTask;
        }

        /// <summary>
        /// The average number of calls that a technician completed in a day. The lower the number the less time the technician is on the phone which means less time in front of the cutomer.
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Return float value with the average number of calls that a technician completed in a day</returns>
        public static float AverageCallsTechnicianDay(DateTime startDate, DateTime endDate)
        {
            // return value with average calls technican completed during date range
            float averageCalls = 0;
            
            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Tasks per technician per day: distinct closed tasks in the range, divided by the
                // distinct technicians on those tasks, divided by the length of the range in days.
                try
                {
                    // open connection
                    myConnection.Open();  
                                 
                     // get numbers of task completed for all technicians in date range
                     SqlCommand numberTasksCommand = new SqlCommand(
                     "SELECT Count( distinct tblServiceTaskTech.lngServiceTaskID) FROM  tblServiceTask INNER JOIN "
                            + "tblServiceTaskTech ON tblServiceTask.lngServiceTaskID = tblServiceTaskTech.lngServiceTaskID "
                            + "WHERE tblServiceTask.dtmServiceTaskEndDate >= @startdate "
                            + "AND tblServiceTask.dtmServiceTaskEndDate <= @enddate "
                            + "AND tblServiceTask.ysnOpen = 0", myConnection);

                    numberTasksCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksCommand.Parameters["@enddate"].Value = endDate;

                    // DISTINCT counts a task once even when several technicians worked it.
                    int numberTasks = Convert.ToInt32(numberTasksCommand.ExecuteScalar());

                    // get numbers of technicians in date range
                     SqlCommand techCommand = new SqlCommand(
                     "SELECT Count( distinct tblServiceTaskTech.strProviderID)FROM "
                     + "tblServiceTask INNER JOIN tblServiceTaskTech ON tblServiceTask.lngServiceTaskID = "
                             + "tblServiceTaskTech.lngServiceTaskID "
                             + "WHERE tblServiceTask.dtmServiceTaskEndDate >= @startdate "
                             + "AND tblServiceTask.dtmServiceTaskEndDate <= @enddate "
                             + "AND tblServiceTask.ysnOpen = 0", myConnection);

                    techCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    techCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    techCommand.Parameters["@startdate"].Value = startDate;
                    techCommand.Parameters["@enddate"].Value = endDate;

                    // Only technicians linked to a task closed in the range count, not every
                    // provider.
                    int numberTechs = Convert.ToInt32(techCommand.ExecuteScalar());

                    // get number of days in date range
                    TimeSpan daysSpan = endDate - startDate;
                    // TotalDays keeps fractions, so a range of exactly 7 days gives 7 and one of
                    // 36 hours gives 1.5. Equal dates give 0, and the result then stays 0.
                    double daysNumber = daysSpan.TotalDays;

                    // calculate average number of tasks technicians completed per day, none when no technician or day is in range
                    if (numberTechs != 0 && daysNumber != 0)
                    {
                        // For example, 42 tasks, 3 technicians and 7 days gives 2. An end date
                        // before the start makes the day count negative, and the result with it.
                        averageCalls = ((float)numberTasks / numberTechs) / (float)daysNumber;
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // close connections
                    myConnection.Close();
                }
            }
            return averageCalls;
        }

        /// <summary>
        /// The same average as AverageCallsTechnicianDay, optionally narrowed to the technicians in
        /// technicianSet, a semicolon-separated list of provider IDs. A null or empty set means all
        /// technicians.
        /// </summary>
        public static float AverageCallsTechnicianRangeDay(DateTime startDate, DateTime endDate, string technicianSet)
        {
            // return value with average calls technican completed during date range
            float averageCalls = 0;
            string technicians = string.Empty;
            string[] technicianIDs = null;

            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                try
                {
                    // open connection
                    myConnection.Open();

                    if (!string.IsNullOrEmpty(technicianSet))
                    {
                        // Each ID gets its own parameter, so "A;B" gives "in (@tech0,@tech1)" and
                        // the IDs are bound as values rather than written into the SQL text.
                        technicianIDs = technicianSet.Split(';');
                        string[] technicianParameters = new string[technicianIDs.Length];
                        for (int index = 0; index < technicianIDs.Length; index++)
                        {
                            technicianParameters[index] = "@tech" + index;
                        }
                        // The parameter names built here must match the ones bound below by the
                        // same index.
                        technicians = " AND tblServiceTaskTech.strProviderID in (" + string.Join(",", technicianParameters) + ")";
                    }
                    
                    // get numbers of task completed for all technicians in date range
                    SqlCommand numberTasksCommand = new SqlCommand(
                    "SELECT Count( distinct tblServiceTaskTech.lngServiceTaskID) FROM  tblServiceTask INNER JOIN "
                           + "tblServiceTaskTech ON tblServiceTask.lngServiceTaskID = tblServiceTaskTech.lngServiceTaskID "
                           + "WHERE tblServiceTask.dtmServiceTaskEndDate >= @startdate "
                           + "AND tblServiceTask.dtmServiceTaskEndDate <= @enddate "
                           + "AND tblServiceTask.ysnOpen = 0 " + technicians, myConnection); 

                    numberTasksCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksCommand.Parameters["@enddate"].Value = endDate;

                    // Set only when technicianSet had content, so the IN clause and these
                    // parameters always appear together.
                    if (technicianIDs != null)
                    {
                        for (int index = 0; index < technicianIDs.Length; index++)
                        {
                            numberTasksCommand.Parameters.AddWithValue("@tech" + index, technicianIDs[index]);
                        }
                    }

                    float numberTasks = Convert.ToSingle(numberTasksCommand.ExecuteScalar());
                    // A starting divisor, replaced by one of the two branches below.
                    float numberTechs = 1;

                    // Without a filter, counts distinct technicians the same way
                    // AverageCallsTechnicianDay does.
                    if (string.IsNullOrEmpty(technicianSet))
                    {
                        // get numbers of technicians in date range
                        SqlCommand techCommand = new SqlCommand(
                        "SELECT Count( distinct tblServiceTaskTech.strProviderID)FROM "
                        + "tblServiceTask INNER JOIN tblServiceTaskTech ON tblServiceTask.lngServiceTaskID = "
                                + "tblServiceTaskTech.lngServiceTaskID "
                                + "WHERE tblServiceTask.dtmServiceTaskEndDate >= @startdate "
                                + "AND tblServiceTask.dtmServiceTaskEndDate <= @enddate "
                                + "AND tblServiceTask.ysnOpen = 0", myConnection);

                        techCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                        techCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                        techCommand.Parameters["@startdate"].Value = startDate;
                        techCommand.Parameters["@enddate"].Value = endDate;

                        numberTechs = Convert.ToSingle(techCommand.ExecuteScalar());
                    }
                    else
                    {
                        // The divisor is the number of IDs given, not the number that worked in
                        // the range. "A;A;B" divides by 3, "A;" by 2, and an ID with no tasks
                        // still counts.
                        numberTechs = Convert.ToSingle(technicianSet.Split(';').Count());
                    }

                    // get number of days in date range
                    TimeSpan daysSpan = endDate - startDate;
                    double daysNumber = daysSpan.TotalDays;

                    // calculate average number of tasks technicians completed per day, none when no technician or day is in range

                    if (numberTechs != 0 && daysNumber != 0)
                    {
                        // For example, 12 tasks for 2 listed technicians over 3 days gives 2.
                        averageCalls = (numberTasks /numberTechs) / Convert.ToSingle(daysNumber);
                    }
                   
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // close connections
                    myConnection.Close();
                }
            }
            return averageCalls;
        }

        /// <summary>
        /// The percentage of task completed that were scheduled for the first tom completed.
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Return float value with the percentage of task completed that were scheduled for the first tom completed.</returns>
        public static float FirstCallResolution(DateTime startDate, DateTime endDate)
        {
            // return value with number of task completed that where preformed on wrong time but than gets done in another trip
            float taskFirstCompleted = 0;
            
            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Percentage of closed tasks in the range that are not flagged ysnRescheduled.
                try
                {
                    // open connection
                    myConnection.Open();

                    // get number of task completed
                    SqlCommand numberTasksCommand = new SqlCommand(
                    "SELECT Count( distinct lngServiceTaskID) FROM  tblServiceTask "
                           + "WHERE dtmServiceTaskEndDate >= @startdate "
                           + "AND dtmServiceTaskEndDate <= @enddate "
                           + "AND ysnOpen = 0", myConnection);

                    numberTasksCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksCommand.Parameters["@enddate"].Value = endDate;

                    // Both counts use the same range and inclusive bounds, so the rescheduled
                    // tasks are drawn from the tasks counted here.
                    float numberTasks = Convert.ToSingle(numberTasksCommand.ExecuteScalar());

                    // get number of task completed but was not schedule for the first visit
                    SqlCommand numberTasksRescheduledCommand = new SqlCommand(
                    "SELECT Count( distinct lngServiceTaskID) FROM tblServiceTask "
                    + "WHERE dtmServiceTaskEndDate >= @startdate "
                    + "AND dtmServiceTaskEndDate <= @enddate "
                    + "AND ysnOpen = 0 "
                    + "AND ysnRescheduled = 1", myConnection);

                    numberTasksRescheduledCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksRescheduledCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksRescheduledCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksRescheduledCommand.Parameters["@enddate"].Value = endDate;

                    float numberTasksRescheduled = Convert.ToSingle(numberTasksRescheduledCommand.ExecuteScalar());

                    // calculate percentage of task completed on time and will not be redone, none when no task was completed
                    if (numberTasks != 0)
                    {
                        // For example, 50 tasks with 5 rescheduled gives 90. With no closed task
                        // the result stays 0.
                        taskFirstCompleted = (numberTasks - numberTasksRescheduled) / numberTasks * 100;
                    }
                }
                catch (Exception)
                {                    

                }
                finally
                {
                    myConnection.Close();
                }
            }
            return taskFirstCompleted;
        }

        /// <summary>
        /// The percentage of task completed that were re performed at a later date
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Return float value with the percentage of task completed that were re performed at a later date</returns>
        public static float RescheduledCalls(DateTime startDate, DateTime endDate)
        {
            // return value with number of task completed that where preformed on wrong time but than gets done in another trip
            float taskRescheduled = 0;
            
            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Percentage of closed tasks in the range that are flagged ysnRescheduled. Over
                // the same range it adds up to 100 with FirstCallResolution when both find tasks.
                try
                {
                    // open connection
                    myConnection.Open();

                    // get number of task completed
                    SqlCommand numberTasksCommand = new SqlCommand(
                    "SELECT Count( distinct lngServiceTaskID) FROM  tblServiceTask "
                           + "WHERE dtmServiceTaskEndDate >= @startdate "
                           + "AND dtmServiceTaskEndDate <= @enddate "
                           + "AND ysnOpen = 0", myConnection);

                    numberTasksCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksCommand.Parameters["@enddate"].Value = endDate;

                    float numberTasks = Convert.ToSingle(numberTasksCommand.ExecuteScalar());

                    // get number of task completed but was not schedule for the first visit
                    SqlCommand numberTasksRescheduledCommand = new SqlCommand(
                    "SELECT Count( distinct lngServiceTaskID) FROM tblServiceTask "
                    + "WHERE dtmServiceTaskEndDate >= @startdate "
                    + "AND dtmServiceTaskEndDate <= @enddate "
                    + "AND ysnOpen = 0 "
                    + "AND ysnRescheduled = 1", myConnection);

                    numberTasksRescheduledCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    numberTasksRescheduledCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    numberTasksRescheduledCommand.Parameters["@startdate"].Value = startDate;
                    numberTasksRescheduledCommand.Parameters["@enddate"].Value = endDate;

                    // percentage of task completed that were rescheduled, none when no task was completed
                    if (numberTasks != 0)
                    {
                        // The rescheduled count is only queried when some task was closed. For
                        // example, 5 of 50 gives 10.
                        taskRescheduled = Convert.ToSingle(numberTasksRescheduledCommand.ExecuteScalar()) / numberTasks * 100;
                    }

                   
                    
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    myConnection.Close();
                }
            }
            return taskRescheduled;
        }

        /// <summary>
        /// The total dollar value of parts used by technician during to date range
        /// This solution was not optimal due to the fact that it had to iterate through a large group of records
        /// PartsCostTechnicianVersion2 solves the lagging issue
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Return a dataset with technicians and the total dollar value of parts used</returns>
        public static DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable PartsCostTechnician
            (DateTime startDate, DateTime endDate)
        {
            // data set with technician name and total price of parts during date range
            DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable tblPartCostTechnician =
                        new DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable();
            
            // table to hold the part price for each task
            Dictionary<int, double> taskPartsPrice = new Dictionary<int, double>();

            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // Total parts cost per active provider, built from per-task costs held in a
                // dictionary. The open task reader keeps myConnection busy, so every inner query
                // opens its own connection.
                try
                {
                    // open connection
                    myConnection.Open();

                    // get parts price of for task completed that are in date range
                    SqlCommand taskCommand = new SqlCommand("SELECT lngServiceTaskID FROM tblServiceTask " +
                            "WHERE dtmServiceTaskEndDate >= @startdate " +
                            "AND dtmServiceTaskEndDate <= @enddate " +
                            "AND ysnOpen = 0", myConnection);

                    taskCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    taskCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    taskCommand.Parameters["@startdate"].Value = startDate;
                    taskCommand.Parameters["@enddate"].Value = endDate;

                    SqlDataReader taskReader = taskCommand.ExecuteReader();

                    // One extra connection is opened and closed for each closed task in the range.
                    while (taskReader.Read())
                    {
                        // create new sql connection to database
                        using (SqlConnection myPriceConnection = new SqlConnection(ClassConnectionString.connectionString))
                        {
                            try
                            {
                                
                                // open connection
                                myPriceConnection.Open();

                                // get current task id
                                int taskID = Convert.ToInt32(taskReader["lngServiceTaskID"]);

                                // command to get number of part time and prices
                                SqlCommand PartsPriceCommand = new SqlCommand("SELECT dblAvgCost, dblQuantity " +
                                        "FROM tblServiceTaskPartsUsed WHERE lngTaskID = @lngTaskID", myPriceConnection);

                                PartsPriceCommand.Parameters.Add("@lngTaskID", SqlDbType.Int);

                                PartsPriceCommand.Parameters["@lngTaskID"].Value = taskID;

                                SqlDataReader PartsPriceReader = PartsPriceCommand.ExecuteReader();

                                // holder for the parts price per task
                                double taskPriceHolder = 0;

                                // while has rows read
                                while (PartsPriceReader.Read())
                                {
                                    // calcualte part cost per part number in task
                                    decimal costPer = Convert.ToDecimal(PartsPriceReader["dblAvgCost"]);
                                    double quatity = Convert.ToDouble(PartsPriceReader["dblQuantity"]);
                                    // The cost of a row is average cost times quantity; for
                                    // example, 2.5 times 4 gives 10. All rows of a task are
                                    // summed.
                                    double totalCost = (double)costPer * quatity;

                                    // add total cost part to task holder
                                    taskPriceHolder = taskPriceHolder + totalCost;
                                }

                                // add task price to table of task prices
                                taskPartsPrice.Add(taskID, taskPriceHolder);
                            }

                            catch (Exception ex)
                            {
                            }
                            finally
                            {
                                // close connections
                                myPriceConnection.Close();
                            }
                        }
                    }

                    // get providers ids and names
                    using (SqlConnection myProviderConnection = new SqlConnection(ClassConnectionString.connectionString))
                    {
                        // The provider pass runs only after all task costs are collected, since it
                        // only looks them up.
                        try
                        {

                            // open connection
                            myProviderConnection.Open();

                            SqlCommand providerCommand = new SqlCommand("SELECT ProviderID, ProviderName " +
                            "FROM tblProviders WHERE Active = 1 ", myProviderConnection);

                            SqlDataReader providerReader = providerCommand.ExecuteReader();

                            // loop through providers
                            while (providerReader.Read())
                            {
                                // providerReader still holds myProviderConnection, so each
                                // provider's task query needs a fresh connection.
                                using (SqlConnection myTaskProviderConnection = new SqlConnection(ClassConnectionString.connectionString))
                                {
                                    try
                                    {
                                        // open connection
                                        myTaskProviderConnection.Open();

                                        // get tasks associated with provider
                                        SqlCommand taskProviderCommand = new SqlCommand("SELECT lngServiceTaskID " +
                                        "FROM tblServiceTaskTech WHERE strProviderID = @strProviderID", myTaskProviderConnection);

                                        taskProviderCommand.Parameters.Add("@strProviderID", SqlDbType.NVarChar);

                                        taskProviderCommand.Parameters["@strProviderID"].Value =
                                            providerReader["ProviderID"].ToString();

                                        // Returns all of a provider's tasks regardless of date or
                                        // status. The dictionary lookup below decides which ones
                                        // count.
                                        SqlDataReader taskProviderReader = taskProviderCommand.ExecuteReader();

                                        // loop through tasks that technican has completed
                                        // holder for the parts price per task
                                        double technicanTaskPriceHolder = 0;

                                        while (taskProviderReader.Read())
                                        {
                                            // get current task id
                                            try
                                            {
                                                int taskID = Convert.ToInt32(taskProviderReader["lngServiceTaskID"]);

                                                // Tasks outside the range or still open have no
                                                // entry, so the indexer throws and the empty catch
                                                // skips them.
                                                double taskPartPrice = taskPartsPrice[taskID];

                                                // A task worked by several technicians adds its full
                                                // cost to each of them.
                                                technicanTaskPriceHolder = technicanTaskPriceHolder + taskPartPrice;
                                            }
                                            catch { }
                                        }

                                        // Every active provider gets a row, with 0 when none of
                                        // its tasks was priced.
                                        DataSetDashboardPartCostTechnician.tblPartCostTechnicianRow technicanPartCostRecord =
                                           tblPartCostTechnician.NewtblPartCostTechnicianRow();

                                        technicanPartCostRecord.Technician = providerReader["ProviderName"].ToString();
                                        technicanPartCostRecord.PartCost = technicanTaskPriceHolder;

                                        tblPartCostTechnician.Rows.Add(technicanPartCostRecord);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    finally
                                    {
                                        // close connections
                                        myTaskProviderConnection.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        finally
                        {
                            // close connections
                            myProviderConnection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // close connections
                    myConnection.Close();
                }
            }
            return tblPartCostTechnician;
        }

        /// <summary>
        /// The total dollar value of parts used by technician during to date range
        /// This version is more complex in the return query but much quicker
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Return a dataset with technicians and the total dollar value of parts used</returns>
        public static DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable PartsCostTechnicianVersion2
            (DateTime startDate, DateTime endDate)
        {
            // data set with technician name and total price of parts during date range
            DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable tblPartCostTechnician =
                        new DataSetDashboardPartCostTechnician.tblPartCostTechnicianDataTable();

            // table to hold the part price for each task
            Dictionary<int, double> taskPartsPrice = new Dictionary<int, double>();

            // new instance of connetion string to database
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                // The same result in one query. The left joins keep active providers that have no
                // tasks, and their null sum is written as 0.
                try
                {
                    // open connection
                    myConnection.Open();                   

                    // Rows are grouped by ProviderName, so two active providers with the same name
                    // share one row. A task with several technicians counts fully for each.
                    SqlCommand PartsPriceCommand = new SqlCommand(" SELECT p.ProviderName, Sum(c.TaskCost) as TaskCost " +
 " FROM tblProviders p left join tblServiceTaskTech tt on p.ProviderID = tt.strProviderID left join " +
 " (SELECT stk.lngTaskID, Sum(dblAvgCost * dblQuantity) as TaskCost FROM tblServiceTaskPartsUsed stk left join tblServiceTask tk on stk.lngTaskID = tk.lngServiceTaskID where " +
 " tk.dtmServiceTaskEndDate >= @startdate and tk.dtmServiceTaskEndDate <= @enddate group by lngTaskID) c " +
 " on tt.lngServiceTaskID = c.lngTaskID " +
 " WHERE p.Active = 1  "+
 " group by p.ProviderName " , myConnection);

                    PartsPriceCommand.Parameters.Add("@startdate", SqlDbType.DateTime);
                    PartsPriceCommand.Parameters.Add("@enddate", SqlDbType.DateTime);

                    PartsPriceCommand.Parameters["@startdate"].Value = startDate;
                    PartsPriceCommand.Parameters["@enddate"].Value = endDate;

                    SqlDataReader PartsPriceReader = PartsPriceCommand.ExecuteReader();

                    while (PartsPriceReader.Read())
                    {
                        DataSetDashboardPartCostTechnician.tblPartCostTechnicianRow technicanPartCostRecord =
                                tblPartCostTechnician.NewtblPartCostTechnicianRow();

                        technicanPartCostRecord.Technician = PartsPriceReader["ProviderName"].ToString();

                        // TaskCost is DBNull when none of the provider's tasks has priced parts
                        // ending in the range.
                        if (PartsPriceReader["TaskCost"] != DBNull.Value)
                        {
                            technicanPartCostRecord.PartCost = Convert.ToDouble(PartsPriceReader["TaskCost"]);
                        }
                        else
                        {
                            technicanPartCostRecord.PartCost = 0;
                        }

                       
                        tblPartCostTechnician.Rows.Add(technicanPartCostRecord);
                    }
                }
                catch (Exception ex)
                {
                   
                }
            }

            return tblPartCostTechnician;
        }

        /// <summary>
        /// Get a table of providers with the providers id and name
        /// </summary>
        /// <returns>Return a dictionary with the provider id and provider name</returns>
        public static Dictionary<string,string> GetTechnicians()
        {
            // return table of providers
            Dictionary<string,string> technicianList = new Dictionary<string,string>();
            
            // Active providers, keyed by ProviderID with ProviderName as the value.
            using (SqlConnection myConnection = new SqlConnection(ClassConnectionString.connectionString))
            {
                try
                {
                    myConnection.Open();
                       
                    SqlCommand techCommand = new SqlCommand("select ProviderID, ProviderName from tblProviders where Active = 1", myConnection);

                    SqlDataReader techReader = techCommand.ExecuteReader();
                   
                    while (techReader.Read())
                    {
                        // add providers and there id to dictionary
                        try
                        {
                            // Add throws on a repeated ProviderID. The catch keeps the first name
                            // and continues.
                            technicianList.Add(techReader["ProviderID"].ToString(), techReader["ProviderName"].ToString());
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    
                }
                finally
                {
                    myConnection.Close();
                }
            }
            return technicianList;
        }
    }
}
