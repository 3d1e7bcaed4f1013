// Stand-in for Firebase Analytics (Firebase.Analytics): no analytics service here. As the SDK does while it cannot upload,
// logged events wait in a local queue (the last 100 are kept) and are never sent; user properties are dropped.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class LoggedEvent
    {
        public string Name;
        public Parameter[] Parameters;
    }

    public static class FirebaseAnalytics
    {
        private const int QueueLength = 100;

        // Events not yet uploaded, oldest first.
        public static readonly List<LoggedEvent> PendingEvents = new List<LoggedEvent>();

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            lock (PendingEvents)
            {
                if (PendingEvents.Count == QueueLength)
                    PendingEvents.RemoveAt(0);
                PendingEvents.Add(new LoggedEvent { Name = name, Parameters = parameters ?? new Parameter[0] });
            }
        }

        public static void SetUserProperty(string name, string property)
        {
        }
    }
}
