/*
 * Static logging front end: one logger is built on first use of the class, from the app settings,
 * with the log folder taken from the shared base-folder configuration. Every public Info, Warning
 * and Error overload forwards to one of two private senders. These pick the logger method by level
 * and swallow any logging failure, writing it to Serilog's SelfLog instead. The Error overloads
 * also set Tools.IsError after sending.
 */
using System;
using System.Configuration;
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Lleap.Common.Logger;
using Lleap.Common.Logger.Enums;
using Lleap.Common.Logger.Models;
using Serilog.Debugging;
using Configuration = Lleap.Common.Logger.Models.Configuration;

namespace ObbeNor
{
	public static class Log
	{
		public static string FilePath => _logger.Config.CompleteLoggingFilePath;
		/// <summary>
		/// Initialised with the class's static fields, so GetLoggerConfiguration runs before the
		/// first log call or FilePath read. If it throws, the type initializer fails and no member
		/// of Log can be used.
		/// </summary>
		private static ILogger _logger = LoggerFactory.Logger(GetLoggerConfiguration());


		public static void Info(String format)
		{
			SendToLogger(format, new object[0], LoggingLevel.LoggingLevel_Info);
		}

		public static void Info(String format, params object[] args)
		{
			SendToLogger(format, args, LoggingLevel.LoggingLevel_Info);
		}

		public static void Info(Exception ex, string message)
		{
			SendExceptionToLogger(message, ex, LoggingLevel.LoggingLevel_Info);
		}

		public static void Warning(String format)
		{
			SendToLogger(format, new object[0], LoggingLevel.LoggingLevel_Warning);
		}

		public static void Warning(String format, params object[] args)
		{
			SendToLogger(format, args, LoggingLevel.LoggingLevel_Warning);
		}
		
		public static void Warning(Exception ex, string message)
		{
			SendExceptionToLogger(message, ex, LoggingLevel.LoggingLevel_Warning);
		}

		public static void Error(String format)
		{
			SendToLogger(format, new object[0], LoggingLevel.LoggingLevel_Error);
			// Set after the send even when the send failed, because SendToLogger swallows its
			// exceptions.
			Tools.IsError = true;
		}

		public static void Error(String format, params object[] args)
		{
			SendToLogger(format, args, LoggingLevel.LoggingLevel_Error);
			Tools.IsError = true;
		}

		public static void Error(Exception ex, string message)
		{
			SendExceptionToLogger(message, ex, LoggingLevel.LoggingLevel_Error);
			Tools.IsError = true;
		}

		private static void SendToLogger(String format, object[] args, LoggingLevel level)
		{
			try
			{
				switch (level)
				{
					case LoggingLevel.LoggingLevel_Debug:
						_logger.Debug(format, args);
						break;
					case LoggingLevel.LoggingLevel_Warning:
						_logger.Warn(format, args);
						break;
					case LoggingLevel.LoggingLevel_Info:
						_logger.Info(format, args);
						break;
					case LoggingLevel.LoggingLevel_Error:
						_logger.Error(format, args);
						break;
				}

			}
			catch (Exception e)
			{
				// Writes to Serilog's internal diagnostic output instead, so a broken sink never
				// throws into the code that tried to log.
				SelfLog.WriteLine($"Failed to write to log. Original Message: {format}, Args: {args}. Logger Error: {e.Message}");
				// Swallow exception if we can't log
			}
		}

		private static void SendExceptionToLogger(String message, Exception exception, LoggingLevel level)
		{
			try
			{
				switch (level)
				{
					case LoggingLevel.LoggingLevel_Debug:
						_logger.Debug(message, exception);
						break;
					case LoggingLevel.LoggingLevel_Warning:
						_logger.Warn(message, exception);
						break;
					case LoggingLevel.LoggingLevel_Info:
						_logger.Info(message, exception);
						break;
					case LoggingLevel.LoggingLevel_Error:
						_logger.Error(message, exception);
						break;
				}

			}
			catch (Exception e)
			{
				SelfLog.WriteLine($"Failed to write to log. Original Message: {message}. Logger Error: {e.Message}");
				// Swallow exception if we can't log
			}
		}
		private static Configuration GetLoggerConfiguration()
		{
			var configStore = new ConfigStore();
			var baseFolders = configStore.Build<IBaseFolders>();

			var appSettings = ConfigurationManager.AppSettings;

			// Overrides the Logger:LogLocation key before Configuration is built from the app
			// settings, so the log location comes from IBaseFolders.LogFolder whatever the config
			// file holds.
			appSettings["Logger:LogLocation"] = baseFolders.LogFolder;

			return new Configuration(appSettings);
		}
	}
}
