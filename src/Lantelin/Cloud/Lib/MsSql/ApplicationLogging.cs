/*
 * Shares one process-wide logger factory so any class can create typed loggers.
 */
using Microsoft.Extensions.Logging;

namespace Lantelin.Cloud.Lib.MsSql
{
	public static class ApplicationLogging
	{
		public static ILogger CreateLogger<T>() => LoggerFactory.CreateLogger<T>();
		public static ILoggerFactory LoggerFactory { get; } = new LoggerFactory();
	}
}
