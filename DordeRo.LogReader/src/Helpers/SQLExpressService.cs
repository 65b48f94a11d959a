/*
 * Reads trading log rows from a local SQL Server database where each day has its own table named
 * SymbolExecutions_ followed by the date as yyyyMMdd. The constructor loads connection settings
 * and opens one SqlConnection, and every query method reuses it. GetLogDays lists the days by
 * parsing table names, and GetStrategies, GetSymbols and GetLogs rebuild the same table name from
 * a chosen date to fill filters and fetch rows. Query failures are caught inside each method, so
 * callers get an empty list instead of an exception.
 */
using DordeRo.Domain.Helpers;
using static DordeRo.Domain.Helpers.SQLService;
using DordeRo.LogReader.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DordeRo.LogReader.Helpers;

public class SQLExpressService
{
    SQLSettings settings;
    public LogMessenger Log { get; set; }

    private SqlConnection connection = new SqlConnection();

    public SQLExpressService(LogMessenger log)
    {
        try
        {
            this.Log = log;

            settings = new SQLSettings()
            {
                ConnectionString = $"Data Source={Environment.MachineName};Initial Catalog=DordeRo;Integrated Security=True;Connect Timeout=30;Encrypt=False;TrustServerCertificate=False;ApplicationIntent=ReadWrite;MultiSubnetFailover=False;MultipleActiveResultSets=true",
                ConnectionStringCreate = "Server=localhost;Database=master;Trusted_Connection=True;"
            };
            // The object returned for the "sql" key replaces the one built above, and its
            // ConnectionString is what the connection below uses.
            settings = SettingsService.LoadSettingsConfig<SQLSettings>("sql", settings);

            connection = new SqlConnection()
            {
                ConnectionString = settings.ConnectionString
            };
            // The connection stays open for the object's lifetime and is shared by every query
            // method.
            connection.Open();
        }
        catch (Exception e)
        {
            // On any setup failure the full exception is shown and shutdown is requested, but the
            // constructor still returns, possibly with a closed connection.
            System.Windows.MessageBox.Show(e.ToString(), "There has been a problem establishing SQL connection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            System.Windows.Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Returns one date per table whose lowercase name contains "symbolexecutions", or an empty
    /// list if the query fails.
    /// </summary>
    public List<DateTime> GetLogDays()
    {
        List<DateTime> dates = new List<DateTime>();
        String sql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (lower(TABLE_NAME) LIKE '%symbolexecutions%');";
        SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        DataTable dt = new DataTable();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(command);
            sda.Fill(dt);
        }
        catch (SqlException sqlex)
        {
            Log.AppendError(sqlex.Message);
            Log.AppendError(sql);
        }
        catch (Exception ex)
        {
            Log.AppendError(ex.Message);
            Log.AppendError(sql);
        }

        if (dt.Rows.Count > 0)
            foreach (DataRow row in dt.Rows)
                dates.Add(DateTime.ParseExact(row["TABLE_NAME"].ToString().Split('_')[1], "yyyyMMdd", null).Date);

        return dates;
    }


    /// <summary>
    /// Builds the table name the same way GetLogDays parses it, so a date from that list maps back
    /// to its table.
    /// </summary>
    public List<string> GetStrategies(DateTime date)
    {
        String table = "SymbolExecutions_" + date.ToString("yyyyMMdd");

        List<string> strategies = new List<string>();
        String sql = "SELECT DISTINCT Strategy FROM " + table + ";";
        SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        DataTable dt = new DataTable();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(command);
            sda.Fill(dt);
        }
        catch (SqlException sqlex)
        {
            Log.AppendError(sqlex.Message);
            Log.AppendError(sql);
        }
        catch (Exception ex)
        {
            Log.AppendError(ex.Message);
            Log.AppendError(sql);
        }

        if (dt.Rows.Count > 0)
            foreach (DataRow row in dt.Rows)
                strategies.Add(row[0].ToString()!);

        return strategies;
    }


    /// <summary>
    /// Works like GetStrategies but collects the distinct Symbol values for the day.
    /// </summary>
    public List<string> GetSymbols(DateTime date)
    {
        String table = "SymbolExecutions_" + date.ToString("yyyyMMdd");

        List<string> symbols = new List<string>();
        String sql = "SELECT DISTINCT Symbol FROM " + table + ";";
        SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        DataTable dt = new DataTable();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(command);
            sda.Fill(dt);
        }
        catch (SqlException sqlex)
        {
            Log.AppendError(sqlex.Message);
            Log.AppendError(sql);
        }
        catch (Exception ex)
        {
            Log.AppendError(ex.Message);
            Log.AppendError(sql);
        }

        if (dt.Rows.Count > 0)
            foreach (DataRow row in dt.Rows)
                symbols.Add(row[0].ToString()!);

        return symbols;
    }

    /// <summary>
    /// Returns the day's rows for one symbol and strategy between the two times, sorted oldest
    /// first.
    /// </summary>
    public List<LogEntry> GetLogs(String symbol, String strategy, DateTime date, TimeSpan hourFrom, TimeSpan hourTo)
    {
        List<LogEntry> logs = new List<LogEntry>();
        String table = "SymbolExecutions_" + date.ToString("yyyyMMdd");
        // Invariant culture keeps the text independent of the machine's locale; for example
        // hourFrom 09:30 and hourTo 16:00 give bounds ending "09:30:00" and "16:00:00", both
        // inclusive.
        String from = (date + hourFrom).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        String to = (date + hourTo).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        String sql = $@"SELECT * FROM {table}
                            WHERE Symbol = @symbol
                            AND Strategy = @strategy
                            AND Date >= '{from}'
                            AND Date <= '{to}'";
        SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        // A null symbol or strategy is sent as an empty string, so it matches only rows whose
        // value is empty.
        command.Parameters.AddWithValue("@symbol", symbol ?? string.Empty);
        command.Parameters.AddWithValue("@strategy", strategy ?? string.Empty);
        DataTable dt = new DataTable();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(command);
            sda.Fill(dt);
        }
        catch (SqlException)
        {

        }
        catch (Exception)
        {

        }
        if (dt.Rows.Count > 0)
        {
            foreach (DataRow row in dt.Rows)
            {
                var log = new LogEntry();
                log.Symbol = row["Symbol"].ToString()!;
                // The cell text must match this format exactly, including milliseconds, or
                // ParseExact throws.
                log.Timestamp = DateTime.ParseExact(row["Date"].ToString()!, "yyyy-MM-dd HH:mm:ss.fff", null);
                log.Strategy = row["Strategy"].ToString()!;
                log.Message = row["Message"].ToString()!;
                logs.Add(log);
            }
            // List.Sort is not stable, so rows with equal timestamps may not keep their query
            // order.
            logs.Sort((x, y) => DateTime.Compare(x.Timestamp, y.Timestamp));
        }

        return logs;
    }


    /// <summary>
    /// Returns the affected row count, or -1 if execution throws.
    /// </summary>
    private int ExecNonQuery(string sql)
    {
        int result = -1;
        SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        try
        {
            result = command.ExecuteNonQuery();
        }
        catch (SqlException sqlex)
        {
            // Dispatcher.Invoke runs the logging synchronously on the UI thread, so this method
            // can be called from another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Log.AppendError(sqlex.Message);
                Log.AppendError(sql);
            });
        }
        catch (Exception ex)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Log.AppendError(ex.Message);
            });
        }
        return result;
    }
}
