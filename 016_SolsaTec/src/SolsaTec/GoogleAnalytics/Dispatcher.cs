using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using log4net;
using System.IO;
using System.Threading;
using SyvoNor.Utils;
using System.Globalization;
namespace SolsaTec.GoogleAnalytics
{
    /// <summary>
    /// Queues analytics hits and posts them one at a time from a background thread, in order,
    /// retrying failures.
    /// </summary>
    class Dispatcher
    {
        private static ILog log = LogManager.GetLogger(typeof(Dispatcher));

        /// <summary>
        /// The GA API version
        /// </summary>
        private const int PROTOCOL_VERSION = 1;

        /// <summary>
        /// Application name
        /// </summary>
        private const string NAME = "Renlenia";

        /// <summary>
        /// Current version of the client
        /// </summary>
        private const string VERSION = "1.0.0";

        /// <summary>
        /// Always set to true according to the GA specification.
        /// </summary>
        private const bool EnableSSLConnect = true;

        /// <summary>
        /// Max number of the entries in the Queue
        /// </summary>
        private const long MAX_QUEUE_LENGTH = 500;

        /// <summary>
        /// The max length of a GET hit request
        /// </summary>
        private const int MAX_GET_LENGTH = 2036;

        /// <summary>
        /// The max length of a POST hit request
        /// </summary>
        private const int MAX_POST_LENGTH = 8192;

        /// <summary>
        /// The URL to post
        /// </summary>
        private const string URL = "https://ssl.google-analytics.com/collect";

        /// <summary>
        /// User Agent of the client
        /// </summary>
        private static readonly string userAgent = String.Format(USER_AGENT_TEMPLATE, NAME, VERSION,
            Environment.OSVersion.Version, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            RegionInfo.CurrentRegion.TwoLetterISORegionName);

        /// <summary>
        /// Template of the user agent. Override the default UA for informative purpose.
        /// </summary>
        private const string USER_AGENT_TEMPLATE = "{0}/{1} (Windows; U; Windows {2}; {3}-{4})";

        /// <summary>
        /// User ID
        /// </summary>
        private string clientId;

        /// <summary>
        /// The queue of all the tries to post
        /// </summary>
        private Queue<Hit> hits;

        /// <summary>
        /// Thread that do the actual works. Post the hits.
        /// </summary>
        private Thread dispatcherThread;
        
        public Dispatcher(string clientId)
        {
            this.clientId = clientId;
            // 10 is only the initial capacity; the cap is MAX_QUEUE_LENGTH.
            hits = new Queue<Hit>(10);
            dispatcherThread = new Thread(Worker);
            // Background thread, so the endless loop does not keep the process alive on exit.
            dispatcherThread.IsBackground = true;
            dispatcherThread.Start();
        }

        public void PutHit(Hit hit)
        {
            Preconditions.CheckNotNull(hit);
            lock (hits)
            {
                // Once 500 hits are waiting, new hits are silently dropped.
                if (hits.Count < MAX_QUEUE_LENGTH)
                {
                    hits.Enqueue(hit);
                }
            }
        }

        /// <summary>
        /// Pop the head of the queue and try to post it.
        /// </summary>
        private void Worker()
        {
            while (true)
            {
                Hit toDispatch = null;
                lock (hits)
                {
                    if (hits.Count > 0)
                    {
                        // Peek, not Dequeue: the hit stays queued until it is sent, so a failed
                        // send is retried first.
                        toDispatch = hits.Peek();
                    }
                }

                if (toDispatch != null)
                {
                    if (DispatchHit(toDispatch))
                    {
                        lock (hits)
                        {
                            hits.Dequeue();
                        }
                    }
                    else
                    {
                        // After a failure the worker waits 30 seconds before retrying the same
                        // hit; the queue is blocked meanwhile.
                        Thread.Sleep(30000);
                    }
                }
                else
                {
                    // Polls once a second while the queue is empty.
                    Thread.Sleep(1000);
                }
            }
        }

        private bool DispatchHit(Hit hit)
        {
            Preconditions.CheckNotNull(hit);
            // Analytics is one of the optional online features: with the build's switch
            // (FeatureFlags.IsDisabled) the hit is dropped unsent.
            if (Downstream.FeatureFlags.IsDisabled)
            {
                return true;
            }
            string postBody = String.Format("v={0}&tid={1}&cid={2}&an={3}&av={4}&{5}&qt={6}",
                PROTOCOL_VERSION, GATracker.TRACKER_ID, clientId, GATracker.APP_NAME,
                GATracker.APP_VERSION, hit.HitString, hit.GetQueueTime());

            byte[] postBytes = Encoding.UTF8.GetBytes(postBody);
            // Compares the character count, not the UTF-8 byte count, so non-ASCII text can exceed
            // 8192 bytes.
            if (postBody.Length > MAX_POST_LENGTH)
            {
                log.Warn("Hit too long, not sent");
                // Returns true so an oversized hit is dequeued and not retried forever.
                return true;
            }

            HttpWebRequest request = (WebRequest.Create(URL) as HttpWebRequest);
            request.Method = "POST";
            request.UserAgent = userAgent;
            request.ContentLength = postBytes.Length;
            request.ContentType = "text/plain";
            request.ReadWriteTimeout = 10000;  // 10 seconds
            request.Timeout = 10000;           // 10 seconds
            
            HttpWebResponse response = null;
            try
            {
                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(postBytes, 0, postBytes.Length);
                }

                response = request.GetResponse() as HttpWebResponse;
                // Any status outside 200 to 299 is thrown and caught below, counting as a failed
                // send.
                if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                {
                    Preconditions.InvalidState("ga server return " + response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                log.Warn("ga data send failed", ex);
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return true;
        }
    }
}
