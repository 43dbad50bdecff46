using System;
using System.Collections.Specialized;
using Serilog;
using Serilog.Events;

namespace IXVEVO.Logging.Serilog
{
    /// <summary>
    /// Configures Serilog's static logger from name/value options.
    /// </summary>
    public static class LogInit
    {
        /// <summary>
        /// Reads "logging:level" (a Serilog level name, Information when absent or unknown),
        /// "logging:destination" ("Files" writes to a file) and "logging:filePath" (the file).
        /// The previous static logger is flushed and closed first, so its file is released.
        /// </summary>
        public static void CreateLogger(NameValueCollection options)
        {
            LogEventLevel level;
            if (!Enum.TryParse(options["logging:level"], true, out level))
            {
                level = LogEventLevel.Information;
            }

            var configuration = new LoggerConfiguration().MinimumLevel.Is(level);
            string filePath = options["logging:filePath"];
            if (string.Equals(options["logging:destination"], "Files", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(filePath))
            {
                configuration = configuration.WriteTo.File(filePath);
            }

            Log.CloseAndFlush();
            Log.Logger = configuration.CreateLogger();
        }
    }
}
