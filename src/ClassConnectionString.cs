/*
 * Holds the shared SQL Server connection string the dashboard queries open connections with.
 */
namespace ClassLibraryMSDasboard
{
    public class ClassConnectionString
    {
        // database connection string
        public static string connectionString = @"Data Source=SQLDEV\SQLEXPRESS;Initial Catalog=msbe_cleanSQL;User ID=sa;Password=YOUR_PASSWORD";
    }
}
