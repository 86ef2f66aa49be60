/*
 * Loads the project queue from the autobid.db SQLite file for display, opening it read-only so
 * reading never creates or alters the database. Read resolves the path, probes the file to turn a
 * missing file or denied access into user-facing exceptions, then selects every project row in
 * status-priority order and maps each through ReadItem. Missing or blank values become "-" in
 * display fields and "" in raw fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace AutoBidShared
{
    /// <summary>
    /// Reads the project queue from the local AutoBid SQLite database.
    /// </summary>
    public static class ProjectDatabase
    {
        public const string DatabaseFileName = "autobid.db";

        /// <summary>
        /// A relative directory is resolved against the current directory before the file name is
        /// appended.
        /// </summary>
        public static string GetDatabasePath(string dataDirectory)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                throw new ArgumentException("Data directory is required.", "dataDirectory");
            }

            return Path.Combine(Path.GetFullPath(dataDirectory), DatabaseFileName);
        }

        public static IList<ProjectQueueItem> Read(string dataDirectory)
        {
            var databasePath = GetDatabasePath(dataDirectory);
            try
            {
                // The attributes are read only to probe existence and access; other I/O errors
                // propagate unchanged.
                File.GetAttributes(databasePath);
            }
            catch (FileNotFoundException)
            {
                throw new FileNotFoundException(
                    "项目数据库尚未创建，请确认 AutoBid 后台服务正在运行。",
                    databasePath);
            }
            catch (DirectoryNotFoundException)
            {
                throw new FileNotFoundException(
                    "项目数据库尚未创建，请确认 AutoBid 后台服务正在运行。",
                    databasePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(
                    "无权读取项目数据库，请修复 C:\\ProgramData\\AutoBid 的访问权限。",
                    ex);
            }

            var items = new List<ProjectQueueItem>();
            // Read-only with FailIfMissing, so a file removed after the probe fails to open
            // instead of being created empty.
            using (var connection = OpenConnection(
                       databasePath,
                       true,
                       true))
            using (var command = connection.CreateCommand())
            {
                // Status order is running, pending, scheduled, failed, done, then any other value;
                // within one status the largest updated_at comes first, as SQLite compares the
                // stored values.
                command.CommandText = @"
SELECT project_key, transaction_code, task_id, project_name, current_step, current_step_status,
       planned_task, planned_task_time, result_alert, clarification_status,
       bid_opening_time, updated_at, file_path, bidgen_content
FROM project
ORDER BY CASE current_step_status
           WHEN 'running' THEN 5
           WHEN 'pending' THEN 4
           WHEN 'scheduled' THEN 3
           WHEN 'failed' THEN 2
           WHEN 'done' THEN 1
           ELSE 0
         END DESC,
         updated_at DESC;";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(ReadItem(reader));
                    }
                }
            }

            return items;
        }

        private static SQLiteConnection OpenConnection(
            string databasePath,
            bool readOnly,
            bool failIfMissing)
        {
            // DefaultTimeout is in seconds; the caller owns and disposes the opened connection.
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = databasePath,
                Version = 3,
                ReadOnly = readOnly,
                FailIfMissing = failIfMissing,
                DefaultTimeout = 5
            };
            var connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// updated_at is parsed with the current culture; if that fails UpdatedAtValue stays
        /// DateTime.MinValue while UpdatedAt still shows the raw text or "-".
        /// </summary>
        private static ProjectQueueItem ReadItem(IDataRecord reader)
        {
            var updated = ReadString(reader, "updated_at");
            DateTime updatedValue;
            DateTime.TryParse(updated, out updatedValue);
            // ProjectKey, FilePath and BidgenContent keep "" for missing values, and the internal
            // fields other than UpdatedAtValue stay at their defaults.
            return new ProjectQueueItem
            {
                ProjectKey = ReadString(reader, "project_key"),
                TransactionCode = DisplayValue(reader, "transaction_code"),
                TaskId = DisplayValue(reader, "task_id"),
                ProjectName = DisplayValue(reader, "project_name"),
                CurrentStep = DisplayValue(reader, "current_step"),
                Status = DisplayValue(reader, "current_step_status"),
                PlannedTask = DisplayValue(reader, "planned_task"),
                PlannedTaskTime = DisplayValue(reader, "planned_task_time"),
                ResultAlert = DisplayValue(reader, "result_alert"),
                ClarificationStatus = DisplayValue(reader, "clarification_status"),
                BidOpeningTime = ProjectQueueReader.FormatDisplayDateTime(
                    ReadString(reader, "bid_opening_time")),
                UpdatedAt = string.IsNullOrWhiteSpace(updated) ? "-" : updated,
                UpdatedAtValue = updatedValue,
                FilePath = ReadString(reader, "file_path"),
                BidgenContent = ReadString(reader, "bidgen_content")
            };
        }

        private static string DisplayValue(IDataRecord reader, string name)
        {
            var value = ReadString(reader, name);
            return string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        /// <summary>
        /// GetOrdinal throws if the query lacks the column; SQL NULL becomes "" and other values
        /// convert with the invariant culture.
        /// </summary>
        private static string ReadString(IDataRecord reader, string name)
        {
            var ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal)
                ? ""
                : Convert.ToString(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }
    }
}
