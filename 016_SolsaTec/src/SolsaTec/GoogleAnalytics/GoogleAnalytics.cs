/*
 * Builds analytics hits as query-string fragments and passes them to a Dispatcher when tracking is
 * on. Each Hit is stamped with Util.GetTimestamp at creation, and that stamp is both its identity
 * and the base of its queue time. GATracker creates its Dispatcher only when Program.IS_ENTERPRISE
 * is false, and its Track methods return early otherwise.
 */
using System;
using SolsaTec.Upgrade;
using SyvoNor.Utils;

namespace SolsaTec.GoogleAnalytics
{
    class Hit
    {
        /// <summary>
        /// Creation timestamp; both Equals methods compare only this, so two hits stamped with the
        /// same value are equal.
        /// </summary>
        private long id;
        private string str;

        protected Hit(string str)
        {
            this.str = str;
            id = Util.GetTimestamp();
        }

        public string HitString { get { return str; } }

        public long GetQueueTime()
        {
            // The difference is treated as TimeSpan ticks of 100 ns; for example 25,000,000 ticks
            // gives 2500 ms.
            long ticks = Util.GetTimestamp() - id;
            TimeSpan timeSpan = new System.TimeSpan(ticks);
            return (long)timeSpan.TotalMilliseconds;
        }

        public bool Equals(Hit hit)
        {
            return id == hit.id;
        }

        public static bool Equals(Hit lHit, Hit rHit)
        {
            return lHit.id == rHit.id;
        }

        public static class Builder
        {
            public static Hit CreateView(string text)
            {
                Preconditions.CheckArgument(!String.IsNullOrEmpty(text));
                
                text = Util.EncodeParam(text);
                string str = string.Format("t={0}&cd={1}", "appview", text);
                return new Hit(str);
            }

            public static Hit CreateEvent(string category, string action, string label, int value)
            {
                Preconditions.CheckArgument(!String.IsNullOrEmpty(category));
                Preconditions.CheckArgument(!String.IsNullOrEmpty(action));

                // Every value goes through Util.EncodeParam before being joined with & separators;
                // label is not checked for null or empty, unlike category and action.
                category = Util.EncodeParam(category);
                action = Util.EncodeParam(action);
                label = Util.EncodeParam(label);
                string str = string.Format("t={0}&ec={1}&ea={2}&el={3}&ev={4}","event", category, action, label, value);
                return new Hit(str);
            }

        }
    }

    class GATracker
    {
        public static readonly String APP_NAME = "Renlenia-Win";
        public static readonly String APP_VERSION = UpgradeThread.CURRENT_VERSION.ToString();
        public static readonly String TRACKER_ID = "UA-XXXXXXXX-X";

        private String clientId;
        private Dispatcher dispatcher;

        public GATracker(string clientId)
        {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(clientId));
            this.clientId = clientId;

            // When tracking is off, dispatcher stays null and TrackView and TrackEvent return
            // before reaching it.
            if (ShouldTrack())
            {
                dispatcher = new Dispatcher(clientId);
            }
        }

        public string ClientID
        {
            get
            {
                return clientId;
            }
        }
        
        public void TrackView(string name)
        {
            if (!ShouldTrack())
            {
                return;
            }

            Hit hit = Hit.Builder.CreateView(name);
            dispatcher.PutHit(hit);
        }

        public void TrackEvent(string category, string action, string label, int value)
        {
            if (!ShouldTrack())
            {
                return;
            }

            Hit hit = Hit.Builder.CreateEvent(category, action, label, value);
            dispatcher.PutHit(hit);
        }

        private bool ShouldTrack()
        {
            return !Program.IS_ENTERPRISE;
        }
    }
}
