/*
 * Buffers analytics events and posts them in batches. Each event gets a time offset in seconds
 * from the batch's base time. When the buffer reaches BatchSize, or an event carries "_forceSend",
 * the buffer is wrapped with shared app, device and session fields and posted to the options' Url,
 * and a new buffer and base time start. The callback is used only by the feed that triggers a
 * send.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quant.Utils.ResourceManager;
using System;
using System.Management;

namespace quant.Utils.RemoteLogs
{
    class EventManager
    {
        /// <summary>
        /// The options object is changed in place by updateOptions and SetIsInternal, and the new
        /// values take effect for later events and packages.
        /// </summary>
        private EventOptions options;
        private JArray tmpEvents;
        private DateTime baseTime;

        public EventManager(EventOptions options)
        {
            this.options = options ?? throw new ArgumentNullException("options cannot be null");
            tmpEvents = new JArray();
            baseTime = DateTime.Now;
        }

        /// <summary>
        /// Runs synchronously despite its name; only the HTTP post is asynchronous.
        /// </summary>
        public void FeedEventAsync(JObject ev, Action<bool, object> callback)
        {
            FeedEvent(ev, callback);
        }

        public void updateOptions(EventOptions options)
        {
            this.options.Update(options);
        }

        public void SetIsInternal(bool isInternal)
        {
            options.IsInternal = isInternal;
        }

        private void Reset()
        {
            tmpEvents = new JArray();
            baseTime = DateTime.Now;
        }

        private JObject MakeEvent(JObject ev)
        {
            // An event fed 2500 ms after the base time gets time 2.5.
            ev["time"] = (DateTimeHelper.GetCurrentTimeInMilliseconds() - DateTimeHelper.ConvertDateTimeToMilliseconds(baseTime)) / 1000d;
            return ev;
        }

        private bool ShouldSend()
        {
            // With BatchSize 40, the 40th buffered event triggers a send; a BatchSize of 0 or less
            // makes every event send.
            return tmpEvents.Count >= options.BatchSize;
        }

        private JObject PackEvents()
        {
            var common = new JObject
            {
                { "app_id", AppInfo.AppID },
                { "app_version", Version.VersionString },
                { "device_id", Device.DeviceId },
                { "device_type",Device.DeviceType },
                { "os", Device.OS },
                { "session_id", SessionManager.GetSessionId() },
                { "commit", AppUpdater.GetCurrentVersion() },
                { "commit_time", "" }
            };
            if (options.IsInternal)
                common["is_internal"] = true;
            var pkg = new JObject
            {
                { "events", tmpEvents },
                { "common", common },
                { "base_time", DateTimeHelper.ConvertDataTimeToISOString(baseTime) }
            };
            return pkg;
        }

        private void SendPkg(JObject pkg, Action<bool, object> callback)
        {
            HttpHelper.RequestAsync(new RequestData("post", options.Url, pkg.ToString(Formatting.None), null, false, true),
                data =>
                {
                    callback?.Invoke(true, data);
                },
                error =>
                {
                    callback?.Invoke(false, error);
                });
        }
        
        private void FeedEvent(JObject ev, Action<bool, object> callback)
        {
            // When tracking is off or the event is null, the event is dropped and the callback is
            // never called.
            if (!options.Track || null == ev)
                return;

            bool forceSend = JSONHelper.GetDataByName<bool>(ev, "_forceSend", JTokenType.Boolean); //是否上传并清空本地数据
            bool defaultReport = JSONHelper.GetDataByName<bool>(ev, "_default", JTokenType.Boolean); //是否是框架内部默认上传的事件
            // The control flags are removed so they are not posted with the event.
            ev.Remove("_forceSend");
            ev.Remove("_default");
            tmpEvents.Add(MakeEvent(ev));

            if (forceSend || ShouldSend())
            {
                SendPkg(PackEvents(), callback);
                // Reset runs as soon as the post starts, not when it finishes, so new events go
                // into a fresh buffer with a new base time.
                Reset();
            }
        }
    }
}
