/*
 * Keeps log entries in a text file, one entry per line with fields joined by '^', and mirrors them
 * in a static in-memory collection that Add and Query load from the file on first use. Add appends
 * a line and also adds the entry to the cached copy. Query filters, sorts and trims the cached
 * copy instead of rereading the file. ClearLogs deletes the file and drops the cache, so the next
 * call starts empty. The filename and the cache are static, so every instance shares them, and the
 * latest constructor call decides which file later calls use.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RalbeBexCommon.ObjectModel;
using RalbeBexCommon.Properties;

namespace RalbeBexCommon.Logging
{
    internal class LogStoreFileDataAccessor : ILogStoreDataAccessor
    {
        /// <summary>
        /// Field separator. The message is the last field, so a '^' inside the message survives the
        /// limited split in ReadLogFile, but the alias, host and source must not contain it.
        /// </summary>
        private const char _separator = '^';
        private static Collection<LogMessage> _messages;
        private static string _filename;

        public LogStoreFileDataAccessor(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename", Resources.LogFileNameNull);
            }

            // Whitespace is trimmed before the empty check, so a name made only of spaces is
            // rejected.
            _filename = filename.Trim();
            if (_filename == string.Empty)
            {
                throw new ArgumentException(Resources.FileNameIsEmpty, "filename");
            }
        }

        public void Add(LogMessage logMessage)
        {
            if (_messages == null)
            {
                // The cache is loaded before the append because loading afterwards would read the
                // new line from the file and then add the same entry a second time below.
                _messages = ReadLogFile();
            }

            using (TextWriter tw = new StreamWriter(_filename, true, Encoding.UTF8))
            {
                // Regex.Escape turns line breaks and tabs in the message into escape sequences,
                // which keeps each entry on one line, and ReadLogFile reverses this with
                // Regex.Unescape. The timestamp is written in the current culture's default
                // format, which drops fractions of a second, so entries reloaded from the file are
                // coarser than the cached ones.
                tw.WriteLine("{0}{6}{1}{6}{2}{6}{3}{6}{4}{6}{5}", logMessage.TimeStamp, logMessage.Alias, logMessage.Host,
                             logMessage.Source, logMessage.Type, Regex.Escape(logMessage.LogMessageString), _separator);

                tw.Close();
            }

            _messages.Add(logMessage);
        }

        public Collection<LogMessage> Query(DateTime? startDate, DateTime? endDate,
                                                   LogMessageType? type, string source, string alias,
                                                   int? maxRecords, out int totalCount)
        {
            if (_messages == null)
            {
                _messages = ReadLogFile();
            }

            // build the query
            System.Collections.Generic.IEnumerable<LogMessage> results = BuildQuery(startDate, endDate, type, source, alias);

            totalCount = results.Count();
            // totalCount is the number of matches before trimming. For example, 10 matches with
            // maxRecords 3 give totalCount 10 and the 3 newest entries, and a maxRecords of 0 or
            // less returns an empty collection.
            if (maxRecords == null || totalCount <= (int)maxRecords)
            {
                return new Collection<LogMessage>(results.ToList());
            }

            var logs = new Collection<LogMessage>();
            // TakeWhile checks the count of the collection being filled, so enumeration stops once
            // maxRecords entries have been added.
            foreach (LogMessage message in results.TakeWhile(message => logs.Count < maxRecords))
            {
                logs.Add(message);
            }

            return logs;
        }

        public void ClearLogs()
        {
            File.Delete(_filename);
            // Clearing the cache makes the next Add or Query read the file again, and since the
            // file is now gone that read yields an empty collection.
            _messages = null;
        }

        /// <summary>
        /// Composes deferred LINQ filters over the static cache, adding each filter only when its
        /// argument is non-null, so a null argument means no restriction. Text filters are
        /// case-insensitive substring matches, so an empty string matches everything. Dates are
        /// compared by day only, which makes both bounds inclusive: an endDate of 5 March 09:00
        /// still admits an entry from 5 March 23:59. Results come newest first, and nothing runs
        /// until the caller enumerates them.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<LogMessage> BuildQuery(DateTime? startDate, DateTime? endDate,
                                                                            LogMessageType? type, string source, string alias)
        {
            System.Collections.Generic.IEnumerable<LogMessage> query =
                // http://msdn.microsoft.com/en-us/library/9eekhta0.aspx
                from message in _messages
                select message;

            if (source != null)
            {
                query = from w in query
                        where w.Source.IndexOf(source, StringComparison.InvariantCultureIgnoreCase) != -1
                        select w;
            }

            if (alias != null)
            {
                query = from w in query
                        where w.Alias.IndexOf(alias, StringComparison.InvariantCultureIgnoreCase) != -1
                        select w;
            }

            if (startDate != null)
            {
                query = from w in query
                        where w.TimeStamp.Date >= startDate.Value.Date
                        select w;
            }

            if (endDate != null)
            {
                query = from w in query
                        where w.TimeStamp.Date <= endDate.Value.Date
                        select w;
            }

            if (type != null)
            {
                query = from w in query
                        where w.Type == type.Value
                        select w;
            }

            query = from w in query
                    orderby w.TimeStamp descending
                    select w;

            return query;
        }

        private static Collection<LogMessage> ReadLogFile()
        {
            var messages = new Collection<LogMessage>();

            // A missing file, as after ClearLogs, yields an empty collection.
            if (!File.Exists(_filename))
            {
                return messages;
            }

            using (var sr = new StreamReader(_filename))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // A limit of 6 parts keeps any '^' in the message text inside the last field.
                    // A line with fewer than six fields makes the indexing below throw.
                    string[] parts = line.Split(new[] { _separator }, 6);

                    // The type name is parsed ignoring case, and the timestamp is parsed with the
                    // current culture, matching how Add wrote it.
                    var message = new LogMessage
                                      {
                                          TimeStamp = Convert.ToDateTime(parts[0]),
                                          Alias = parts[1],
                                          Host = parts[2],
                                          Source = parts[3],
                                          Type = (LogMessageType)Enum.Parse(typeof(LogMessageType), parts[4], true),
                                          LogMessageString = Regex.Unescape(parts[5])
                                      };

                    messages.Add(message);
                }
                sr.Close();
            }

            return messages;
        }
    }
}
