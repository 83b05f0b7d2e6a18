/*
 * Holds one QR-code login session: a scene id, a lifetime in seconds and an image URL, stamped
 * with its creation time. CheckIsLogin first rejects an expired code. Otherwise it asks the server
 * whether the scene was scanned. If a unionid comes back, it makes a second request to log in with
 * it and hands the resulting user data to the success callback.
 */
using Newtonsoft.Json.Linq;
using quant.Utils.ResourceManager;
using System;

namespace quant.Models {
    class QRCodeData {
        private DateTime initTime;
        /// <summary>
        /// Placeholder entry: the scene id is empty and ExpireSeconds is 0, so IsExpired stays
        /// false. The URL shows either a loading or a blank image.
        /// </summary>
        public QRCodeData(bool isLoading = true) {
            // init
            initTime = DateTime.Now;
            SceneId = "";
            ExpireSeconds = 0;
            if(isLoading) {
                QRCodeUrl = "../assets/images/loading.gif";
            } else {
                QRCodeUrl = "../assets/images/blank.png";
            }
        }
        public QRCodeData(string sceneId, int expireSeconds, string qrCodeUrl) {
            // init
            initTime = DateTime.Now;
            SceneId = sceneId;
            ExpireSeconds = expireSeconds;
            QRCodeUrl = qrCodeUrl;
        }

        public DateTime InitTime {
            get {
                return initTime;
            }
        }

        public string SceneId { get; set; }

        public int ExpireSeconds { get; set; }
        public string QRCodeUrl { get; set; }

        public bool IsExpired {
            get {
                // An ExpireSeconds of 0 means the code never expires.
                if (ExpireSeconds != 0) {
                    // Expiry is reported 5 seconds early. For example, with ExpireSeconds 60, a
                    // code aged 55.1 seconds counts as expired.
                    return (DateTime.Now - initTime).TotalSeconds > ExpireSeconds - 5;
                }
                return false;
            }
        }
        public void CheckIsLogin(Action<JObject> successCallback, Action<string> errorCallback) {
            // When errorCallback is null, an expired code is still sent to the server.
            if (IsExpired && errorCallback != null) {
                errorCallback("qrcode is expired!");
                return;
            }
            ResourceManager.Request("qrCode", "checkLogin", new JObject {
                {"scene_id", SceneId }
            }, (data) => {
                // If the response has no unionid, or successCallback is null, no callback runs and
                // no login request is made.
                if (data != null && data["unionid"] != null && successCallback != null) {
                    ResourceManager.Request("auth", "thirdLogin", new JObject{
                        {"_id", "weixin:unionid:" + data["unionid"] },
                        {"source", "weixin" },
                        {"info", data }
                    }, (userData) => {
                        successCallback((JObject)userData);
                    }, errorCallback, false, false);
                }
            }, errorCallback, false, false);
        }

        public override string ToString() {
            // The milliseconds are appended because DateTime.ToString() omits them.
            return "InitTime: " + initTime.ToString() + ":" + initTime.Millisecond +
                ", SceneId: " + (SceneId ?? "null") +
                ", ExpireSeconds: " + (ExpireSeconds == 0 ? "null" : ExpireSeconds.ToString()) +
                ", QRCodeUrl: " + (QRCodeUrl ?? "null") +
                ", IsExpired: " + (IsExpired ? "YES" : "NO");
        }
    }
}
