/*
 * Stores a trading program's data in a local SQL Server database. It creates and upgrades the
 * schema, saves portfolios, instruments, investors and their transactions, records trade entries,
 * changes and closes, and keeps price bars and daily symbol-execution logs in per-name tables. The
 * constructor creates the database through master, opens one shared connection and runs
 * SetupDatabase. Most later methods run on that connection and log failures to LogMessenger
 * instead of throwing, while bulk writers open their own connection and transaction. An open trade
 * is the newest TradeHistory entry row whose Closed is null; price tables are named from
 * timeframe, cleaned symbol and currency.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using JackLeitch.RateGate;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Nearly every member reads through the single connection field, so they all depend on the
    /// constructor having opened it. If opening fails, the constructor shows the error and asks the
    /// WPF application to shut down rather than throwing. Schema definitions live next to the
    /// methods that use them; changing a CREATE TABLE script here also changes what
    /// TryAddNewColumns adds to existing databases.
    /// </summary>
    public class SQLService
    {
        /// <summary>
        /// Filled by SettingsService under the key "sql", with the constructor's defaults as the
        /// fallback object. ConnectionString is used for every normal query and for the bulk-copy
        /// connections. ConnectionStringCreate is used only by TryCreateDB.
        /// </summary>
        public class SQLSettings
        {
            /// <summary>
            /// Used by the shared connection and also read again by LogSymbolExecution and
            /// StoreHistoricalData, which each open a separate connection with it for their
            /// transactions.
            /// </summary>
            public string ConnectionString { get; set; }
            /// <summary>
            /// Must name a database that exists before DordeRo does, because TryCreateDB opens it
            /// to run CREATE DATABASE.
            /// </summary>
            public string ConnectionStringCreate { get; set; }
        }
        /// <summary>
        /// Holds the merged settings after the constructor runs; the bulk-copy methods read
        /// ConnectionString from it at call time, so it must stay populated for the object's
        /// lifetime.
        /// </summary>
        SQLSettings settings;

        LogMessenger LogMessenger { get; set; }

        /// <summary>
        /// Starts as an unopened connection and is replaced in the constructor by one built from
        /// settings.ConnectionString. Every query helper calls connection.CreateCommand on it, so a
        /// failed open leaves those helpers logging errors on each call.
        /// </summary>
        SqlConnection connection = new SqlConnection();

        /// <summary>
        /// Target schema version. SetupDatabase compares the number stored in the Version table
        /// with this and runs UpgradeDBToVersion for each step in between. Adding a schema change
        /// to existing columns means raising this value and adding a matching case to
        /// UpgradeDBToVersion.
        /// </summary>
        int DBVersion = 4;

        /// <summary>
        /// Built in the constructor and exposed publicly; the class itself does not wait on it in
        /// the code shown.
        /// </summary>
        public RateGate RateGate { get; set; }

        public SQLService(LogMessenger LogMessenger)
        {
            this.LogMessenger = LogMessenger;

            // Defaults are used only when the "sql" settings file gives none. The main string
            // opens the DordeRo database on this machine with MultipleActiveResultSets on, so the
            // one shared connection can serve more than one open reader. The second string points
            // at master, because DordeRo may not exist yet.
            settings = new SQLSettings() { ConnectionString = "Data Source=" + Environment.MachineName + ";Initial Catalog=DordeRo;Integrated Security=True;Connect Timeout=30;Encrypt=False;TrustServerCertificate=False;ApplicationIntent=ReadWrite;MultiSubnetFailover=False;MultipleActiveResultSets=true", ConnectionStringCreate = @"Server=localhost;Database=master;Trusted_Connection=True;" };

            settings = SettingsService.LoadSettingsConfig<SQLSettings>("sql", settings);

            // Allows up to 20 passes per one-second window.
            RateGate = new RateGate(20, TimeSpan.FromSeconds(1));

            // The order is required. The DordeRo database has to exist before a connection naming
            // it as Initial Catalog can open, and the connection must be open before SetupDatabase
            // calls TableExists and ExecNonQuery on it.
            try
            {
                TryCreateDB();
                connection = new SqlConnection() { ConnectionString = settings.ConnectionString };
                connection.Open();

                SetupDatabase();
            }
            catch (Exception ex)
            {
                // Any failure in creation, opening or setup ends here. The full exception text is
                // shown and a shutdown is requested instead of rethrowing, so no exception leaves
                // the constructor.
                MessageBox.Show(ex.ToString(), "There has been a problem establishing SQL connection", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Creates any missing tables first, in the order trade history, portfolios, investors,
        /// then today's symbol log, and only then deals with the Version table. On a database with
        /// no Version table, the current number is written and no upgrade step runs. On an existing
        /// database, old logs are trimmed first, the stored version is read, and every step between
        /// it and the target is applied before the new number is stored.
        /// </summary>
        void SetupDatabase()
        {
            TryCreateTradeHistoryTables();
            TryCreatePortfolioTables();
            TryCreateInvestorTables();
            TryCreateSymbolLogTable();

            if (!TableExists("Version"))
            {
                // With no Version table, the schema is stamped with the current target version and
                // UpgradeDBToVersion is skipped entirely.
                ExecNonQuery("create table Version (Version int)");
                ExecNonQuery(string.Format("insert into Version (Version) values ({0})", DBVersion));
            }
            else
            {
                // Trimming old symbol logs is done only on an existing database, because a fresh
                // one has no old log tables to measure.
                TryDropOldLogs();

                // This local shadows the field: it holds the stored version, while this.DBVersion
                // is the target. It stays 0 when the Version table has no row, so all steps from 1
                // up to the target then run.
                int DBVersion = 0;

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "select top 1 * from Version";

                    DataTable table = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);

                    if (table.Rows.Count > 0)
                    {
                        DBVersion = int.Parse(table.Rows[0]["Version"].ToString());
                    }
                }

                if(DBVersion != this.DBVersion)
                {
                    // Walks the steps one at a time. For example, a stored 2 and a target of 4
                    // call UpgradeDBToVersion(3) and then UpgradeDBToVersion(4). When the stored
                    // number is higher than the target, the loop runs zero times but the row is
                    // still rewritten with the target.
                    for(int i = DBVersion + 1; i <= this.DBVersion; i++)
                    {
                        UpgradeDBToVersion(i);
                    }

                    // Deleting before inserting keeps exactly one row, which is the row the select
                    // top 1 reads on the next start.
                    ExecNonQuery("delete from Version");
                    ExecNonQuery(string.Format("insert into Version (Version) values ({0})", this.DBVersion));
                }
            }
        }

        /// <summary>
        /// Applies one numbered schema step by widening columns with ALTER COLUMN. Each statement
        /// goes through ExecNonQuery, which logs and swallows errors, so a failed step does not
        /// stop SetupDatabase from recording the new version number afterwards.
        /// </summary>
        void UpgradeDBToVersion(int version)
        {
            string query = string.Empty;
            switch(version)
            {
                // Version 1 is the baseline schema, so it needs no change.
                case 1:
                    break;
                case 2:
                    // The Account column is widened to 256 characters on tables created with a
                    // narrower definition; new tables already use this width.
                    query = "alter table TradeHistory alter column Account nvarchar(256)";
                    ExecNonQuery(query);
                    break;
                case 3:
                    query = "alter table ExecutionResult alter column Account nvarchar(256)";
                    ExecNonQuery(query);
                    break;
                case 4:
                    // Moves the order-list columns of both tables to nvarchar(max). These columns
                    // hold comma-joined id:price:volume entries built in LogTrade and UpdateTrade,
                    // whose length grows with the number of orders.
                    query = "alter table ExecutionResult alter column TargetPrices nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table ExecutionResult alter column StopPrices nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column Id nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column StopPrices nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column TargetPrices nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column InitialStops nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column InitialTargets nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column FilledStopsTargets nvarchar(max)";
                    ExecNonQuery(query);
                    query = "alter table TradeHistory alter column Note nvarchar(max)";
                    ExecNonQuery(query);
                    break;
            }
        }

        #region DB SETUP
        /// <summary>
        /// Connects to master with its own connection and creates DordeRo only if no database of
        /// that name exists, so repeated startups are harmless.
        /// </summary>
        public void TryCreateDB()
        {
            SqlConnection conn = new SqlConnection() { ConnectionString = settings.ConnectionStringCreate };
            conn.Open();

            using (SqlCommand command = conn.CreateCommand())
            {
                command.CommandText =
                    @"IF NOT EXISTS 
                                    (
                                        SELECT name FROM master.dbo.sysdatabases
                                        WHERE name = N'DordeRo'
                                    )
                                CREATE DATABASE[DordeRo]";

                // The IF NOT EXISTS check makes repeated starts harmless; an exception here leaves
                // the method and is caught by the constructor.
                command.ExecuteNonQuery();
            }

            conn.Close();
        }

        /// <summary>
        /// Creates one log table per local calendar day, named SymbolExecutions_ followed by the
        /// eight-digit year, month and day. It is called at startup and again by LogSymbolExecution
        /// when a write cannot reach today's table. The bulk copy there uses no column mappings, so
        /// columns are matched by position; the order of Date, Symbol, Strategy and Message must
        /// match the DataTable built from SymbolLogEntry.
        /// </summary>
        void TryCreateSymbolLogTable()
        {
            string tableName = "SymbolExecutions_" + DateTime.Now.ToString("yyyyMMdd");

            string sql = @"create table " + tableName + @"(
                    Date nvarchar(64), 
                    Symbol nvarchar(62),
                    Strategy nvarchar(64),
                    Message text)";

            if (!TableExists(tableName))
            {
                ExecNonQuery(sql);
            }
        }

        /// <summary>
        /// Returns the database's allocated size in megabytes. It sums total_pages across all
        /// partitions, multiplies by the 8 KB page size and divides by 1024, using integer
        /// arithmetic in SQL. For example, 6,553,600 pages give 6,553,600 * 8 / 1024 = 51,200,
        /// exactly the limit in TryDropOldLogs. On a query error or an empty result it returns 0,
        /// which makes TryDropOldLogs drop nothing.
        /// </summary>
        double GetDatabaseSize()
        {
            double result = 0;
            var strSql = @"SELECT
                                SUM(a.total_pages) * 8/1024 AS [Size]
                                FROM
                                sys.partitions p join sys.allocation_units a 
                                  on p.partition_id = a.container_id 
                                left join sys.internal_tables it 
                                  on p.object_id = it.object_id";

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = strSql;

                DataTable table = new DataTable();
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(strSql);
                }

                if (table.Rows.Count > 0)
                {
                    result = double.Parse(table.Rows[0]["Size"].ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Lists every table whose name starts with SymbolExecutions. The query has no ORDER BY,
        /// and TryDropOldLogs takes the names in the order they come back, treating the first as
        /// the oldest. On an error the error is logged and the list is empty.
        /// </summary>
        List<string> GetSymbolExecutionTables()
        {
            List<string> results = new List<string>();

            var strSql = "SELECT name from sys.tables where name like 'SymbolExecutions%'";

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = strSql;

                DataTable table = new DataTable();
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(strSql);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        results.Add(row["name"].ToString());
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Drops whole daily log tables, first name in the list first, while the database is larger
        /// than the limit. After each drop the size is measured again. For example, at 52,000 MB,
        /// dropping a 900 MB table leaves 51,100 MB, which is under 51,200, so the loop ends. The
        /// loop also stops when the list is empty.
        /// </summary>
        public void TryDropOldLogs()
        {
            //our limit is 50GB
            double dbLimitSize = 51200;

            double currentSize = GetDatabaseSize();
            List<string> tables = GetSymbolExecutionTables();
            while (currentSize > dbLimitSize)
            {
                // Today's table is never dropped. Because only the first remaining name is
                // examined, reaching today's table stops the loop even if the size is still over
                // the limit.
                if (tables.Count > 0 && tables[0] != ("SymbolExecutions_" + DateTime.Now.ToString("yyyyMMdd")))
                {
                    //drop oldest table
                    ExecNonQuery("DROP TABLE " + QuoteName(tables[0]));
                    // The list is kept in step with the drops so the next pass looks at the
                    // following table instead of the one just removed.
                    tables.RemoveAt(0);
                    currentSize = GetDatabaseSize();
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Counts rows in information_schema.tables with the given name, passed as a parameter, and
        /// returns true for one or more. Any schema counts as a match. On any exception the error
        /// is logged and false is returned, so callers then try CREATE TABLE, and ExecNonQuery logs
        /// that failure too.
        /// </summary>
        bool TableExists(string tableName)
        {
            string strSql = @"SELECT COUNT(*) FROM information_schema.tables WHERE table_name = @TableName";

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = strSql;
                command.Parameters.Add(TextParameter("@TableName", tableName));

                try
                {
                    int count = Convert.ToInt32(command.ExecuteScalar());
                    return count > 0;

                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(strSql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(strSql);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the symbol with every space and dot removed; for example, "AB.C D" becomes
        /// "ABCD". A null symbol throws on Contains. Every Historical table name is built through
        /// this method, except the rename in UpdateInstrument, so that writers and readers produce
        /// the same name.
        /// </summary>
        public string SymbolContainsSpaceOrDot(string symbol)
        {
            if(symbol.Contains(" "))
            {
                symbol = symbol.Replace(" ", string.Empty);
            }

            if (symbol.Contains("."))
            {
                symbol = symbol.Replace(".", string.Empty);
            }

            return symbol;
        }

        /// <summary>
        /// Creates the price table for one symbol, currency and timeframe. For example, tf "D",
        /// symbol "AB.C" and currency "USD" give HistoricalDABCUSD. The key (Date, Exchange,
        /// Currency) has IGNORE_DUP_KEY on, so a bulk insert that repeats bars already stored drops
        /// those rows with a warning instead of failing the batch. Date is text in "yyyy-MM-dd
        /// HH-mm-ss" form, whose fixed-width, largest-unit-first layout makes text order match time
        /// order for ORDER BY.
        /// </summary>
        public void TryCreateHistoricalTable(string symbol, string currency, string tf)
        {
            symbol = SymbolContainsSpaceOrDot(symbol);

            string tableName = "Historical" + tf + symbol + currency;
            if (!TableExists(tableName))
            {
                string sql = 
                @"create table " + QuoteName(tableName) + @"(
                Symbol nvarchar(256) not null, 
                Exchange nvarchar(32) not null, 
                Currency nvarchar(32) not null, 
                Date nvarchar(128),
                O float,
                H float,
                L float,
                C float,
                Volume float,
                Timeframe nvarchar(32),
                PRIMARY KEY (Date,Exchange,Currency) WITH (IGNORE_DUP_KEY = ON))";
                ExecNonQuery(sql);
            }
        }

        /// <summary>
        /// Creates the catalog tables in dependency order. Portfolios and Instruments must exist
        /// before PortfolioInstruments and InstrumentDataLists, whose foreign keys reference them.
        /// Only the Instruments definition is also passed to TryAddNewColumns, so new columns added
        /// to that script reach existing databases; changes to the other three scripts affect only
        /// fresh databases.
        /// </summary>
        void TryCreatePortfolioTables()
        {
            #region Portfolios
            string sql;
            if (!TableExists("Portfolios"))
            {
                sql = @"CREATE TABLE Portfolios
                    (
                        Id int primary key identity,
                        PortfolioName nvarchar(256),
	                    Broker nvarchar(256),
                        IsBacktester bit
                    )";

                ExecNonQuery(sql);
            }
            #endregion

            #region Instruments
            // Built before the existence check because it serves both branches: create the table,
            // or add any of its columns the existing table lacks.
            sql = @"CREATE TABLE Instruments
                    (
	                    Id int primary key identity,
	                    Symbol nvarchar(256),
	                    Broker nvarchar(256),
	                    LotSize float,
                        LotDecimals int,
                        Type nvarchar(256),
                        Exchange nvarchar(256),
                        Currency nvarchar(256),
                        MaxBuyLeverage int,
                        MaxSellLeverage int,
                        KrakenWSSymbol nvarchar(64),
                        Leverage int,
                        MainTimeframe nvarchar(256),
                        FullLotSize int,
                        PointSize float,
                        PricePerPoint float,
                        IsDataSet bit
                    )";

            if (!TableExists("Instruments"))
            {
                ExecNonQuery(sql);
            }
            else
            {
                TryAddNewColumns(sql);
            }
            #endregion

            #region PortfolioInstruments
            if (!TableExists("PortfolioInstruments"))
            {
                // The composite primary key prevents the same instrument from being linked to a
                // portfolio twice; AddInstrumentToPortfolio also checks before inserting.
                sql = @"CREATE TABLE PortfolioInstruments
                    (
                    	PortfolioId int not null foreign key references Portfolios(Id),
                    	InstrumentId int not null foreign key references Instruments(Id),
                    	CONSTRAINT PK_PortfolioInstruments PRIMARY KEY CLUSTERED (PortfolioId, InstrumentId)
                    )";

                ExecNonQuery(sql);
            }
            #endregion 

            #region InstrumentDataList
            if(!TableExists("InstrumentDataLists"))
            {
                // Each row records one timeframe and currency held for a data-set instrument.
                // GetInstrumentDataLists reads these rows to rebuild the instrument's OHLC lists
                // from the matching Historical tables.
                sql = @"CREATE TABLE InstrumentDataLists
                    (
                        InstrumentId int not null foreign key references Instruments(Id),
                    	Timeframe nvarchar(256),
                        Currency nvarchar(256),
                    	CONSTRAINT PK_InstrumentDataLists PRIMARY KEY CLUSTERED (InstrumentId, Timeframe, Currency)
                    )";

                ExecNonQuery(sql);
            }
            #endregion
        }

        /// <summary>
        /// Inserts a portfolio only if none with the same name and broker exists, so calling it
        /// twice leaves one row. The broker is written as the enum's text, and IsBacktester is
        /// written as 1 or 0.
        /// </summary>
        public void AddPortfolio(Portfolio portfolio)
        {
            string isbacktester = portfolio.PortfolioBacktester ? "1" : "0";

            string sql = $@"IF NOT EXISTS (SELECT PortfolioName from Portfolios WHERE PortfolioName = @PortfolioName AND Broker = '{portfolio.Broker}')
                            INSERT INTO Portfolios (PortfolioName, Broker, IsBacktester) 
                            VALUES (@PortfolioName, '{portfolio.Broker}', {isbacktester})";

            ExecNonQuery(sql, TextParameter("@PortfolioName", portfolio.Name));
        }

        /// <summary>
        /// Registers a file-backed data set: the instrument row is written with IsDataSet true and
        /// Broker 'File', and the Leverage column takes MaxBuyLeverage. Symbol and currency are the
        /// identity, so an existing pair is not inserted again. Then, for each data list, its bars
        /// are stored and a row linking the instrument to that timeframe and currency is added.
        /// </summary>
        public void AddInstrument(Instrument instrument)
        {
            string sql = $@"IF NOT EXISTS (Select * from Instruments where Symbol = @Symbol and Currency = @Currency)
                            INSERT INTO Instruments (Symbol, MainTimeframe, FullLotSize, PointSize, PricePerPoint, Currency, Leverage, IsDataSet, Broker) 
                            VALUES (@Symbol, '{instrument.MainTimeframe.ToString()}', {instrument.FullLotSize}, {instrument.PointSize}, {instrument.PricePerPoint}, @Currency, '{instrument.MaxBuyLeverage}', 'true', 'File')";

            ExecNonQuery(sql, TextParameter("@Symbol", instrument.Symbol), TextParameter("@Currency", instrument.BaseCurrency.ToString()));


            if (instrument.DataLists.Count > 0)
            {
                foreach(OHLCDataList dataList in instrument.DataLists)
                {
                    //We store the backtesting entries in our database in order to backtest
                    StoreHistoricalData(dataList.Data, instrument.Symbol, dataList.Timeframe.ToString(), "Backtester", instrument.BaseCurrency.ToString());

                    //add instrument to InstrumentDataLists
                    sql = @"Declare @InstrumentId int
                             Select @InstrumentId = Id from Instruments where Symbol = @Symbol and Currency = @Currency
                             Insert into InstrumentDataLists values (@InstrumentId, '" + dataList.Timeframe.ToString() + "', @Currency)";

                    ExecNonQuery(sql, TextParameter("@Symbol", instrument.Symbol), TextParameter("@Currency", instrument.BaseCurrency.ToString()));
                }
            }
        }

        /// <summary>
        /// Matches the old name and broker. PortfolioInstruments refers to portfolios by Id, so the
        /// instrument links survive the rename.
        /// </summary>
        public void RenamePortfolio(string newName, Portfolio portfolio)
        {
            string sql = $@"update Portfolios set PortfolioName = @NewName where PortfolioName = @PortfolioName and Broker = '{portfolio.Broker}'";
            ExecNonQuery(sql, TextParameter("@NewName", newName), TextParameter("@PortfolioName", portfolio.Name));
        }

        /// <summary>
        /// Updates the instrument row found by DatabaseId; a DatabaseId that matches no row updates
        /// nothing. When oldName is given, the Historical table for MainTimeframe is renamed to
        /// follow the new symbol; tables for other timeframes keep their names.
        /// </summary>
        public void UpdateInstrument(Instrument instrument, string oldName = null)
        {
            string sql = $@"update Instruments set Symbol = @Symbol, 
                                                PricePerPoint = '{instrument.PricePerPoint}',
                                                PointSize = '{instrument.PointSize}',
                                                FullLotSize = '{instrument.FullLotSize}',
                                                Leverage = '{instrument.MaxBuyLeverage}'
                                             where Id = '{instrument.DatabaseId}'";

            ExecNonQuery(sql, TextParameter("@Symbol", instrument.Symbol));

            //rename table for historical data
            if(oldName != null)
            {
                string newName = "Historical" + instrument.MainTimeframe.ToString() + instrument.Symbol + instrument.BaseCurrency.ToString();
                string oldTableName = "Historical" + instrument.MainTimeframe.ToString() + oldName + instrument.BaseCurrency.ToString();

                // sp_rename takes the table names as ordinary parameters, so no bracket quoting is
                // needed here.
                sql = @"EXEC sp_rename @OldTableName, @NewTableName";

                ExecNonQuery(sql, TextParameter("@OldTableName", oldTableName), TextParameter("@NewTableName", newName));
            }
        }

        /// <summary>
        /// Finds an instrument by matching symbol, currency and all four numeric fields, and
        /// returns the first Id. It returns 0 when nothing matches or the query fails; 0 cannot be
        /// a real Id because the identity column starts at 1.
        /// </summary>
        public int GetInstrumentId(Instrument instrument)
        {
            string sql = $@"SELECT Id FROM Instruments WHERE Symbol = @Symbol
                                                    AND PricePerPoint = '{instrument.PricePerPoint}' 
                                                    AND PointSize = '{instrument.PointSize}'
                                                    AND FullLotSize = '{instrument.FullLotSize}'
                                                    AND Leverage = '{instrument.MaxBuyLeverage}' 
                                                    AND Currency = @Currency";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@Symbol", instrument.Symbol));
                command.Parameters.Add(TextParameter("@Currency", instrument.BaseCurrency.ToString()));

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }
            }

            if (table.Rows.Count > 0)
            {
                return (int.Parse(table.Rows[0]["Id"].ToString()));
            }

            return 0;
        }

        /// <summary>
        /// Links an instrument to a portfolio in one batch, creating the portfolio if it is
        /// missing. Backtester portfolios are found by name and the IsBacktester flag, and their
        /// instrument must already exist as a data set, as added by AddInstrument. Other portfolios
        /// are found by name and broker, and a missing instrument is inserted from the
        /// ContractInformation values. Both branches insert the link only if it is not already
        /// there.
        /// </summary>
        public void AddInstrumentToPortfolio(Portfolio portfolio, Instrument instrument)
        {
            if (portfolio.PortfolioBacktester)
            {
                // Inside this interpolated string, {1} is the C# expression 1, so a newly created
                // backtester portfolio gets IsBacktester '1' and Broker 'File'. If no data-set
                // instrument has this symbol, @InstrumentId stays null and the link insert fails
                // on the not-null column; ExecNonQuery logs that failure.
                string sql = $@"Declare @PortfolioId int
                            Declare @InstrumentId int

                            Select @PortfolioId = Id from Portfolios where PortfolioName = @PortfolioName AND IsBacktester = 'true'

                            If (@PortfolioId is null)
                            Begin
                                INSERT INTO Portfolios (PortfolioName, Broker, IsBacktester) VALUES (@PortfolioName, 'File', '{1}')
                                Select @PortfolioId = SCOPE_IDENTITY()
                            End

                            Select @InstrumentId = Id from Instruments where Symbol = @Symbol and IsDataSet = 'true'

                            If not exists (Select top 1 * From dbo.PortfolioInstruments Where PortfolioId = @PortfolioId And InstrumentId = @InstrumentId)
                            Begin
                                Insert into PortfolioInstruments values (@PortfolioId, @InstrumentId)
                            End";

                ExecNonQuery(sql, TextParameter("@PortfolioName", portfolio.Name), TextParameter("@Symbol", instrument.Symbol));
            }
            else
            {
                // Here {0} becomes '0', marking the new portfolio as live. The SCOPE_IDENTITY
                // calls read back the Id just generated in this batch, so the link insert can use
                // a portfolio or instrument created a few statements earlier.
                string sql = $@"Declare @PortfolioId int
                            Declare @InstrumentId int

                            Select @PortfolioId = Id from Portfolios where PortfolioName = @PortfolioName AND Broker = '{portfolio.Broker}'

                            If (@PortfolioId is null)
                            Begin
                                INSERT INTO Portfolios (PortfolioName, Broker, IsBacktester) VALUES (@PortfolioName, '{portfolio.Broker}', '{0}')
                                Select @PortfolioId = SCOPE_IDENTITY()
                            End

                            Select @InstrumentId = Id from Instruments where Symbol = @Symbol and Broker = '{portfolio.Broker}'

                            If (@InstrumentId is null)
                            Begin
                                INSERT INTO Instruments (Symbol, LotSize, LotDecimals, Broker, Type, Exchange, Currency, MaxBuyLeverage, MaxSellLeverage, KrakenWSSymbol) 
                                    VALUES (@Symbol, {instrument.FullLotSize}, {instrument.LotDecimals}, 
                                            '{portfolio.Broker}', @ContractType,
                                            @Exchange, @Currency,
                                            {instrument.MaxBuyLeverage}, '{instrument.MaxSellLeverage}', @KrakenWSSymbol)
                            Select @InstrumentId = SCOPE_IDENTITY()
                            End

                            If not exists (Select top 1 * From dbo.PortfolioInstruments Where PortfolioId = @PortfolioId And InstrumentId = @InstrumentId)
                            Begin
                                Insert into PortfolioInstruments values (@PortfolioId, @InstrumentId)
                            End";

                // Contract details are passed as parameters; TextParameter turns a null into an
                // empty string, so a missing field is stored as empty text rather than NULL.
                ExecNonQuery(sql, TextParameter("@PortfolioName", portfolio.Name),
                    TextParameter("@Symbol", instrument.Symbol),
                    TextParameter("@ContractType", instrument.ContractInformation.Type),
                    TextParameter("@Exchange", instrument.ContractInformation.Exchange),
                    TextParameter("@Currency", instrument.ContractInformation.Currency),
                    TextParameter("@KrakenWSSymbol", instrument.KrakenWSSymbol));
            }
        }

        /// <summary>
        /// Rebuilds every stored portfolio. Initialize must run before GetPortfolioInstruments,
        /// because that query reads the portfolio's Name and Broker. The portfolio's id is set to
        /// its name. PortfolioBacktester is set last; the bit column's text "True" or "False" is
        /// what bool.Parse accepts.
        /// </summary>
        public List<Portfolio> GetPortfolios()
        {
            List<Portfolio> results = new List<Portfolio>();

            string sql = "select * from Portfolios";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // Backtester portfolios that AddInstrumentToPortfolio created hold the
                        // broker 'File', which is no BrokerIds name; they keep the default broker.
                        Enum.TryParse(row["Broker"].ToString(), out BrokerIds broker);
                        string name = row["PortfolioName"].ToString();
                        string id = row["PortfolioName"].ToString();
                        
                        //initialize
                        Portfolio portfolio = new Portfolio();
                        portfolio.Initialize(broker, name, id);

                        portfolio.Instruments = GetPortfolioInstruments(portfolio);

                        portfolio.PortfolioBacktester = bool.Parse(row["IsBacktester"].ToString());


                        results.Add(portfolio);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Loads only data-set instruments, with a null Leverage read as 1. Each row also loads its
        /// full price history through GetInstrumentDataLists. The parses in the loop sit outside
        /// the try block, so a row with an unknown timeframe or currency name throws out of the
        /// method.
        /// </summary>
        public List<Instrument> GetInstruments()
        {
            List<Instrument> results = new List<Instrument>();
            string sql = "SELECT Symbol, MainTimeframe, FullLotSize, ISNULL(Leverage, 1) AS Leverage, Currency, PointSize, PricePerPoint, Id FROM Instruments WHERE IsDataSet = 'true'";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string symbol = row["Symbol"].ToString();
                        Timeframes tf = (Timeframes)Enum.Parse(typeof(Timeframes), row["MainTimeframe"].ToString());
                        int fullLotSize = int.Parse(row["FullLotSize"].ToString());
                        int leverage = int.Parse(row["Leverage"].ToString());
                        Currencies currency = (Currencies)Enum.Parse(typeof(Currencies), row["Currency"].ToString());
                        // PointSize is a float column; Convert.ToDecimal turns the double that the
                        // row holds into the decimal that Instrument.Initialize expects.
                        decimal pointSize = Convert.ToDecimal(row["PointSize"]);
                        double pricePerPoint = double.Parse(row["PricePerPoint"].ToString());
                        List<OHLCDataList> dataLists = GetInstrumentDataLists(int.Parse(row["Id"].ToString()), symbol);

                        Instrument instrument = new Instrument();
                        instrument.Initialize(symbol, tf, fullLotSize, pointSize, pricePerPoint, currency, dataLists, leverage);
                        instrument.DatabaseId = int.Parse(row["Id"].ToString());
                        instrument.IsDataSet = true;

                        results.Add(instrument);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds one OHLCDataList per registered timeframe and currency. Bars are read with
        /// exchange "Backtester", the value AddInstrument passes to StoreHistoricalData, so only
        /// bars stored through that path are returned.
        /// </summary>
        List<OHLCDataList> GetInstrumentDataLists(int dbId, string symbol)
        {
            List<OHLCDataList> results = new List<OHLCDataList>();

            string sql = $"SELECT * FROM InstrumentDataLists WHERE InstrumentId = {dbId}";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string tf = row["Timeframe"].ToString();
                        string cur = row["Currency"].ToString();

                        List<OHLCEntry> data = GetHistory(symbol, tf, "Backtester", cur);
                        OHLCDataList dataList = new OHLCDataList();
                        dataList.Initialize((Timeframes)Enum.Parse(typeof(Timeframes), tf), data, LogMessenger);
                        results.Add(dataList);
                    }
                }
            }

            return results;
        }

        public List<int> GetPortfolioInstrumentsIds(Portfolio portfolio)
        {
            List<int> results = new List<int>();

            // Only a portfolio flagged as a backtester matches, found by name as
            // AddInstrumentToPortfolio finds it (its broker may be 'File'). Other portfolios
            // return an empty list.
            string sql = $@"SELECT Id FROM Instruments
                            WHERE Id IN 
                                (SELECT InstrumentId FROM PortfolioInstruments
                                        WHERE PortfolioId = 
                                            (SELECT Id FROM Portfolios WHERE PortfolioName = @PortfolioName AND IsBacktester = 'true'))";

            // If more than one backtester portfolio shares the name, the scalar subquery fails;
            // the error is logged and the list comes back empty.
            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@PortfolioName", portfolio.Name));

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        results.Add(int.Parse(row["Id"].ToString()));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds lightweight Instrument objects for a portfolio's linked instruments. Both the
        /// portfolio and the instruments are filtered by the portfolio's broker text. Tick is fixed
        /// at 0.01, PairDecimals at 2, Capitalization at -1, and Id repeats the symbol. Leverages
        /// stored as 0 are raised to 1.
        /// </summary>
        List<Instrument> GetPortfolioInstruments(Portfolio portfolio)
        {
            List<Instrument> results = new List<Instrument>();

            string sql = $@"SELECT * FROM Instruments
                            WHERE Id IN 
                                (SELECT InstrumentId FROM PortfolioInstruments
                                        WHERE PortfolioId = 
                                            (SELECT Id FROM Portfolios WHERE PortfolioName = @PortfolioName AND Broker = '{portfolio.Broker}'))
                            AND Broker = '{portfolio.Broker}'";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@PortfolioName", portfolio.Name));

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // Produces a label such as "XYZ - EX - Type: STK, Cur: USD" from the row's
                        // symbol, exchange, type and currency.
                        string displayname = string.Format("{0} - {1} - Type: {2}, Cur: {3}", row["Symbol"].ToString(), row["Exchange"].ToString(), row["Type"].ToString(), row["Currency"].ToString());

                        Instrument contract = new Instrument()
                        {
                            Id = row["Symbol"].ToString(),
                            Symbol = row["Symbol"].ToString(),
                            DisplayName = displayname,
                            FullLotSize = int.Parse(row["LotSize"].ToString()),
                            Tick = Decimal.Parse("0.01", CultureInfo.InvariantCulture),
                            LotDecimals = int.Parse(row["LotDecimals"].ToString()),
                            PairDecimals = 2,
                            DataLists = new List<OHLCDataList>(),
                            ContractInformation = new ContractInformation()
                            {
                                Currency = row["Currency"].ToString(),
                                Exchange = row["Exchange"].ToString(),
                                LocalSymbol = row["Symbol"].ToString(),
                                Symbol = row["Symbol"].ToString(),
                                Type = row["Type"].ToString(),
                                SectorETF = string.Empty,
                                Capitalization = -1,
                            },
                            MaxBuyLeverage = int.Parse(row["MaxBuyLeverage"].ToString()),
                            MaxSellLeverage = int.Parse(row["MaxSellLeverage"].ToString()),


                        };

                        // A stored 0 is treated as no leverage and becomes 1, so later
                        // multiplication by the leverage keeps the position size.
                        if (contract.MaxBuyLeverage == 0)
                        {
                            contract.MaxBuyLeverage = 1;
                        }

                        if (contract.MaxSellLeverage == 0)
                        {
                            contract.MaxSellLeverage = 1;
                        }

                        // For this broker only, the extra quote, currency, WS symbol and inner
                        // symbol fields are filled from the row; other brokers leave them unset.
                        if (portfolio.Broker == BrokerIds.Kraken)
                        {
                            contract.KrakenQuote = row["Symbol"].ToString();
                            contract.KrakenCurrency = row["Currency"].ToString();
                            contract.KrakenWSSymbol = row["KrakenWSSymbol"].ToString();

                            contract.InnerSymbol = row["Symbol"].ToString();
                        }

                        results.Add(contract);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Searches all brokers and data sets for an exact, upper-cased symbol. Each row is built
        /// the same way as in GetPortfolioInstruments. Here the broker test compares the row's
        /// Broker text, since there is no portfolio to read it from.
        /// </summary>
        public List<Instrument> FindInstrumentsByTicker(string ticker)
        {
            List<Instrument> results = new List<Instrument>();

            string sql = @"SELECT * FROM Instruments
                            WHERE Symbol = @Ticker";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@Ticker", ticker.ToUpper()));

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string displayname = string.Format("{0} - {1} - Type: {2}, Cur: {3}", row["Symbol"].ToString(), row["Exchange"].ToString(), row["Type"].ToString(), row["Currency"].ToString());

                        Instrument contract = new Instrument()
                        {
                            Id = row["Symbol"].ToString(),
                            Symbol = row["Symbol"].ToString(),
                            DisplayName = displayname,
                            FullLotSize = int.Parse(row["LotSize"].ToString()),
                            Tick = Decimal.Parse("0.01", CultureInfo.InvariantCulture),
                            LotDecimals = int.Parse(row["LotDecimals"].ToString()),
                            PairDecimals = 2,
                            DataLists = new List<OHLCDataList>(),
                            ContractInformation = new ContractInformation()
                            {
                                Currency = row["Currency"].ToString(),
                                Exchange = row["Exchange"].ToString(),
                                LocalSymbol = row["Symbol"].ToString(),
                                Symbol = row["Symbol"].ToString(),
                                Type = row["Type"].ToString(),
                                SectorETF = string.Empty,
                                Capitalization = -1,
                            },
                            MaxBuyLeverage = int.Parse(row["MaxBuyLeverage"].ToString()),
                            MaxSellLeverage = int.Parse(row["MaxSellLeverage"].ToString()),


                        };

                        if (contract.MaxBuyLeverage == 0)
                        {
                            contract.MaxBuyLeverage = 1;
                        }

                        if (contract.MaxSellLeverage == 0)
                        {
                            contract.MaxSellLeverage = 1;
                        }

                        if (row["Broker"].ToString() == "Kraken")
                        {
                            contract.KrakenQuote = row["Symbol"].ToString();
                            contract.KrakenCurrency = row["Currency"].ToString();
                            contract.KrakenWSSymbol = row["KrakenWSSymbol"].ToString();

                            contract.InnerSymbol = row["Symbol"].ToString();
                        }

                        results.Add(contract);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Removes only the link row; the instrument and its price tables stay. The default
        /// statement finds both the portfolio and the instrument by the portfolio's broker. A
        /// subquery that finds nothing yields null, and then no row is deleted.
        /// </summary>
        public void RemoveInstrumentFromPortfolio(Portfolio portfolio, Instrument instrument)
        {
            string sql = $@"Delete from PortfolioInstruments where
                            PortfolioId = (Select Id from Portfolios where PortfolioName = @PortfolioName and Broker = '{portfolio.Broker}')
                            And InstrumentId = (Select Id from Instruments where Symbol = @Symbol and Broker = '{portfolio.Broker}')";
            if (portfolio.PortfolioBacktester)
            {
                // A backtester portfolio and its data set are found as AddInstrumentToPortfolio
                // finds them.
                sql = @"Delete from PortfolioInstruments where
                            PortfolioId = (Select Id from Portfolios where PortfolioName = @PortfolioName AND IsBacktester = 'true')
                            And InstrumentId = (Select Id from Instruments where Symbol = @Symbol and IsDataSet = 'true')";
            }

            ExecNonQuery(sql, TextParameter("@PortfolioName", portfolio.Name), TextParameter("@Symbol", instrument.Symbol));
        }

        /// <summary>
        /// Link rows are deleted before the portfolio row because PortfolioInstruments has a
        /// foreign key to Portfolios(Id). Both statements run as one batch on the shared
        /// connection.
        /// </summary>
        public void RemovePortfolio(Portfolio portfolio)
        {
            string sql = $@"Delete from PortfolioInstruments where
                                PortfolioId = (Select Id from Portfolios where PortfolioName = @PortfolioName and Broker = '{portfolio.Broker}')
                                Delete from Portfolios where PortfolioName = @PortfolioName";

            ExecNonQuery(sql, TextParameter("@PortfolioName", portfolio.Name));
        }

        /// <summary>
        /// Deletes child rows first, then the instrument row, as the foreign keys require; a
        /// DatabaseId of 0 matches nothing. It then drops one Historical table per data list, using
        /// the cleaned symbol and base currency, which matches the names StoreHistoricalData
        /// creates.
        /// </summary>
        public void RemoveInstrument(Instrument instrument)
        {
            string sql = $@"Delete from PortfolioInstruments where InstrumentId = {instrument.DatabaseId}
                            Delete from InstrumentDataLists where InstrumentId = {instrument.DatabaseId}
                            Delete from Instruments where Id = {instrument.DatabaseId}";

            ExecNonQuery(sql);

            foreach(OHLCDataList dataList in instrument.DataLists)
            {
                string tableName = "Historical" + dataList.Timeframe.ToString() + SymbolContainsSpaceOrDot(instrument.Symbol) + instrument.BaseCurrency.ToString();
                sql = "drop table " + QuoteName(tableName);
                ExecNonQuery(sql);
            }
        }
        #endregion

        #region INVESTORS

        /// <summary>
        /// Creates Investors, Strategies, the InvestorStrategies link table and Transactions, with
        /// the link table created after both tables it references. Investors use a caller-supplied
        /// GUID as key. Strategy names are unique, so AddInvestor can look them up by text.
        /// Transactions hold an InvestorId without a foreign key.
        /// </summary>
        void TryCreateInvestorTables()
        {
            #region Investors
            string sql;
            if (!TableExists("Investors"))
            {
                sql = @"CREATE TABLE Investors
                    (
                        Id UNIQUEIDENTIFIER primary key,
                        FirstName nvarchar(256),
	                    LastName nvarchar(256),
                        Invested float,
                        IsDeleted bit
                    )";

                ExecNonQuery(sql);
            }
            #endregion

            #region Strategies
            if (!TableExists("Strategies"))
            {
                sql = @"CREATE TABLE Strategies
                    (
	                    Id int primary key identity,
	                    StrategyId nvarchar(256) NOT NULL UNIQUE,
                    )";


                ExecNonQuery(sql);
            }
            #endregion

            #region InvestorStrategies
            if (!TableExists("InvestorStrategies"))
            {
                sql = @"CREATE TABLE InvestorStrategies
                       (
                       	    InvestorId UNIQUEIDENTIFIER not null foreign key references Investors(Id),
                       	    StrategyId int not null foreign key references Strategies(Id),
                       	    CONSTRAINT PK_InvestorStrategies PRIMARY KEY CLUSTERED (InvestorId, StrategyId)
                       )";

                ExecNonQuery(sql);
            }
            #endregion

            #region Transactions
            if (!TableExists("Transactions"))
            {
                sql = @"CREATE TABLE Transactions
                    (
                        Id int primary key identity,
                        InvestorId UNIQUEIDENTIFIER,
                        Date nvarchar(128),
	                    Type nvarchar(128),
                        Amount float,
                    )";

                ExecNonQuery(sql);
            }
            #endregion
        }

        /// <summary>
        /// Inserts the investor only if no row has the same first and last name; IsDeleted is
        /// written as 0, since {0} is the expression 0. Each strategy is then found or created by
        /// name and linked to the investor found by name, so an existing investor with the same
        /// name receives the links. Linking the same strategy twice breaks the link table's primary
        /// key, and ExecNonQuery logs that error.
        /// </summary>
        public void AddInvestor(Investor investor)
        {
            string sql = $@"IF NOT EXISTS (SELECT FirstName from Investors WHERE FirstName = @FirstName AND LastName = @LastName)
                            INSERT INTO Investors (Id, FirstName, LastName, IsDeleted) 
                            VALUES ('{investor.Id}', @FirstName, @LastName, {0})";

            ExecNonQuery(sql, TextParameter("@FirstName", investor.FirstName), TextParameter("@LastName", investor.LastName));

            foreach (string strategy in investor.InvestedInAlgos)
            {
                sql = @"Declare @InvestorId UNIQUEIDENTIFIER
                         Declare @StrategyId int

                         Select @InvestorId = Id from Investors where FirstName = @FirstName AND LastName = @LastName
                         Select @StrategyId = Id from Strategies where StrategyId = @Strategy

                         If (@StrategyId is null)
                         Begin
                             INSERT INTO Strategies (StrategyId) 
                             VALUES (@Strategy)
                             Select @StrategyId = SCOPE_IDENTITY()
                         End

                         Insert into InvestorStrategies values (@InvestorId, @StrategyId)";

                ExecNonQuery(sql, TextParameter("@FirstName", investor.FirstName), TextParameter("@LastName", investor.LastName), TextParameter("@Strategy", strategy));
            }
        }

        /// <summary>
        /// Finds the row by the investor's GUID, so a name change keeps the same investor and its
        /// links and transactions.
        /// </summary>
        public void UpdateInvestor(Investor investor)
        {
            string sql = $@"UPDATE Investors SET FirstName = @FirstName, LastName = @LastName WHERE Id = '{investor.Id}';";

            ExecNonQuery(sql, TextParameter("@FirstName", investor.FirstName), TextParameter("@LastName", investor.LastName));
        }

        /// <summary>
        /// Soft delete: the row, its strategy links and its transactions stay. GetInvestors leaves
        /// the investor out by filtering IsDeleted = 0.
        /// </summary>
        public void DeleteInvestor(Investor investor)
        {
            string sql = $@"UPDATE Investors SET IsDeleted = 'true' WHERE Id = '{investor.Id}';";

            ExecNonQuery(sql);
        }

        /// <summary>
        /// The inner joins return one row per investor and strategy, so an investor with no linked
        /// strategy is not returned. Rows are grouped by the name "First Last", and each group
        /// becomes one Investor. The group key is split at spaces: the first part becomes FirstName
        /// and the second LastName, so "A B C" yields "A" and "B".
        /// </summary>
        public List<Investor> GetInvestors()
        {
            List<Investor> investors = new List<Investor>();

            string sql = @"SELECT Investors.Id as InvestorId, CAST(Investors.FirstName AS NVARCHAR(256))+ ' ' +CAST(Investors.LastName AS NVARCHAR(256)) as FullName, Strategies.StrategyId as Strategy
                            FROM InvestorStrategies
                                INNER JOIN Investors
                                    ON InvestorStrategies.InvestorId = Investors.Id
                                INNER JOIN Strategies 
                                    ON InvestorStrategies.StrategyId = Strategies.Id
                            WHERE Investors.IsDeleted = 0";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    var grouped = from row in table.AsEnumerable()
                                  group row by row.Field<string>("FullName");

                    foreach (var group in grouped)
                    {
                        Investor investor = new Investor();
                        investor.FirstName = group.Key.Split(' ').ToList()[0];
                        investor.LastName = group.Key.Split(' ').ToList()[1];
                        investor.InvestedInAlgos = new List<string>();


                        foreach (DataRow row in group)
                        {
                            investor.InvestedInAlgos.Add(row.Field<string>("Strategy"));
                            investor.Id = row.Field<Guid>("InvestorId");
                        }

                        // TotalInvestment is deposits minus withdrawals. For example, deposits of
                        // 1000 and 500 and a withdrawal of 200 give 1300. Other transaction types
                        // do not change it.
                        investor.Transactions = GetInvestorTransactions(investor.Id);

                        investor.TotalInvestment = 0;

                        foreach(Transaction transaction in investor.Transactions)
                        {
                            switch (transaction.Type)
                            {
                                case TransactionTypes.Deposit:
                                    investor.TotalInvestment += transaction.Amount;
                                    break;
                                case TransactionTypes.Withdrawal:
                                    investor.TotalInvestment -= transaction.Amount;
                                    break;
                            }
                        }
                        // Deposits and withdrawals move the disposable money as they move the total.
                        investor.DisposableInvestment = investor.TotalInvestment;

                        investors.Add(investor);
                    }
                }
            }

            return investors;
        }

        /// <summary>
        /// Rebuilds the investor's transactions. Date is parsed with the exact text format Deposit
        /// and Withdraw write, and Type is parsed from its enum name; a row in another format makes
        /// the parse throw out of the loop. A query error leaves an empty list.
        /// </summary>
        List<Transaction> GetInvestorTransactions(Guid investorId)
        {
            List<Transaction> results = new List<Transaction>();
            string sql = $"SELECT * FROM Transactions WHERE InvestorId = '{investorId}'";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        Transaction transaction = new Transaction();
                        transaction.Date = DateTime.ParseExact(row.Field<string>("Date"), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        transaction.Amount = row.Field<double>("Amount");
                        transaction.Type = (TransactionTypes)Enum.Parse(typeof(TransactionTypes), row.Field<string>("Type"));
                       

                        results.Add(transaction);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Writes the date as "yyyy-MM-dd HH:mm:ss.fff" text, the format GetInvestorTransactions
        /// parses and DeleteTransaction matches. The amount is passed as quoted text that SQL
        /// Server converts to float.
        /// </summary>
        public void Deposit(Investor investor, double amount, DateTime date)
        {
            string sql = $@"INSERT INTO Transactions
                            (InvestorId, Date, Type, Amount)
                            VALUES('{investor.Id.ToString()}', 
                                   '{date.ToString("yyyy-MM-dd HH:mm:ss.fff")}',
                                   '{TransactionTypes.Deposit}',
                                   '{amount}')";

            ExecNonQuery(sql);
        }

        /// <summary>
        /// Same shape as Deposit, stored with the Withdrawal type name, which GetInvestors
        /// subtracts from the total.
        /// </summary>
        public void Withdraw(Investor investor, double amount, DateTime date)
        {
            string sql = $@"INSERT INTO Transactions
                            (InvestorId, Date, Type, Amount)
                            VALUES('{investor.Id.ToString()}', 
                                   '{date.ToString("yyyy-MM-dd HH:mm:ss.fff")}', 
                                   '{TransactionTypes.Withdrawal}',
                                   '{amount}')";

            ExecNonQuery(sql);
        }

        /// <summary>
        /// Matches investor, millisecond date text, amount and type. TOP(1) removes a single row
        /// even when identical transactions were recorded twice.
        /// </summary>
        public void DeleteTransaction(Investor investor, Transaction transaction)
        {
            string sql = $@"DELETE TOP(1) FROM Transactions WHERE InvestorId = '{investor.Id.ToString()}' AND Date = '{transaction.Date.ToString("yyyy-MM-dd HH:mm:ss.fff")}' AND Amount = '{transaction.Amount}' AND Type = '{transaction.Type}'";

            ExecNonQuery(sql);
        }

        #endregion

        #region Trade History

        /// <summary>
        /// Each script creates its table when missing and is then passed to TryAddNewColumns, so a
        /// column added to a script reaches older databases as a nullable column. Changing an
        /// existing column's type needs a step in UpgradeDBToVersion instead. TradeHistory's
        /// primary key covers Date, Exchange, Symbol and Currency, which SQL Server makes NOT NULL.
        /// Writers pass these values through TextParameter or a formatted date, so they are not
        /// null.
        /// </summary>
        public void TryCreateTradeHistoryTables()
        {
            #region History
            string sql = @"create table TradeHistory(
                Id nvarchar(max),
                Symbol nvarchar(128) not null,  
                Currency nvarchar(32),
                Account nvarchar(256),
                ContractType nvarchar(256),
                SubStrategy nvarchar(256),
                TriggerStrategy nvarchar(256),
                Date nvarchar(64),
                Timeframe nvarchar(32),
                Type nvarchar(64),
                Exchange nvarchar(32),
                EntryPrice float,
                Volume float,
                StopPrices nvarchar(max),
                TargetPrices nvarchar(max),
                InitialStops nvarchar(max),
                InitialTargets nvarchar(max),
                FilledStopsTargets nvarchar(max),
                LimitFillDate nvarchar(64),
                Closed nvarchar(16),
                ClosePrice nvarchar(64),
                CloseDate nvarchar(64),
                Note nvarchar(max),
                CustomStrategyProps nvarchar(max),
                CONSTRAINT PK_History PRIMARY KEY (Date,Exchange,Symbol,Currency))";

            if (!TableExists("TradeHistory"))
            {
                ExecNonQuery(sql);
            }

            TryAddNewColumns(sql);
            #endregion

            #region ExecutionResult
            // ExecutionResult has no key. It records every result passed to LogResult, including
            // repeats, and is only ever written here.
            sql = @"create table ExecutionResult(
                Symbol nvarchar(128) not null,  
                Currency nvarchar(32),
                Account nvarchar(256),
                ContractType nvarchar(256),
                SubStrategy nvarchar(256),
                TriggerStrategy nvarchar(256),
                Date nvarchar(64),
                Timeframe nvarchar(32),
                Type nvarchar(64),
                Exchange nvarchar(32),
                EntryPrice float,
                Volume float,
                StopPrices nvarchar(256),
                TargetPrices nvarchar(256))";

            if (!TableExists("ExecutionResult"))
            {
                ExecNonQuery(sql);
            }

            TryAddNewColumns(sql);
            #endregion
        }

        /// <summary>
        /// Bulk-copies a batch of log entries into today's SymbolExecutions table on a separate
        /// connection inside a transaction, 100 rows per batch. Columns are mapped by position.
        /// When today's table cannot be reached, for example once the local date has moved past the
        /// day created at startup, the table is created, old logs are trimmed and the write is
        /// retried once; an exception from that retry leaves the method. Other errors roll back the
        /// transaction.
        /// </summary>
        public void LogSymbolExecution(List<SymbolLogEntry> data)
        {
            if (data != null && data.Count > 0)
            {
                DataTable table = data.AsDataTable();

                using (SqlConnection conn = new SqlConnection() { ConnectionString = settings.ConnectionString })
                {
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        using (var bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, transaction))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.DestinationTableName = "SymbolExecutions_" + DateTime.Now.ToString("yyyyMMdd");

                            try
                            {
                                bulkCopy.WriteToServer(table);
                            }
                            catch (Exception ex)
                            {
                                if(ex.Message.Contains("Cannot access destination table"))
                                {
                                    //db size has exceeded
                                    TryCreateSymbolLogTable();
                                    TryDropOldLogs();
                                    bulkCopy.WriteToServer(table);
                                }
                                else
                                {
                                    LogMessenger.AppendError(ex.Message);
                                    transaction.Rollback();
                                }
                            }

                        }

                        // After a rollback the transaction is already finished, so Commit then
                        // throws, and that exception is the one logged here.
                        try
                        {
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves bars into the symbol's Historical table. Each entry passed in is stamped with
        /// exchange, symbol and currency, so the caller's objects are changed. A Timeframe column
        /// is added to the converted table, the target table is created if needed, and a bulk copy
        /// runs in one transaction with 200-row batches. Bars already stored are skipped by the
        /// table's IGNORE_DUP_KEY setting rather than failing the copy.
        /// </summary>
        public void StoreHistoricalData(List<OHLCEntry> data, string symbol, string tf, string exchange, string currency)
        {
            if (data != null && data.Count > 0)
            {
                foreach(OHLCEntry entry in data)
                {
                    entry.Exchange = exchange;
                    entry.Symbol = symbol;
                    entry.Currency = currency;
                }

                DataTable table = data.AsDataTable();

                //add timeframe to each row
                table.Columns.Add("Timeframe", typeof(string));
                foreach (DataRow row in table.Rows)
                {
                    row["Timeframe"] = tf;
                }

                var historicalTable = "Historical" + tf + SymbolContainsSpaceOrDot(symbol) + currency;
                if(!TableExists(historicalTable))
                {
                    // The symbol is already cleaned here; TryCreateHistoricalTable cleans it
                    // again, which leaves it unchanged.
                    TryCreateHistoricalTable(SymbolContainsSpaceOrDot(symbol), currency, tf);
                }

                using (SqlConnection conn = new SqlConnection() { ConnectionString = settings.ConnectionString })
                {
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        using (var bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, transaction))
                        {
                            bulkCopy.BatchSize = 200;
                            bulkCopy.DestinationTableName = QuoteName("Historical" + tf + SymbolContainsSpaceOrDot(symbol) + currency);

                            // Explicit name mappings are needed because the DataTable columns come
                            // from OHLCEntry properties: Open, High, Low and Close go to O, H, L
                            // and C, and DateString goes to the text Date column. Once any mapping
                            // is added, unmapped source columns are not copied.
                            SqlBulkCopyColumnMapping open =
                                   new SqlBulkCopyColumnMapping("Open", "O");
                            bulkCopy.ColumnMappings.Add(open);

                            SqlBulkCopyColumnMapping high =
                                   new SqlBulkCopyColumnMapping("High", "H");
                            bulkCopy.ColumnMappings.Add(high);

                            SqlBulkCopyColumnMapping low =
                               new SqlBulkCopyColumnMapping("Low", "L");
                            bulkCopy.ColumnMappings.Add(low);

                            SqlBulkCopyColumnMapping close =
                                new SqlBulkCopyColumnMapping("Close", "C");
                            bulkCopy.ColumnMappings.Add(close);

                            SqlBulkCopyColumnMapping volume =
                                new SqlBulkCopyColumnMapping("Volume", "Volume");
                            bulkCopy.ColumnMappings.Add(volume);

                            SqlBulkCopyColumnMapping date =
                                new SqlBulkCopyColumnMapping("DateString", "Date");
                            bulkCopy.ColumnMappings.Add(date);

                            SqlBulkCopyColumnMapping symbolCol =
                                new SqlBulkCopyColumnMapping("Symbol", "Symbol");
                            bulkCopy.ColumnMappings.Add(symbolCol);

                            SqlBulkCopyColumnMapping currencyCol =
                                new SqlBulkCopyColumnMapping("Currency", "Currency");
                            bulkCopy.ColumnMappings.Add(currencyCol);

                            SqlBulkCopyColumnMapping exchangeCol =
                                new SqlBulkCopyColumnMapping("Exchange", "Exchange");
                            bulkCopy.ColumnMappings.Add(exchangeCol);

                            SqlBulkCopyColumnMapping tfCol =
                                new SqlBulkCopyColumnMapping("Timeframe", "Timeframe");
                            bulkCopy.ColumnMappings.Add(tfCol);

                            try
                            {
                                bulkCopy.WriteToServer(table);
                            }
                            catch (Exception ex)
                            {
                                // On this message the same write is retried once without creating
                                // anything; an exception from the retry is not caught here.
                                if(ex.Message.Contains("Cannot access destination table"))
                                {
                                    bulkCopy.WriteToServer(table);
                                }
                                else
                                {
                                    LogMessenger.AppendError(ex.Message);
                                    transaction.Rollback();
                                }
                            }
                        }

                        try
                        {
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts the newest bar of each data list: when a row with the same symbol, exchange and
        /// date text exists, one such row gets the new values; otherwise a row is inserted. Dates
        /// use the "yyyy-MM-dd HH-mm-ss" form that GetHistory and GetLastBarDate parse. The table
        /// name takes its currency from ContractInformation.Currency. Lists with no last bar are
        /// skipped.
        /// </summary>
        public void UpdatePriceData(Instrument instrument)
        {
            var symbol = SymbolContainsSpaceOrDot(instrument.Symbol);

            foreach (OHLCDataList dataList in instrument.DataLists)
            {
                string tableName = "Historical" + dataList.Timeframe.ToString() + symbol + instrument.ContractInformation.Currency;
                OHLCEntry currentBar = dataList.GetLastBar();

                if (currentBar != null)
                {
                    // The semicolon before WITH ends any preceding statement, which T-SQL requires
                    // before a common table expression. Updating through the TOP 1 CTE limits the
                    // change to a single row.
                    string sql = string.Format(@"IF EXISTS ( SELECT * FROM {0} WHERE Symbol = @Symbol AND Exchange = @Exchange
                                                                                                AND Date = '{1}')
                                 BEGIN
                                    ;WITH CTE AS ( SELECT TOP 1 * FROM {0} WHERE Symbol = @Symbol AND Exchange = @Exchange
                                                                                                         AND Date = '{1}') 
                                     UPDATE CTE SET O='{2}', H='{3}', L='{4}', C='{5}', Volume='{6}'
                                 END
                                 ELSE
                                 BEGIN
                                    INSERT INTO {0} (Symbol, Exchange, Date, O, H, L, C, Volume, Currency)
                                    VALUES (@Symbol, @Exchange, '{1}', 
                                            '{2}', '{3}', '{4}', '{5}', '{6}', @Currency)
                                 END",
                                                QuoteName(tableName), currentBar.Date.ToString("yyyy-MM-dd HH-mm-ss"),
                                                currentBar.Open, currentBar.High, currentBar.Low, currentBar.Close, currentBar.Volume);

                    ExecNonQuery(sql, TextParameter("@Symbol", instrument.Symbol), TextParameter("@Exchange", instrument.ContractInformation.Exchange), TextParameter("@Currency", instrument.ContractInformation.Currency));
                }
            }

        }

        /// <summary>
        /// Returns the TriggerStrategy of the newest open entry row for the trade's symbol,
        /// currency and contract type. The six entry types are the limit, stop and market buys and
        /// sells. When nothing is found it tries again after a one-second sleep, up to four fills
        /// in all, so a row inserted within about four seconds can still be found; the calling
        /// thread is blocked meanwhile. It returns an empty string if no row appears or the trade
        /// has no Instrument.
        /// </summary>
        public string GetTradeInitiatorStrategyFromDB(ExecutorTrade trade)
        {
            string results = string.Empty;

            if (trade.Instrument != null)
            {
                string sql = @"SELECT TOP 1 * FROM TradeHistory
                            WHERE Symbol = @Symbol
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND Closed is NULL
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY Date DESC";

                DataTable table = new DataTable();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", trade.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                    int retries = 0;
                    while (table.Rows.Count == 0 && retries < 4)
                    {
                        try
                        {
                            SqlDataAdapter da = new SqlDataAdapter(command);
                            da.Fill(table);
                        }
                        catch (SqlException ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                            LogMessenger.AppendError(sql);
                        }
                        catch (Exception ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                            LogMessenger.AppendError(sql);
                        }

                        if (table.Rows.Count > 0)
                        {
                            results = table.Rows[0]["TriggerStrategy"].ToString();
                        }
                        else
                        {
                            retries++;
                            Thread.Sleep(1000);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Same lookup and retry as GetTradeInitiatorStrategyFromDB, but it returns SubStrategy and
        /// defaults to "Undefined", the text LogTrade stores when a result has no sub strategy.
        /// </summary>
        public string GetTradeInitiatorSubStrategyFromDB(ExecutorTrade trade)
        {
            string results = "Undefined";

            if (trade.Instrument != null)
            {
                string sql = @"SELECT TOP 1 * FROM TradeHistory
                            WHERE Symbol = @Symbol
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND Closed is NULL
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY Date DESC";

                DataTable table = new DataTable();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", trade.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                    int retries = 0;
                    while (table.Rows.Count == 0 && retries < 4)
                    {
                        try
                        {
                            SqlDataAdapter da = new SqlDataAdapter(command);
                            da.Fill(table);
                        }
                        catch (SqlException ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                            LogMessenger.AppendError(sql);
                        }
                        catch (Exception ex)
                        {
                            LogMessenger.AppendError(ex.Message);
                            LogMessenger.AppendError(sql);
                        }

                        if (table.Rows.Count > 0)
                        {
                            results = table.Rows[0]["SubStrategy"].ToString();
                            return results;
                        }
                        else
                        {
                            retries++;
                            Thread.Sleep(1000);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reads the close orders recorded when the newest open entry was logged. stops selects
        /// InitialStops and targets selects InitialTargets; when both are true, targets wins
        /// because it is assigned second, and with neither the list is empty. Entries are
        /// comma-separated "id:price:volume" text: "7:101.5:10,8:99:5" yields two LimitClose
        /// objects, and empty pieces from a trailing comma are filtered out.
        /// </summary>
        public List<LimitClose> GetTradeInitialCloses(ExecutorTrade trade, bool stops = false, bool targets = false)
        {
            List<LimitClose> results = new List<LimitClose>();

            if (trade.Instrument != null)
            {
                string sql = @"SELECT TOP 1 * FROM TradeHistory
                            WHERE Symbol = @Symbol
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND Closed is NULL
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY Date DESC";

                DataTable table = new DataTable();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", trade.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(command);
                        da.Fill(table);
                    }
                    catch (Exception ex)
                    {
                        LogMessenger.AppendError(ex.Message);
                        LogMessenger.AppendError(sql);
                    }

                    if (table.Rows.Count > 0)
                    {
                        var orders = "";

                        if (stops)
                        {
                            orders = table.Rows[0]["InitialStops"].ToString();
                        }

                        if (targets)
                        {
                            orders = table.Rows[0]["InitialTargets"].ToString();
                        }

                        if (orders.Length > 0)
                        {
                            var orderList = orders.Split(',').ToList();
                            orderList = orderList.Where(x => x != "").ToList();

                            foreach (string order in orderList)
                            {
                                var initialClose = new LimitClose();
                                initialClose.Id = order.Split(':').ToList()[0].ToString();
                                initialClose.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                                initialClose.CloseVolume = double.Parse(order.Split(':').ToList()[2]);

                                results.Add(initialClose);
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the entry time of the newest open entry row, parsed from its "yyyy-MM-dd
        /// HH:mm:ss.fff" text. It returns DateTime(1, 1, 1), the smallest DateTime, when the trade
        /// has no Instrument or no row matches.
        /// </summary>
        public DateTime GetTradeDateFromDB(ExecutorTrade trade)
        {
            if (trade.Instrument != null)
            {
                string sql = @"SELECT TOP 1 Date FROM TradeHistory
                            WHERE Symbol = @Symbol
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND Closed is NULL
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY Date DESC";

                DataTable table = new DataTable();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", trade.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(command);
                        da.Fill(table);
                    }
                    catch (SqlException ex)
                    {
                        LogMessenger.AppendError(ex.Message);
                        LogMessenger.AppendError(sql);
                    }
                    catch (Exception ex)
                    {
                        LogMessenger.AppendError(ex.Message);
                        LogMessenger.AppendError(sql);
                    }

                    if (table.Rows.Count > 0)
                    {
                        string date = table.Rows[0]["Date"].ToString();
                        var executionDate = DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss.fff", null);
                        if (executionDate < new DateTime(1, 1, 1))
                        {
                            LogMessenger.AppendError($"Database does not contain execution date for {trade.Instrument.Symbol} trade.");
                        }

                        return executionDate;
                    }
                }
            }

            return new DateTime(1, 1, 1);
        }

        /// <summary>
        /// Returns the object list LogTrade stored as XML with SerializeToXml for the newest open
        /// entry; a null or empty column gives an empty list.
        /// </summary>
        public List<object> GetCustomStrategyProps(ExecutorTrade trade)
        {
            List<object> results = new List<object>();

            if (trade.Instrument != null)
            {
                string sql = @"SELECT TOP 1 CustomStrategyProps FROM TradeHistory
                            WHERE Symbol = @Symbol
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND Closed is NULL
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY Date DESC";

                DataTable table = new DataTable();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", trade.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(command);
                        da.Fill(table);
                    }
                    catch (Exception ex)
                    {
                        LogMessenger.AppendError(ex.Message);
                        LogMessenger.AppendError(sql);
                    }

                    if (table.Rows.Count > 0)
                    {
                        string strProps = table.Rows[0]["CustomStrategyProps"].ToString();
                        if (strProps != null && strProps != "")
                        {
                            results = strProps.DeserializeFromXml<List<object>>();
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Rebuilds every open entry for an account from TradeHistory. Limit and stop entries are
        /// Open once LogLimitExecution has written LimitFillDate, and PendingExecution before that;
        /// market entries are always Open. Side and type follow the stored type name, and
        /// Enum.Parse throws on a name the enum lacks.
        /// </summary>
        public List<ExecutorTrade> GetOpenTradesFromDB(string account)
        {
            List<ExecutorTrade> trades = new List<ExecutorTrade>();
            string sql = @"SELECT * FROM TradeHistory 
                                 WHERE (Account = @Account 
                                        AND Closed is NULL
                                        AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR
                                            Type = '" + VelteTecExecResultType.SellStop.ToString() + @"' OR
                                            Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                                        )";

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@Account", account));

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        //we create a new instrument because we do not need the complete instrument details
                        Instrument instrument = new Instrument();
                        instrument.Initialize(row["Symbol"].ToString(), row["Symbol"].ToString(), 1, Decimal.Parse("0.00001", CultureInfo.InvariantCulture), 1, row["Exchange"].ToString(), row["ContractType"].ToString(), row["Currency"].ToString());

                        ExecutorTrade trade = new ExecutorTrade()
                        {
                            Symbol = row["Symbol"].ToString(),
                            Volume = double.Parse(row["Volume"].ToString()),
                            Instrument = instrument
                        };

                        var tradeType = (VelteTecExecResultType)Enum.Parse(typeof(VelteTecExecResultType), row["Type"].ToString());
                        switch (tradeType)
                        {
                            case VelteTecExecResultType.BuyLimit:
                            case VelteTecExecResultType.BuyStop:
                                trade.Side = TradeSides.Long;
                                trade.Type = TradeTypes.Limit;
                                trade.LimitEntryPrice = double.Parse(row["EntryPrice"].ToString());

                                if (row["LimitFillDate"].ToString() != null && row["LimitFillDate"].ToString() != "")
                                {
                                    trade.State = TradeStates.Open;
                                }
                                else
                                {
                                    trade.State = TradeStates.PendingExecution;
                                }
                                break;
                            case VelteTecExecResultType.GoLongMarket:
                                trade.Side = TradeSides.Long;
                                trade.Type = TradeTypes.Market;
                                trade.State = TradeStates.Open;
                                break;
                            case VelteTecExecResultType.SellLimit:
                            case VelteTecExecResultType.SellStop:
                                trade.Side = TradeSides.Short;
                                trade.Type = TradeTypes.Limit;
                                trade.LimitEntryPrice = double.Parse(row["EntryPrice"].ToString());

                                if (row["LimitFillDate"].ToString() != null && row["LimitFillDate"].ToString() != "")
                                {
                                    trade.State = TradeStates.Open;
                                }
                                else
                                {
                                    trade.State = TradeStates.PendingExecution;
                                }
                                break;
                            case VelteTecExecResultType.GoShortMarket:
                                trade.Side = TradeSides.Short;
                                trade.Type = TradeTypes.Market;
                                trade.LimitEntryPrice = trade.ExecutionPrice;
                                trade.State = TradeStates.Open;
                                break;
                        }

                        trades.Add(trade);
                    }
                }
            }

            return trades;
        }

        /// <summary>
        /// Inserts one TradeHistory row describing a result. Entry types write the full row, with
        /// entry price, volume, current and initial order lists, and custom props as XML. Close and
        /// ClosePartial write an event row without prices, and ModifyPosition writes the single
        /// changed stop and target. A Close row does not mark the entry closed; LogTradeClose does
        /// that. Dates are local time with milliseconds, matching every reader's parse format.
        /// </summary>
        public void LogTrade(VelteTecResult result, ExecutorTrade trade, string accountId)
        {
            string sqlDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string sqlSubStrategy = result.TriggerSubStrategy == null ? "Undefined" : result.TriggerSubStrategy.ToString();
            string sqlTriggerStrategy = result.TriggerStrategy == null ? "Undefined" : result.TriggerStrategy.Id;

            // A missing ExecutionPrice is set to 0 on the caller's trade object, not just for the
            // insert.
            if (!trade.ExecutionPrice.HasValue)
            {
                trade.ExecutionPrice = 0;
            }

            string query = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            string customPropsStr = result.CustomStrategyProps.SerializeToXml<List<object>>();

            switch (result.ResultType)
            {
                case VelteTecExecResultType.BuyLimit:
                case VelteTecExecResultType.BuyStop:
                case VelteTecExecResultType.GoLongMarket:
                case VelteTecExecResultType.SellLimit:
                case VelteTecExecResultType.SellStop:
                case VelteTecExecResultType.GoShortMarket:
                    // Only the Volume of this wrapper is used in the insert.
                    var longResult = new StrategyExecution.Results.DiamondResultLongShort(result);
                    string stopsStr = String.Empty;
                    string targetsStr = String.Empty;

                    if (trade.StopOrders != null && trade.StopOrders.Count() > 0)
                    {
                        // Each order becomes "id:price:volume", and orders are comma-joined; stop
                        // 5 at 98.5 for 10 units gives "5:98.5:10". A null Id leaves the id part
                        // empty. These are the strings the history readers split on ',' and ':'.
                        stopsStr = String.Join(",", trade.StopOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));
                    }

                    if (trade.TargetOrders != null && trade.TargetOrders.Count() > 0)
                    {
                        targetsStr = String.Join(",", trade.TargetOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));
                    }

                    // The Id column receives the text "Null", and the caller's trade keeps that
                    // value afterwards.
                    if(trade.Id == null)
                    {
                        trade.Id = "Null";
                    }

                    double tradeEntryPrice;
                    // Market entries record the fill price; limit and stop entries record the
                    // requested LimitEntryPrice. A missing value is stored as 0.
                    if (result.ResultType == VelteTecExecResultType.GoLongMarket || result.ResultType == VelteTecExecResultType.GoShortMarket)
                    {
                        tradeEntryPrice = trade.ExecutionPrice.HasValue ? trade.ExecutionPrice.Value : 0;
                    }
                    else
                    {
                        tradeEntryPrice = trade.LimitEntryPrice.HasValue ? trade.LimitEntryPrice.Value : 0;
                    }

                    // @StopPrices and @TargetPrices each fill two columns, so at entry the initial
                    // lists equal the current ones. UpdateTrade later changes only the current
                    // columns.
                    query = string.Format(@"INSERT INTO TradeHistory 
                                 (Id, Symbol, Currency, Account, ContractType, TriggerStrategy, SubStrategy, Date, 
                                 Timeframe, Type, Exchange, StopPrices, TargetPrices, InitialStops, InitialTargets, Volume, CustomStrategyProps, EntryPrice)
                                 VALUES (@Id,
                                         @Symbol, 
                                         @Currency,
                                         @Account,
                                         @ContractType, 
                                         @TriggerStrategy, 
                                         @SubStrategy, 
                                         '{0}',
                                         '{1}',
                                         '{2}',
                                         @Exchange,
                                         @StopPrices,
                                         @TargetPrices,
                                         @StopPrices,
                                         @TargetPrices,
                                         '{3}',
                                         @CustomStrategyProps,
                                         '{4}')", sqlDate, result.ExecutionTf.ToString(), result.ResultType.ToString(), longResult.Volume, tradeEntryPrice);
                    parameters.AddRange(ResultParameters(result, accountId, sqlTriggerStrategy, sqlSubStrategy));
                    parameters.Add(TextParameter("@Id", trade.Id.ToString()));
                    parameters.Add(TextParameter("@StopPrices", stopsStr));
                    parameters.Add(TextParameter("@TargetPrices", targetsStr));
                    parameters.Add(TextParameter("@CustomStrategyProps", customPropsStr));
                    break;
                case VelteTecExecResultType.Close:
                    var closeResult = result as StrategyExecution.Results.DiamondResultClose;

                    query = @"INSERT INTO TradeHistory 
                            (Symbol, Currency, Account, ContractType, TriggerStrategy, SubStrategy, Date, Timeframe, Type, Exchange)
                            VALUES (@Symbol, 
                                @Currency,
                                @Account,
                                @ContractType, 
                                @TriggerStrategy, 
                                @SubStrategy, 
                                '" + sqlDate + @"',
                                '" + result.ExecutionTf.ToString() + @"',
                                '" + result.ResultType.ToString() + @"',
                                @Exchange)";
                    parameters.AddRange(ResultParameters(result, accountId, sqlTriggerStrategy, sqlSubStrategy));
                    break;
                case VelteTecExecResultType.ClosePartial:
                    var closePartialResult = result as StrategyExecution.Results.DiamondResultClosePartial;

                    query = @"INSERT INTO TradeHistory 
                            (Symbol, Currency, Account, ContractType, TriggerStrategy, SubStrategy, Date, Timeframe, Type, Exchange)
                            VALUES (@Symbol, 
                                @Currency,
                                @Account,
                                @ContractType, 
                                @TriggerStrategy, 
                                @SubStrategy, 
                                '" + sqlDate + @"',
                                '" + result.ExecutionTf.ToString() + @"',
                                '" + result.ResultType.ToString() + @"',
                                @Exchange)";
                    parameters.AddRange(ResultParameters(result, accountId, sqlTriggerStrategy, sqlSubStrategy));
                    break;
                case VelteTecExecResultType.ModifyPosition:
                    var modifyResult = result as StrategyExecution.Results.DiamondResultModify;
                    string stop = string.Empty;
                    string target = string.Empty;

                    // When the result is not a DiamondResultModify, the cast yields null and both
                    // order strings stay empty.
                    if(modifyResult != null)
                    {
                        if (modifyResult.Stop != null)
                        {
                            stop = modifyResult.Stop.Id.ToString() + ":" + modifyResult.Stop.ClosePrice.ToString() + ":" + modifyResult.Stop.CloseVolume.ToString();
                        }

                        if (modifyResult.Target != null)
                        {
                            target = modifyResult.Target.Id.ToString() + ":" + modifyResult.Target.ClosePrice.ToString() + ":" + modifyResult.Target.CloseVolume.ToString();
                        }
                    }

                    query = @"INSERT INTO TradeHistory 
                            (Symbol, Currency, Account, ContractType, TriggerStrategy, SubStrategy, Date, Timeframe, Type, Exchange, StopPrices, TargetPrices)
                            VALUES (@Symbol, 
                                @Currency,
                                @Account,
                                @ContractType, 
                                @TriggerStrategy, 
                                @SubStrategy, 
                                '" + sqlDate + @"',
                                '" + result.ExecutionTf.ToString() + @"',
                                '" + result.ResultType.ToString() + @"',
                                @Exchange,
                                @StopPrices,
                                @TargetPrices)";
                    parameters.AddRange(ResultParameters(result, accountId, sqlTriggerStrategy, sqlSubStrategy));
                    parameters.Add(TextParameter("@StopPrices", stop));
                    parameters.Add(TextParameter("@TargetPrices", target));
                    break;
            }

            ExecNonQuery(query, parameters.ToArray());
        }

        /// <summary>
        /// Writes one ExecutionResult row for any result type. The sub strategy is cut to the text
        /// after its last dot, so "A.B.C" is stored as "C"; LogTrade stores the full text instead.
        /// </summary>
        public void LogResult(VelteTecResult result, string accountId)
        {
            string sqlDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string sqlSubStrategy = result.TriggerSubStrategy == null ? "Undefined" : result.TriggerSubStrategy.ToString().Split('.').Last();
            string sqlTriggerStrategy = result.TriggerStrategy == null ? "Undefined" : result.TriggerStrategy.Id;
           

            string query = @"INSERT INTO ExecutionResult 
                (Symbol, Currency, Account, ContractType, TriggerStrategy, SubStrategy, Date, Timeframe, Type, Exchange)
                VALUES (@Symbol, 
                        @Currency,
                        @Account,
                        @ContractType, 
                        @TriggerStrategy, 
                        @SubStrategy, 
                        '" + sqlDate + @"',
                        '" + result.ExecutionTf.ToString() + @"',
                        '" + result.ResultType.ToString() + @"',
                        @Exchange)";

            ExecNonQuery(query, ResultParameters(result, accountId, sqlTriggerStrategy, sqlSubStrategy));
        }

        /// <summary>
        /// Rewrites Volume and the current stop and target lists of the newest open entry row for
        /// this symbol, currency, contract type and account. The Initial columns are untouched, so
        /// GetTradeInitialCloses still returns the original plan. An empty order list clears its
        /// column to empty text.
        /// </summary>
        public void UpdateTrade(ExecutorTrade trade, string accountId)
        {
            string stopsStr = String.Join(",", trade.StopOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));
            string targetsStr = String.Join(",", trade.TargetOrders.Select(x => x.Id?.ToString() + ":" + x.ClosePrice.ToString() + ":" + x.CloseVolume.ToString()));

            // The TOP 1 with ORDER BY Date desc inside the CTE selects the newest matching row,
            // and the update through the CTE changes only that row.
            string query = @";WITH CTE AS 
                        ( 
                        SELECT TOP 1 * 
                        FROM dbo.TradeHistory 
                        WHERE Symbol = @Symbol 
                            AND Closed is NULL
                            AND Currency = @Currency
                            AND ContractType = @ContractType
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            AND Account = @Account
                        ORDER BY Date desc
                        ) 
                        UPDATE CTE SET Volume='" + trade.Volume.ToString() + "', StopPrices=@StopPrices, TargetPrices=@TargetPrices";

            ExecNonQuery(query, TextParameter("@Symbol", trade.Instrument.Symbol),
                TextParameter("@Currency", trade.Instrument.ContractInformation.Currency),
                TextParameter("@ContractType", trade.Instrument.ContractInformation.Type),
                TextParameter("@Account", accountId),
                TextParameter("@StopPrices", stopsStr),
                TextParameter("@TargetPrices", targetsStr));
        }

        /// <summary>
        /// Records the fill time of a pending limit or stop entry. It looks for the newest open row
        /// of those four types with the same symbol, currency, contract type, entry price and
        /// volume, and writes LimitFillDate there. The IF EXISTS guard skips the update when
        /// nothing matches. GetOpenTradesFromDB and GetHistoricalTrades then report the trade as
        /// Open instead of PendingExecution.
        /// </summary>
        public void LogLimitExecution(ExecutorTrade trade)
        {
            string sql = string.Format(@"IF EXISTS ( 
                                 SELECT TOP 1 * 
                                    FROM dbo.TradeHistory 
                                    WHERE Symbol = @Symbol 
                                        AND Closed is NULL
                                        AND Currency = @Currency
                                        AND ContractType = @ContractType
                                        AND (Type = '{0}' 
                                            OR Type = '{1}'
                                            OR Type = '{2}'
                                            OR Type = '{3}')
                                        AND EntryPrice = '{4}'
                                        AND Volume = '{5}'
                                    ORDER BY Date desc
                                 )
                                 BEGIN
                                     ;WITH CTE AS 
                                     ( 
                                     SELECT TOP 1 * 
                                     FROM dbo.TradeHistory 
                                     WHERE Symbol = @Symbol 
                                         AND Closed is NULL
                                         AND Currency = @Currency
                                         AND ContractType = @ContractType
                                         AND (Type = '{0}' 
                                             OR Type = '{1}'
                                             OR Type = '{2}'
                                             OR Type = '{3}')
                                         AND EntryPrice = '{4}'
                                         AND Volume = '{5}'
                                     ORDER BY Date desc
                                     ) 
                                     UPDATE CTE SET LimitFillDate='{6}'
                                 END",
                                VelteTecExecResultType.BuyLimit.ToString(), VelteTecExecResultType.SellLimit.ToString(), VelteTecExecResultType.SellStop.ToString(), VelteTecExecResultType.BuyStop.ToString(), trade.LimitEntryPrice, trade.Volume,
                                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            ExecNonQuery(sql, TextParameter("@Symbol", trade.Instrument.Symbol),
                TextParameter("@Currency", trade.Instrument.ContractInformation.Currency),
                TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));
        }

        /// <summary>
        /// Marks the newest open entry for a symbol and contract type as closed: Closed becomes
        /// 'true', and the close price and time are stored. The note is appended with a "; "
        /// separator, so a null Note and note "stopped" give "stopped; ", while the default empty
        /// note appends just "; ". Currency and account are not part of the match.
        /// </summary>
        public void LogTradeClose(string symbol, double closePrice, string note = "", string type = "STK")
        {
            string closeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            string sql = string.Format(@"IF EXISTS ( SELECT TOP 1 Date from TradeHistory WHERE SYMBOL = @Symbol 
                                        AND Closed is NULL
                                        AND ContractType = @ContractType
                                        AND (Type = '{0}' OR Type = '{1}' OR Type = '{2}' OR Type = '{3}' OR Type = '{4}'OR Type = '{5}')
                                        ORDER BY [Date] DESC )
                            BEGIN
                                UPDATE TradeHistory
                                     SET Closed='true', ClosePrice='{6}', CloseDate='{7}', Note = ISNULL(Note, '') + @Note + '; '
                                         WHERE ([Symbol] = @Symbol AND ContractType = @ContractType AND 
                                         [Date] = (SELECT TOP 1 Date from TradeHistory 
                                                   WHERE SYMBOL = @Symbol 
                                                   AND ContractType = @ContractType
                                                   AND Closed is NULL AND (Type = '{0}' OR Type = '{1}' OR Type = '{2}' OR Type = '{3}' OR Type = '{4}'OR Type = '{5}')
                                                   ORDER BY [Date] DESC))
                            END",
                            VelteTecExecResultType.BuyLimit.ToString(), VelteTecExecResultType.SellLimit.ToString(), VelteTecExecResultType.GoLongMarket.ToString(), VelteTecExecResultType.GoShortMarket.ToString(), VelteTecExecResultType.SellStop.ToString(), VelteTecExecResultType.BuyStop.ToString(), closePrice, closeDate);

            ExecNonQuery(sql, TextParameter("@Symbol", symbol), TextParameter("@ContractType", type), TextParameter("@Note", note));
        }

        /// <summary>
        /// Records that one stop or target of the newest open entry was filled. Both order lists of
        /// that row are parsed, and the order whose Id text equals filledOrderId is found, checking
        /// stops first and then targets, so a target with the same Id wins. For example,
        /// filledOrderId 12 matches "12:95:10", since 12 as a double prints as "12". The Id is
        /// appended to FilledStopsTargets, giving "12," on an empty column, and a note is added. No
        /// update runs when nothing matches.
        /// </summary>
        public void LogTargetStopExecution(ExecutorTrade trade, int filledOrderId, double execPrice)
        {
            string sql = @"SELECT TOP 1 * from TradeHistory WHERE SYMBOL = @Symbol 
                            AND Closed is NULL
                            AND ContractType = @ContractType
                            AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' 
                                OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'
                                OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                            ORDER BY [Date] DESC";

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@Symbol", trade.Symbol));
                command.Parameters.Add(TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));

                List<LimitClose> targets = new List<LimitClose>();
                List<LimitClose> stops = new List<LimitClose>();

                // A parsing or query error is logged here, and the lists keep whatever was parsed
                // before it.
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    DataTable table = new DataTable();
                    da.Fill(table);

                    List<string> mergedTargets = new List<string>();
                    List<string> mergedStops = new List<string>();

                    if (table.Rows.Count > 0)
                    {

                        foreach (DataRow row in table.Rows)
                        {
                            mergedTargets.AddRange(row["TargetPrices"].ToString().Split(',').ToList());
                            mergedStops.AddRange(row["StopPrices"].ToString().Split(',').ToList());
                        }

                        mergedTargets = mergedTargets.Where(x => x != "").ToList();
                        mergedStops = mergedStops.Where(x => x != "").ToList();
                    }

                    if (mergedTargets.Count > 0)
                    {
                        foreach (string order in mergedTargets)
                        {
                            var existing = new LimitClose();
                            existing.Id = double.Parse(order.Split(':').ToList()[0]);
                            existing.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                            existing.CloseVolume = double.Parse(order.Split(':').ToList()[2]);
                            targets.Add(existing);
                        }
                    }


                    if (mergedStops.Count > 0)
                    {
                        foreach (string order in mergedStops)
                        {
                            var existing = new LimitClose();
                            existing.Id = double.Parse(order.Split(':').ToList()[0]);
                            existing.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                            existing.CloseVolume = double.Parse(order.Split(':').ToList()[2]);
                            stops.Add(existing);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }

                LimitClose filledOrder = null;
                if (stops.Any(x => x.Id.ToString() == filledOrderId.ToString()))
                {
                    filledOrder = stops.Where(x => x.Id.ToString() == filledOrderId.ToString()).First();
                }

                if (targets.Any(x => x.Id.ToString() == filledOrderId.ToString()))
                {
                    filledOrder = targets.Where(x => x.Id.ToString() == filledOrderId.ToString()).First();
                }

                if (filledOrder != null)
                {
                    if (filledOrder.CloseVolume >= trade.Volume)
                    {
                        string closeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        sql = @"UPDATE TradeHistory
                                 SET FilledStopsTargets = ISNULL(FilledStopsTargets, '') + '" + filledOrder.Id.ToString() + @",', Note = ISNULL(Note, '') + 'Target or stop filled. Id: " + filledOrder.Id.ToString() + @"; '
                                 WHERE ([Symbol] = @Symbol 
                                    AND [Date] = (SELECT TOP 1 Date from TradeHistory 
                                                  WHERE SYMBOL = @Symbol 
                                                  AND ContractType = @ContractType
                                                  AND Closed is NULL AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                                                  AND (StopPrices like '%" + filledOrderId.ToString() + @":%' OR TargetPrices like '%" + filledOrderId.ToString() + @":%')
                                                  ORDER BY [Date] DESC))";
                    }
                    else
                        sql = @"UPDATE TradeHistory
                                 SET FilledStopsTargets = ISNULL(FilledStopsTargets, '') + '" + filledOrder.Id.ToString() + @",', Note = ISNULL(Note, '') + 'Target or stop filled. Id: " + filledOrder.Id.ToString() + @"; '
                                 WHERE ([Symbol] = @Symbol 
                                    AND [Date] = (SELECT TOP 1 Date from TradeHistory 
                                                  WHERE SYMBOL = @Symbol 
                                                  AND ContractType = @ContractType
                                                  AND Closed is NULL AND (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                                                  AND (StopPrices like '%" + filledOrderId.ToString() + @":%' OR TargetPrices like '%" + filledOrderId.ToString() + @":%')
                                                  ORDER BY [Date] DESC))";


                    ExecNonQuery(sql, TextParameter("@Symbol", trade.Symbol), TextParameter("@ContractType", trade.Instrument.ContractInformation.Type));
                }
            }
        }

        /// <summary>
        /// Returns true when an equivalent entry or Close was already recorded in the current
        /// window. The match uses symbol, currency, type, trigger and sub strategy, timeframe and
        /// account, and options are excluded. The window runs back by the result's timeframe when
        /// tradeExec is set: m5 looks back five minutes, D starts at midnight, W at the start of
        /// the week counted from Sunday, M one month back. Without tradeExec it starts at midnight.
        /// Other result types, and query errors, return false.
        /// </summary>
        public bool IsDuplicateTrade(VelteTecResult result, string accountId, bool tradeExec = true)
        {
            if (result.ResultType == VelteTecExecResultType.GoLongMarket || result.ResultType == VelteTecExecResultType.GoShortMarket ||
                result.ResultType == VelteTecExecResultType.BuyLimit || result.ResultType == VelteTecExecResultType.SellLimit ||
                result.ResultType == VelteTecExecResultType.BuyStop || result.ResultType == VelteTecExecResultType.SellStop ||
                result.ResultType == VelteTecExecResultType.Close)
            {
                //we want to stop duplicate trades from entering the database and the execution
                //this limit normaly applies only for trade execution but some strategies are going to be only main executors
                //in this case we need to make sure that the strategy is not executed several times for no reason in a single day
                DateTime limit = new DateTime();
                // A timeframe missing from the switch leaves limit at the default DateTime, so
                // every matching row ever stored counts as a duplicate.
                if (tradeExec)
                {
                    switch (result.ExecutionTf)
                    {
                        case Timeframes.m1:
                            limit = DateTime.Now.AddMinutes(-1);
                            break;
                        case Timeframes.m5:
                            limit = DateTime.Now.AddMinutes(-5);
                            break;
                        case Timeframes.m15:
                            limit = DateTime.Now.AddMinutes(-15);
                            break;
                        case Timeframes.m30:
                            limit = DateTime.Now.AddMinutes(-30);
                            break;
                        case Timeframes.h1:
                            limit = DateTime.Now.AddHours(-1);
                            break;
                        case Timeframes.h4:
                            limit = DateTime.Now.AddHours(-4);
                            break;
                        case Timeframes.D:
                            limit = DateTime.Now.StartOfDay();
                            break;
                        case Timeframes.W:
                            limit = DateTime.Now.StartOfWeek(DayOfWeek.Sunday);
                            break;
                        case Timeframes.M:
                            limit = DateTime.Now.AddMonths(-1);
                            break;
                    }
                }
                else
                {
                    limit = DateTime.Now.StartOfDay();
                }

                string subStrategy = result.TriggerSubStrategy == null ? "Undefined" : result.TriggerSubStrategy.ToString();
                string triggerStrategy = result.TriggerStrategy == null ? "Undefined" : result.TriggerStrategy.Id;

                using (SqlCommand command = connection.CreateCommand())
                {
                    // Dates are compared as text. This works because Date and CloseDate are
                    // written in the same fixed "yyyy-MM-dd HH:mm:ss.fff" format as limit. The sub
                    // strategy is compared in its full text form, which is how LogTrade stores it.
                    command.CommandText = @"SELECT COUNT(*) FROM TradeHistory 
                                 WHERE ((Date >= '" + limit.ToString("yyyy-MM-dd HH:mm:ss.fff") + @"' 
                                        OR CloseDate >= '" + limit.ToString("yyyy-MM-dd HH:mm:ss.fff") + @"')
                                     AND Symbol = @Symbol
                                     AND Currency = @Currency
                                     AND ContractType != 'OPT'
                                     AND Type = '" + result.ResultType.ToString() + @"'
                                     AND TriggerStrategy = @TriggerStrategy
                                     AND SubStrategy = @SubStrategy
                                     AND Timeframe = '" + result.ExecutionTf.ToString() + @"'
                                     AND Account = @Account)";
                    command.Parameters.Add(TextParameter("@Symbol", result.Instrument.Symbol));
                    command.Parameters.Add(TextParameter("@Currency", result.Instrument.ContractInformation.Currency));
                    command.Parameters.Add(TextParameter("@TriggerStrategy", triggerStrategy));
                    command.Parameters.Add(TextParameter("@SubStrategy", subStrategy));
                    command.Parameters.Add(TextParameter("@Account", accountId));

                    try
                    {
                        int exists = Convert.ToInt32(command.ExecuteScalar());
                        if (exists > 0)
                        {
                            LogMessenger.AppendInfo($"Duplicate check did not pass for {result.Instrument.Symbol} trade. Excluding from execution.");
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessenger.AppendError(ex.Message);
                        LogMessenger.AppendError(command.CommandText);
                    }
                }
            }

            return false;
        }
        #endregion

        #region Extra

        /// <summary>
        /// Parses a CREATE TABLE script with the ScriptDom parser and, for each column the table
        /// lacks, runs ALTER TABLE ADD. Adding "Fee float" to the TradeHistory script therefore
        /// adds that column once to older databases. Constraints such as primary keys are not
        /// column definitions and are not added. NOT NULL is dropped, so added columns are nullable
        /// and existing rows need no default. Every statement is cast to CreateTableStatement, so
        /// the script must contain only CREATE TABLE.
        /// </summary>
        private void TryAddNewColumns(string query)
        {
            TSql120Parser parser = new TSql120Parser(false);
            IList<ParseError> errors;
            TSqlFragment fragment = parser.Parse(new StringReader(query), out errors);

            TSqlScript sqlScript = fragment as TSqlScript;
            foreach (var batch in sqlScript.Batches)
            {
                foreach (TSqlStatement statement in batch.Statements)
                {
                    var createTableStatement = (CreateTableStatement)statement;
                    var tableName = createTableStatement.SchemaObjectName.BaseIdentifier.Value;
                    foreach (var column in createTableStatement.Definition.ColumnDefinitions)
                    {
                        var columnName = column.ColumnIdentifier.Value;
                        // Only the type's base name is kept, so lengths and precision are dropped
                        // except for nvarchar below. An int or float column is added as plain int
                        // or float.
                        var columnType = column.DataType.Name.BaseIdentifier.Value;
                        if (columnType == "nvarchar")
                        {
                            // A missing nvarchar column is added with the length the script
                            // declares, or as nvarchar(128) when none is given. An existing column
                            // that needs another length has to be widened by a numbered step in
                            // UpgradeDBToVersion.
                            var sqlType = column.DataType as SqlDataTypeReference;
                            var length = sqlType != null && sqlType.Parameters.Count > 0
                                ? (sqlType.Parameters[0] is MaxLiteral ? "max" : sqlType.Parameters[0].Value)
                                : "128";
                            columnType = "nvarchar(" + length + ")";
                        }
                        var alterStatement = @"IF NOT EXISTS(
                                       SELECT *
                                       FROM INFORMATION_SCHEMA.COLUMNS
                                       WHERE 
                                         TABLE_NAME = '" + tableName + @"'
                                         AND COLUMN_NAME = '" + columnName + @"')
                                     BEGIN
                                       ALTER TABLE " + tableName + @"
                                         ADD " + columnName + @" " + columnType + @"
                                     END;";
                        ExecNonQuery(alterStatement);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the price table if it is missing, then reports whether it holds at least one
        /// row. It returns false on an empty table or on any error.
        /// </summary>
        public bool TableHasData(string tf, string symbol, string currency)
        {
            symbol = SymbolContainsSpaceOrDot(symbol);
            var historicalTable = "Historical" + tf + symbol + currency;
            if(!TableExists(historicalTable))
            {
                TryCreateHistoricalTable(symbol, currency, tf);
            }

            string sql = "select count(*) from " + QuoteName(historicalTable);
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    int count = (int)command.ExecuteScalar();
                    if (count > 0)
                    {
                        return true;
                    }
                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the newest bar time, found by ordering the fixed-width date text. An empty table
        /// makes ExecuteScalar return null, the parse then throws and is logged, and the default
        /// DateTime is returned, as it is for a missing table.
        /// </summary>
        public DateTime GetLastBarDate(string tf, string symbol, string currency)
        {
            symbol = SymbolContainsSpaceOrDot(symbol);
            var historicalTable = "Historical" + tf + symbol + currency;

            string sql = "select top 1 Date from " + QuoteName(historicalTable) + " order by Date desc";
            DateTime result = new DateTime();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                try
                {
                    string dateString = (string)command.ExecuteScalar();
                    result = DateTime.ParseExact(dateString, "yyyy-MM-dd HH-mm-ss", null);
                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the bars stored for one exchange and currency, with DISTINCT removing identical
        /// rows. They are read newest first and returned oldest first. Dates are parsed in
        /// "yyyy-MM-dd HH-mm-ss" form and Volume as a long. On an error it returns the bars parsed
        /// so far, and a missing table gives an empty list.
        /// </summary>
        public List<OHLCEntry> GetHistory(string symbol, string tf, string exchange, string currency)
        {
            symbol = SymbolContainsSpaceOrDot(symbol);
            var historicalTable = "Historical" + tf + symbol + currency;

            string sql = "select DISTINCT Date, O, H, L, C, Volume from " + QuoteName(historicalTable) + @" WHERE ([Exchange] = @Exchange AND [Currency] = @Currency) ORDER BY Date desc";
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(TextParameter("@Exchange", exchange));
                command.Parameters.Add(TextParameter("@Currency", currency));

                List<OHLCEntry> results = new List<OHLCEntry>();
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    DataTable table = new DataTable();
                    da.Fill(table);

                    foreach (DataRow row in table.Rows)
                    {
                        OHLCEntry entry = new OHLCEntry()
                        {
                            Date = DateTime.ParseExact(row["Date"].ToString(), "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture),
                            Open = double.Parse(row["O"].ToString(), CultureInfo.InvariantCulture),
                            High = double.Parse(row["H"].ToString(), CultureInfo.InvariantCulture),
                            Low = double.Parse(row["L"].ToString(), CultureInfo.InvariantCulture),
                            Close = double.Parse(row["C"].ToString(), CultureInfo.InvariantCulture),
                            Volume = long.Parse(row["Volume"].ToString())
                        };

                        results.Add(entry);
                    }
                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }

                return results.OrderBy(x => x.Date).ToList();
            }
        }

        /// <summary>
        /// Rebuilds trades from every entry row, or from one instrument's rows when it is given.
        /// Each row is converted inside its own try, so a row that fails to parse is reported as
        /// corrupt and skipped while the others are kept. Close price and date are read only for
        /// rows with Closed set to 'true'. Current and initial order lists are parsed from their
        /// "id:price:volume" text and added through the trade's own Add methods.
        /// </summary>
        public List<ExecutorTrade> GetHistoricalTrades(Instrument instrument = null)
        {
            List<ExecutorTrade> results = new List<ExecutorTrade>();

            string sql = @"SELECT * FROM TradeHistory 
                                 WHERE ( (Type = '" + VelteTecExecResultType.BuyLimit.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.SellLimit.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.GoLongMarket.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.GoShortMarket.ToString() + @"' OR 
                                            Type = '" + VelteTecExecResultType.SellStop.ToString() + @"'OR 
                                            Type = '" + VelteTecExecResultType.BuyStop.ToString() + @"')
                                        )";

            if(instrument != null)
            {
                // Appended after the closing parenthesis of the type filter, so the symbol and
                // contract type narrow the entry rows rather than joining the OR list.
                sql = sql + @" AND Symbol = @Symbol AND ContractType = @ContractType";
            }
       

            DataTable table = new DataTable();
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (instrument != null)
                {
                    command.Parameters.Add(TextParameter("@Symbol", instrument.Symbol));
                    command.Parameters.Add(TextParameter("@ContractType", instrument.ContractInformation.Type));
                }

                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(table);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }

                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        try
                        {
                            ExecutorTrade trade = new ExecutorTrade();
                            trade.Symbol = row["Symbol"].ToString();
                            // The instrument passed in, or null, is attached to every trade.
                            trade.Instrument = instrument;
                            trade.ExecutionDate = DateTime.ParseExact(row["Date"].ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
                            trade.Volume = double.Parse(row["Volume"].ToString());
                            // An entry row whose EntryPrice is null reads as empty text and gets
                            // 0.
                            trade.ExecutionPrice = row["EntryPrice"].ToString() != "" ? double.Parse(row["EntryPrice"].ToString()) : 0;
                            trade.InitiatorStrategyId = row["TriggerStrategy"].ToString();


                            var closed = row["Closed"].ToString();
                            bool isClosed;
                            if (closed == "true")
                            {
                                isClosed = true;
                            }
                            else
                            {
                                isClosed = false;
                            }

                            var tradeType = (VelteTecExecResultType)Enum.Parse(typeof(VelteTecExecResultType), row["Type"].ToString());
                            switch (tradeType)
                            {
                                case VelteTecExecResultType.BuyLimit:
                                case VelteTecExecResultType.BuyStop:
                                    trade.Side = TradeSides.Long;
                                    trade.Type = TradeTypes.Limit;
                                    trade.LimitEntryPrice = trade.ExecutionPrice;

                                    if (isClosed)
                                    {
                                        trade.State = TradeStates.Closed;
                                        trade.ClosePrice = double.Parse(row["ClosePrice"].ToString());
                                        trade.CloseDate = DateTime.ParseExact(row["CloseDate"].ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
                                    }
                                    else
                                    {
                                        if (row["LimitFillDate"].ToString() != null && row["LimitFillDate"].ToString() != "")
                                        {
                                            trade.State = TradeStates.Open;
                                        }
                                        else
                                        {
                                            trade.State = TradeStates.PendingExecution;
                                        }

                                        
                                    }
                                    break;
                                case VelteTecExecResultType.GoLongMarket:
                                    trade.Side = TradeSides.Long;
                                    trade.Type = TradeTypes.Market;

                                    if (!isClosed)
                                    {
                                        trade.State = TradeStates.Open;
                                    }
                                    else
                                    {
                                        trade.State = TradeStates.Closed;
                                        trade.ClosePrice = double.Parse(row["ClosePrice"].ToString());
                                        trade.CloseDate = DateTime.ParseExact(row["CloseDate"].ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
                                    }
                                    break;
                                case VelteTecExecResultType.SellLimit:
                                case VelteTecExecResultType.SellStop:
                                    trade.Side = TradeSides.Short;
                                    trade.Type = TradeTypes.Limit;

                                    if (isClosed)
                                    {
                                        trade.State = TradeStates.Closed;
                                        trade.ClosePrice = double.Parse(row["ClosePrice"].ToString());
                                        trade.CloseDate = DateTime.ParseExact(row["CloseDate"].ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
                                    }
                                    else
                                    {
                                        if (row["LimitFillDate"].ToString() != null && row["LimitFillDate"].ToString() != "")
                                        {
                                            trade.State = TradeStates.Open;
                                        }
                                        else
                                        {
                                            trade.State = TradeStates.PendingExecution;
                                        }
                                        
                                    }
                                    break;
                                case VelteTecExecResultType.GoShortMarket:
                                    trade.Side = TradeSides.Short;
                                    trade.Type = TradeTypes.Market;
                                    trade.LimitEntryPrice = trade.ExecutionPrice;

                                    if (!isClosed)
                                    {
                                        trade.State = TradeStates.Open;
                                    }
                                    else
                                    {
                                        trade.State = TradeStates.Closed;
                                        trade.ClosePrice = double.Parse(row["ClosePrice"].ToString());
                                        trade.CloseDate = DateTime.ParseExact(row["CloseDate"].ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
                                    }
                                    break;
                            }

                            var targets = row["TargetPrices"].ToString();
                            if (targets.Length > 0)
                            {
                                var orderList = targets.Split(',').ToList();
                                orderList = orderList.Where(x => x != "").ToList();

                                foreach (string order in orderList)
                                {
                                    var targetEntry = new LimitClose();
                                    targetEntry.Id = double.Parse(order.Split(':').ToList()[0]);
                                    targetEntry.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                                    targetEntry.CloseVolume = double.Parse(order.Split(':').ToList()[2]);

                                    trade.AddTargetHistorical(targetEntry);
                                }
                            }

                            var stops = row["StopPrices"].ToString();
                            if (stops.Length > 0)
                            {
                                var orderList = stops.Split(',').ToList();
                                orderList = orderList.Where(x => x != "").ToList();

                                foreach (string order in orderList)
                                {
                                    var stopEntry = new LimitClose();
                                    stopEntry.Id = double.Parse(order.Split(':').ToList()[0]);
                                    stopEntry.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                                    stopEntry.CloseVolume = double.Parse(order.Split(':').ToList()[2]);

                                    trade.AddStopHistorical(stopEntry);
                                }
                            }

                            var targetInitials = row["InitialTargets"].ToString();
                            if (targetInitials.Length > 0)
                            {
                                var orderList = targetInitials.Split(',').ToList();
                                orderList = orderList.Where(x => x != "").ToList();

                                foreach (string order in orderList)
                                {
                                    var targetEntry = new LimitClose();
                                    targetEntry.Id = double.Parse(order.Split(':').ToList()[0]);
                                    targetEntry.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                                    targetEntry.CloseVolume = double.Parse(order.Split(':').ToList()[2]);

                                    trade.AddInitialTarget(targetEntry);
                                }
                            }

                            var stopsInitials = row["InitialStops"].ToString();
                            if (stopsInitials.Length > 0)
                            {
                                var orderList = stopsInitials.Split(',').ToList();
                                orderList = orderList.Where(x => x != "").ToList();

                                foreach (string order in orderList)
                                {
                                    var stopEntry = new LimitClose();
                                    stopEntry.Id = double.Parse(order.Split(':').ToList()[0]);
                                    stopEntry.ClosePrice = double.Parse(order.Split(':').ToList()[1]);
                                    stopEntry.CloseVolume = double.Parse(order.Split(':').ToList()[2]);

                                    trade.AddInitialStop(stopEntry);
                                }
                            }

                            results.Add(trade);
                        }
                        catch (Exception)
                        {
                            LogMessenger.AppendError("Corrupt " + row["Symbol"].ToString() + " historical trade found.");
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gathers the historical trades of each instrument in turn, then keeps only those whose
        /// InitiatorStrategyId equals the Id of one of the given strategies. A trade whose strategy
        /// is not in that list is dropped.
        /// </summary>
        public List<ExecutorTrade> GetHistoricalTrades(List<Instrument> instruments, List<VelteTec> strategies)
        {
            List<ExecutorTrade> trades = new List<ExecutorTrade>();

            foreach (Instrument instrument in instruments)
            {
                var instrumentTrades = GetHistoricalTrades(instrument);
                trades.AddRange(instrumentTrades);
            }

            //only show the trades that are invoked from one of the strategies loaded in our portfolio
            //this will not include any historical trades from old strategies
            trades = trades.Where(x => strategies.Select(z => z.Id).Distinct().Contains(x.InitiatorStrategyId)).ToList();

            return trades;
        }

        /// <summary>
        /// Turns a null value into an empty string, so parameters are always supplied and key
        /// columns such as Exchange receive text instead of NULL.
        /// </summary>
        SqlParameter TextParameter(string name, string value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// The seven parameters shared by LogTrade, LogResult and IsDuplicateTrade-style inserts.
        /// Their names must match the @ placeholders in those statements.
        /// </summary>
        SqlParameter[] ResultParameters(VelteTecResult result, string accountId, string triggerStrategy, string subStrategy)
        {
            return new SqlParameter[]
            {
                TextParameter("@Symbol", result.Instrument.Symbol),
                TextParameter("@Currency", result.Instrument.ContractInformation.Currency),
                TextParameter("@Account", accountId),
                TextParameter("@ContractType", result.Instrument.ContractInformation.Type),
                TextParameter("@TriggerStrategy", triggerStrategy),
                TextParameter("@SubStrategy", subStrategy),
                TextParameter("@Exchange", result.Instrument.ContractInformation.Exchange)
            };
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, like T-SQL QUOTENAME; for
        /// example "a]b" becomes "[a]]b]". Table names built from symbols pass through this before
        /// they are put into SQL text.
        /// </summary>
        string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Runs a command on the shared connection and returns the affected row count, or -1 when
        /// the command fails. Failures are logged with the SQL text instead of thrown, so callers
        /// continue after a failed statement.
        /// </summary>
        int ExecNonQuery(string sql, params SqlParameter[] parameters)
        {
            int result = -1;

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);

                try
                {
                    result = command.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
                catch (Exception ex)
                {
                    LogMessenger.AppendError(ex.Message);
                    LogMessenger.AppendError(sql);
                }
            }

            return result;
        }
        #endregion
    }
}
