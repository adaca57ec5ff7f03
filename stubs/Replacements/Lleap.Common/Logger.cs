// Replacement for the shared logging library (Lleap.Common.Logger): the members that the program calls,
// with the writing handed on to Serilog's file sink.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Lleap.Common.Logger.Enums;
using Lleap.Common.Logger.Models;
using Serilog;
using Serilog.Events;

namespace Lleap.Common.Logger.Enums
{
	public enum LoggingLevel
	{
		LoggingLevel_Debug,
		LoggingLevel_Info,
		LoggingLevel_Warning,
		LoggingLevel_Error,
	}
}

namespace Lleap.Common.Logger.Models
{
	public class Configuration
	{
		public Configuration(NameValueCollection settings)
		{
			LogLocation = settings["Logger:LogLocation"] ?? Path.GetTempPath();
			string name = (Assembly.GetEntryAssembly()?.GetName().Name ?? "application") + ".log";
			CompleteLoggingFilePath = Path.Combine(LogLocation, name);
		}

		public string LogLocation { get; }

		public string CompleteLoggingFilePath { get; }
	}
}

namespace Lleap.Common.Logger
{
	public interface ILogger
	{
		Configuration Config { get; }

		void Debug(string format, params object[] args);
		void Debug(string message, Exception exception);
		void Info(string format, params object[] args);
		void Info(string message, Exception exception);
		void Warn(string format, params object[] args);
		void Warn(string message, Exception exception);
		void Error(string format, params object[] args);
		void Error(string message, Exception exception);
	}

	public static class LoggerFactory
	{
		private static readonly Dictionary<string, ILogger> Loggers = new Dictionary<string, ILogger>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// One logger per log file, so every caller that names the same file shares its writer.
		/// </summary>
		public static ILogger Logger(Configuration configuration)
		{
			lock (Loggers)
			{
				ILogger logger;
				if (!Loggers.TryGetValue(configuration.CompleteLoggingFilePath, out logger))
				{
					logger = new FileLogger(configuration);
					Loggers.Add(configuration.CompleteLoggingFilePath, logger);
				}
				return logger;
			}
		}
	}

	/// <summary>
	/// The static logger of the library, writing to the file that the process-wide app settings name.
	/// </summary>
	public static class Log
	{
		private static ILogger Current => LoggerFactory.Logger(new Configuration(System.Configuration.ConfigurationManager.AppSettings));

		public static void Info(string message) => Current.Info(message);
		public static void Info(string format, params object[] args) => Current.Info(format, args);
		public static void Error(string message) => Current.Error(message);
		public static void Error(Exception exception, string message) => Current.Error(message, exception);
	}

	internal class FileLogger : ILogger
	{
		private const string Template = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:l}{NewLine}{Exception}";
		private readonly Serilog.ILogger _serilog;

		public FileLogger(Configuration configuration)
		{
			Config = configuration;
			Directory.CreateDirectory(configuration.LogLocation);
			_serilog = new LoggerConfiguration()
				.MinimumLevel.Debug()
				.WriteTo.File(configuration.CompleteLoggingFilePath, outputTemplate: Template, shared: true)
				.CreateLogger();
		}

		public Configuration Config { get; }

		public void Debug(string format, params object[] args) => Write(LogEventLevel.Debug, null, format, args);
		public void Debug(string message, Exception exception) => Write(LogEventLevel.Debug, exception, message, null);
		public void Info(string format, params object[] args) => Write(LogEventLevel.Information, null, format, args);
		public void Info(string message, Exception exception) => Write(LogEventLevel.Information, exception, message, null);
		public void Warn(string format, params object[] args) => Write(LogEventLevel.Warning, null, format, args);
		public void Warn(string message, Exception exception) => Write(LogEventLevel.Warning, exception, message, null);
		public void Error(string format, params object[] args) => Write(LogEventLevel.Error, null, format, args);
		public void Error(string message, Exception exception) => Write(LogEventLevel.Error, exception, message, null);

		/// <summary>
		/// The program's texts are String.Format patterns, so they are filled here and written as one literal.
		/// </summary>
		private void Write(LogEventLevel level, Exception exception, string format, object[] args)
		{
			string text = args == null || args.Length == 0 ? format : string.Format(format, args);
			_serilog.Write(level, exception, "{Message:l}", text);
		}
	}
}
