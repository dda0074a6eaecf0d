/*
 * Stores and queries log entries through LINQ to SQL, mapping LogMessage onto a table reached
 * through the connection string given to the constructor. Each public method opens its own
 * DataContext over a new SqlConnection, so the connection string is the only state shared between
 * calls. Query composes its filters as an IQueryable that the provider turns into SQL, following
 * the file accessor's rules: a null argument adds no filter, text matches are case-insensitive
 * substrings, dates are compared by day, and results come newest first.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq;
using RalbeBexCommon.ObjectModel;

namespace RalbeBexCommon.Logging
{
    internal class LogStoreSqlDataAccessor : ILogStoreDataAccessor
    {
        private readonly string _connectionString;

        public LogStoreSqlDataAccessor(string conn)
        {
            _connectionString = conn;
        }

        public void Add(LogMessage logMessage)
        {
            var db = new DataContext(new SqlConnection(_connectionString));
            var logs = db.GetTable<LogMessage>();
            // InsertOnSubmit only queues the row, and SubmitChanges sends it to the database.
            logs.InsertOnSubmit(logMessage);
            db.SubmitChanges();
        }

        public Collection<LogMessage> Query(DateTime? startDate, DateTime? endDate,
                                                   LogMessageType? type, string source, string alias,
                                                   int? maxRecords, out int totalCount)
        {
            Collection<LogMessage> logItems = new Collection<LogMessage>();

            DataContext db = new DataContext(new SqlConnection(_connectionString));
            System.Data.Linq.Table<LogMessage> logs = db.GetTable<LogMessage>();

            IQueryable<LogMessage> logsQuery = from message in logs
                                               select message;

            if (source != null)
            {
                // Lowercasing both sides gives a case-insensitive substring match inside the
                // generated SQL.
                logsQuery = logsQuery.Where(w => w.Source.ToLowerInvariant().Contains(source.ToLowerInvariant()));
            }

            if (alias != null)
            {
                logsQuery = logsQuery.Where(w => w.Alias.ToLowerInvariant().Contains(alias.ToLowerInvariant()));
            }

            if (startDate != null)
            {
                // Only the Date parts are compared, so each bound includes its whole day.
                logsQuery = logsQuery.Where(w => w.TimeStamp.Date >= startDate.Value.Date);
            }

            if (endDate != null)
            {
                logsQuery = logsQuery.Where(w => w.TimeStamp.Date <= endDate.Value.Date);
            }

            if (type != null)
            {
                logsQuery = logsQuery.Where(w => w.Type == type.Value);
            }

            logsQuery = logsQuery.OrderByDescending(w => w.TimeStamp);

            // Enumerating runs the query, and the loop stops reading rows once maxRecords entries
            // are collected. A maxRecords of 0 returns no entries.
            foreach (LogMessage message in logsQuery)
            {
                if (maxRecords != null && logItems.Count >= maxRecords)
                {
                    break;
                }
                logItems.Add(message);
            }

            // A separate count query gives the number of all matches, not just those returned. For
            // example, 50 matching rows with maxRecords 20 return 20 entries and a totalCount of
            // 50.
            totalCount = logsQuery.Count();

            return logItems;
        }

        public void ClearLogs()
        {
            var db = new DataContext(new SqlConnection(_connectionString));
            var entries = from l in db.GetTable<LogMessage>()
                          select l;

            var table = db.GetTable<LogMessage>();
            // Every row the query returns is marked for deletion, and SubmitChanges carries the
            // deletes out.
            table.DeleteAllOnSubmit(entries);
            db.SubmitChanges();
        }

        /// <summary>
        /// Builds the same filtered, newest-first query as Query, plus an optional case-insensitive
        /// match of ipAddress against Host. Here the null checks sit inside the where clauses, so a
        /// null argument makes that condition always true instead of omitting the condition from
        /// the query.
        /// </summary>
        private System.Collections.Generic.IEnumerable<LogMessage> BuildQuery(DataContext db, DateTime? startDate,
                                                                               DateTime? endDate,
                                                                               LogMessageType? type, string source, string alias, string ipAddress)
        {
            System.Data.Linq.Table<LogMessage> log = db.GetTable<LogMessage>();

            IQueryable<LogMessage> query = from message in log
                                           where source == null || message.Source.ToLowerInvariant().Contains(source.ToLowerInvariant())
                                           where alias == null || message.Alias.ToLowerInvariant().Contains(alias.ToLowerInvariant())
                                           where ipAddress == null || message.Host.ToLowerInvariant().Contains(ipAddress.ToLowerInvariant())
                                           select message;

            if (startDate != null)
            {
                query = query.Where(w => w.TimeStamp.Date >= startDate.Value.Date);
            }

            if (endDate != null)
            {
                query = query.Where(w => w.TimeStamp.Date <= endDate.Value.Date);
            }

            if (type != null)
            {
                query = query.Where(w => w.Type == type.Value);
            }

            query = query.OrderByDescending(w => w.TimeStamp);

            return query;
        }
    }
}
