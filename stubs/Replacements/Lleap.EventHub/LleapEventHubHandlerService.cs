// Stand-in for the telemetry hub's client (Lleap.EventHub.Handler) and its event models
// (Zalrevel.Events.Models): no hub is reached; each event is written to the log.
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Lleap.Common.Logger;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;

namespace Zalrevel.Events.Models.Enums
{
	public enum LogLevel
	{
		Error,
	}

	public enum EventType
	{
		ApplicationSessionStart,
		ApplicationSessionEnd,
		GenericLog,
		ClickUserInteraction,
	}
}

namespace Zalrevel.Events.Models.Common
{
	/// <summary>
	/// The program that sends the events.
	/// </summary>
	public class ApplicationInfo
	{
		public ApplicationInfo(AssemblyName assembly)
		{
			Name = assembly.Name;
			Version = assembly.Version?.ToString();
		}

		public string Name { get; }

		public string Version { get; }

		public override string ToString() => $"{Name} {Version}";
	}
}

namespace Zalrevel.Events.Models
{
	public class HubEvent
	{
		public HubEvent(EventType type, ApplicationInfo application, string details)
		{
			Type = type;
			Application = application;
			Details = details;
		}

		public EventType Type { get; }

		public ApplicationInfo Application { get; }

		public string Details { get; }

		public override string ToString() => $"{Type} from {Application?.ToString() ?? "an unnamed program"}: {Details}";
	}
}

namespace Lleap.EventHub.Handler.Services.LleapEventHubHandler
{
	public class LleapEventHubHandlerService
	{
		private static readonly LleapEventHubHandlerService instance = new LleapEventHubHandlerService();

		private ApplicationInfo application;

		public static LleapEventHubHandlerService Instance()
		{
			return instance;
		}

		/// <summary>
		/// Names the program that the events come from.
		/// </summary>
		public static LleapEventHubHandlerService Instance(Assembly sender)
		{
			instance.application = new ApplicationInfo(sender.GetName());
			return instance;
		}

		public Task SendApplicationSessionStartEventAsync()
		{
			return Send(EventType.ApplicationSessionStart, null);
		}

		public Task SendApplicationSessionEndEventAsync()
		{
			return Send(EventType.ApplicationSessionEnd, null);
		}

		public Task SendGenericLogEventAsync(LogLevel level, string message, Exception exception)
		{
			return Send(EventType.GenericLog, $"{level} {message} {exception}");
		}

		/// <summary>
		/// element is what was clicked, view the type of the window or control that it is in.
		/// </summary>
		public Task SendClickUserInteractionEventAsync(FrameworkElement element, Type view)
		{
			return Send(EventType.ClickUserInteraction, $"{view?.Name} {element?.GetType().Name} {element?.Name}");
		}

		private Task Send(EventType type, string details)
		{
			Log.Info("Event hub (stand-in): " + new HubEvent(type, application, details));
			return Task.CompletedTask;
		}
	}
}

namespace Lleap.EventHub.Handler.Events
{
	/// <summary>
	/// The program names this namespace only in using lines.
	/// </summary>
	public static class EventsNamespace
	{
	}
}
