// Stand-in for the Optimove Android SDK (Com.Optimove.Android): it records the user id and each
// reported event with its parameters.
using System.Collections.Generic;

namespace Com.Optimove.Android
{
    public class Optimove
    {
        public static Optimove Instance { get; private set; } = new Optimove();

        public string UserId { get; private set; }
        public List<(string Name, IDictionary<string, Java.Lang.Object> Parameters)> ReportedEvents { get; } = new List<(string, IDictionary<string, Java.Lang.Object>)>();

        public static void Reset() => Instance = new Optimove();

        public void SetUserId(string userId) => UserId = userId;

        public void ReportEvent(string name, IDictionary<string, Java.Lang.Object> parameters) => ReportedEvents.Add((name, parameters));

        public void ReportEvent(Main.Events.OptimoveEvent optimoveEvent) => ReportEvent(optimoveEvent.Name, optimoveEvent.Parameters);
    }
}

namespace Com.Optimove.Android.Main.Events
{
    public abstract class OptimoveEvent
    {
        public abstract string Name { get; }
        public abstract IDictionary<string, Java.Lang.Object> Parameters { get; }
    }
}

namespace Com.Optimove.Android.Main.Events.Core_events
{
    public class SetPageVisitEvent : OptimoveEvent
    {
        private readonly string pageTitle;
        private readonly string pageCategory;

        public SetPageVisitEvent(string pageTitle, string pageCategory)
        {
            this.pageTitle = pageTitle;
            this.pageCategory = pageCategory;
        }

        public override string Name => "set_page_visit";

        public override IDictionary<string, Java.Lang.Object> Parameters => new Dictionary<string, Java.Lang.Object>
        {
            ["event_page_title"] = pageTitle,
            ["event_category"] = pageCategory
        };
    }
}
