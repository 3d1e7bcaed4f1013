using System;

namespace Common
{
	public static class TimeFormat
	{
		/// <summary>
		/// A remaining time as text for tooltips and messages: rounded up to whole seconds, so a
		/// wait that has only just begun still shows, then written with the "time_span.auto_format"
		/// template of TimeSpanContext (its two largest units). Zero or less gives an empty string.
		/// </summary>
		public static string round(TimeSpan theTime)
		{
			TimeSpan aTime = TimeSpan.FromSeconds(Math.Ceiling(theTime.TotalSeconds));
			return TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext(aTime));
		}
	}
}
