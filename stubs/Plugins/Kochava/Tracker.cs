// Stand-in for the Kochava tracker SDK (Kochava.Tracker, Event, EventType): accepts and drops events.
namespace Kochava
{
	public enum EventType
	{
		Purchase,
	}

	public class Event
	{
		public EventType type;
		public string name;
		public double price;
		public string currency;

		public Event(EventType eventType)
		{
			type = eventType;
		}
	}

	public static class Tracker
	{
		public static void SendEvent(string eventName, string eventData)
		{
		}

		public static void SendEvent(Event kochavaEvent)
		{
		}
	}
}
