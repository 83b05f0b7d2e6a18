/*
 * Settings for event reporting: API client, host, the events and config URLs built from the host,
 * an internal flag, a tracking switch and a batch size.
 */
using System;

namespace quant.Utils.RemoteLogs
{
    class EventOptions
    {
        public string ApiClient;
        public string Host;
        public string Url;
        public string ConfigUrl;
        public bool IsInternal;
        public bool Track = true;
        public int BatchSize = 40;

        public EventOptions(string apiClient, string host)
        {
            ApiClient = apiClient ?? throw new ArgumentNullException("apiClient cannot be null");
            Host = host ?? throw new ArgumentNullException("host cannot be null");
            // The URLs are derived once here, so changing Host later does not rebuild them.
            Url = Host + "/events";
            ConfigUrl = Host + "/config";
        }

        /// <summary>
        /// Strings are replaced only when the incoming value is non-null, but the bool and int
        /// fields are always copied. Passing options that kept their defaults therefore sets
        /// IsInternal to false, Track to true and BatchSize to 40.
        /// </summary>
        public void Update(EventOptions options)
        {
            if (null == options)
            {
                return;
            }
            ApiClient = options.ApiClient ?? ApiClient;
            Host = options.Host ?? Host;
            Url = options.Url ?? Url;
            ConfigUrl = options.ConfigUrl ?? ConfigUrl;
            IsInternal = options.IsInternal;
            Track = options.Track;
            BatchSize = options.BatchSize;
        }
    }
}
