/*
 * Keeps the signed-in account as one process-wide instance backed by a JObject with a user section
 * and a purchased section, which the properties read with fallbacks for missing keys. GetInstance
 * lazily restores it from disk: a pointer file names the user id, and that user's folder holds the
 * JSON encrypted with two machine fingerprints. SetUser stores and writes the data, then refreshes
 * it. RefreshUser fetches account data through ResourceManager and stores it as the purchased
 * section, which writes again and raises UserChanged. ClearUser drops the instance and deletes
 * only the pointer file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quant.Utils;
using quant.Utils.ResourceManager;

/// <summary>
/// 用户模型，维护用户状态
/// </summary>
namespace quant.Models
{
    class User
	{
        public delegate void UserChangeHandler(object sender, List<string> changedKeys);

        /// <summary>
        /// 用户状态变化事件
        /// </summary>
        public event UserChangeHandler UserChanged;

        /// <summary>
        /// Shared instance: null means not loaded or logged out, and GetInstance tries the disk
        /// again each time it is null.
        /// </summary>
        private static User _userModelInstance;
        private JObject userData;

        /// <summary>
        /// The pointer file sits in the base directory, and each user's encrypted data sits in a
        /// subfolder named by the user id.
        /// </summary>
        private static readonly string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\users";
        private static readonly string userIndicatorFilePath = basePath + "\\user.dat";

        /// <summary>
        /// 获取登录二维码的flag
        /// </summary>
        /// <param name="successCallback">获取二维码成功回调</param>
        /// <param name="errorCallback">获取二维码失败回调</param>
        public static void GetLoginQrCode(Action<QRCodeData> successCallback, Action<string> errorCallback)
        {
            // Passes the scene id, expiry seconds and image URL from the response to the success
            // callback; failures go to errorCallback unchanged.
            ResourceManager.Request("qrCode", "getImage", null, (data) =>
            {
                successCallback?.Invoke(new QRCodeData(data["scene_id"].ToString(), (int)data["expire_seconds"], data["qrcode_url"].ToString()));
            }, errorCallback);
        }

        /// <summary>
        /// The first call wraps the JObject, and later calls replace the data without writing,
        /// since the write follows anyway. The account fetch then runs through RefreshUser.
        /// </summary>
        public static User SetUser(JObject user)
        {
            if (_userModelInstance == null)
            {
                _userModelInstance = new User(user);
            }
            else
            {
                _userModelInstance.SetUserModel(user, false);
            }
            _userModelInstance.WriteToFile();
            User.RefreshUser();

            return _userModelInstance;
        }

        /// <summary>
        /// Adopts the given instance as it is, replacing any current one, then persists and
        /// refreshes it.
        /// </summary>
        public static User SetUser(User user)
        {
            _userModelInstance = user;
            _userModelInstance.WriteToFile();
            User.RefreshUser();

            return _userModelInstance;
        }

        public static void RefreshUser()
        {
            User.RefreshUser(null, null);
        }

        public static void RefreshUser(Action<User> successCallback, Action<string> errorCallback)
        {
            // Without a user there is nothing to refresh, and neither callback is invoked.
            if (User.GetInstance() == null)
            {
                return;
            }

            ResourceManager.Request("backtrack", "fetchAccount", null, (data) =>
            {
                // A null response leaves the purchased section unchanged, but success is still
                // reported.
                if (data != null)
                {
                    _userModelInstance.SetPurchasedData((JObject)data);
                }
                successCallback?.Invoke(_userModelInstance);
            }, errorCallback);
        }

        public static void ClearUser()
        {
            // Only the pointer file is removed, so GetInstance finds no user next time while the
            // encrypted user folder stays.
            _userModelInstance = null;
            if (File.Exists(userIndicatorFilePath))
            {
                File.Delete(userIndicatorFilePath);
            }
        }

        public static User GetInstance()
        {
            if (_userModelInstance == null)
            {
                // On first run the directory is created and no user is reported.
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                    return null;
                }

                if (!File.Exists(userIndicatorFilePath))
                {
                    return null;
                }

                try
                {
                    StreamReader sr = new StreamReader(userIndicatorFilePath, System.Text.Encoding.UTF8);

                    String line = String.Empty;
                    String[] splitLine;
                    String userPath = basePath + "\\";

                    // Spaces are stripped before splitting on =, so the line user = 42 gives
                    // [user, 42]; the app line is skipped because its key differs.
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Replace(" ", "");
                        splitLine = line.Split('=');
                        if (splitLine.Length == 2 && splitLine[0].Equals("user"))
                        {
                            userPath += splitLine[1];
                            break;
                        }
                    }
                    sr.Close();

                    if (!Directory.Exists(userPath))
                    {
                        return null;
                    }

                    string filePath = userPath + "\\user.dat";

                    if (!File.Exists(filePath))
                    {
                        return null;
                    }

                    // The whole file is read and decrypted with both machine fingerprints. An
                    // empty result, or any exception in these steps, returns null and leaves the
                    // instance unset so a later call retries.
                    BinaryReader reader = new BinaryReader(new FileStream(filePath, FileMode.Open));
                    byte[] content = reader.ReadBytes((int)reader.BaseStream.Length);
                    string jsonData = QuantAES.Decrypt(content, ComputerInfo.GetFingerPrint(), ComputerInfo.GetFingerPrint2());
                    reader.Close();

                    if (String.IsNullOrEmpty(jsonData))
                    {
                        return null;
                    }

                    _userModelInstance = new User(JObject.Parse(jsonData));
                }
                catch
                {
                    return null;
                }


            }

            return _userModelInstance;
        }

        /// <summary>
        /// Checks one mode object: if it has not expired, quant.simu gives 3 and quant.pro gives 2.
        /// Non-objects, expired modes and other names give 0.
        /// </summary>
        public static int GetVipLevelFromQuantMode(JToken quantMode)
        {
            if (quantMode == null || !(quantMode is JObject))
            {
                return 0;
            }

            if (DateTime.Now < DateTimeHelper.ConvertISOStringToDateTime(quantMode["expired_at"].ToString()))
            {
                switch (quantMode["name"].ToString())
                {
                    case "quant.simu":
                        return 3;
                    case "quant.pro":
                        return 2;
                    default:
                        return 0;
                }
            }

            return 0;

        }

        private User()
        {
            userData = new JObject();
        }

        private User(JObject jo)
        {
            userData = jo;
        }

        public bool IsAdmin
        {
            get
            {
                // A missing admin flag or a JSON null counts as false.
                JToken token = GetInnerPurchasedData()["admin"];
                if (token == null || token.Type.Equals(JTokenType.Null))
                    return false;

                return (bool)token;
            }
        }

        public int UserId
        {
            get {
                // 0 means there is no user id, and WriteToFile relies on this to skip writing.
                JToken token = GetInnerUserData()["id"];
                if (token == null)
                    return 0;

                return (int) token;
            }
        }

        public int UserCode
        {
            get {
                if (UserId != 0)
                {
                    // XOR with a fixed constant, applied only to nonzero ids; applying the same
                    // XOR again recovers the id.
                    return 88888888 ^ UserId;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string Authtoken
        {
            get {
                JToken token = GetInnerUserData()["auth_token"];
                if (token == null)
                    return string.Empty;

                return token.ToString();
            }
        }

        public string Nickname
        {
            get {
                JToken token = GetInnerUserData()["name"];
                if (token == null)
                    return string.Empty;

                return token.ToString();
            }
        }

        public string Gender
        {
            get
            {
                // Defaults to female when sex is absent.
                JToken token = GetInnerUserData()["sex"];
                if (token == null)
                    return "female";

                return token.ToString();
            }
        }
        
        public int VipLevel {
            get {
                // quant.simu -> 3
                // quant.pro -> 2
                // quant.senior -> 1
                JToken token = GetInnerPurchasedData()["quant_modes"];

                if (token != null)
                {
                    int level = 0;

                    foreach (JToken quantMode in token)
                    {
                        if (quantMode != null && DateTimeHelper.ConvertISOStringToDateTime(quantMode["expired_at"].ToString()) > DateTime.Now)
                        {
                            switch (quantMode["name"].ToString())
                            {
                                case "quant.senior":
                                    if (level < 1)
                                    {
                                        level = 1;
                                    }
                                    break;
                                case "quant.pro":
                                    if (level < 2)
                                    {
                                        level = 2;
                                    }
                                    break;
                                case "quant.simu":
                                    if (level < 3)
                                    {
                                        level = 3;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    return level;
                }
                
                return 0;
            }
        }

        public string VipLevelString {
            get
            {
                // Only 2 and 3 have their own label; every other level uses the default.
                switch (VipLevel)
                {
                    case 2:
                        return "专家VIP";
                    case 3:
                        return "私募VIP";
                    case 0:
                    default:
                        return "普通用户";
                }
            }
        }

        public int QCoin
        {
            get {
                // The purchased counters read 0 until the first account fetch stores that section.
                JToken token = GetInnerPurchasedData()["qcoin"];
                if (token == null)
                    return 0;

                return (int)token;
            }
        }

        public int IncomeQCoin
        {
            get
            {
                JToken token = GetInnerPurchasedData()["income_qcoin"];
                if (token == null)
                    return 0;

                return (int)token;
            }
        }

        public int Points
        {
            get
            {
                JToken token = GetInnerPurchasedData()["points"];
                if (token == null)
                    return 0;

                return (int)token;
            }
        }

        public string Avatar {
            get {
                // A missing path, or one starting with pic/, falls back to the bundled relative
                // image; anything else is returned as stored.
                JToken token = GetInnerUserData()["picture_path"];
                if (token == null)
                    return "../assets/images/avatar.jpg";

                string path = token.ToString();

                if (path.IndexOf("pic/") == 0)
                {
                    return "../assets/images/avatar.jpg";
                }
                else
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// Replaces the whole data object, dropping any purchased section unless jo carries one.
        /// </summary>
        public void SetUserModel(JObject jo, bool isWriteToFile = true)
        {
            userData = jo;
            if (isWriteToFile)
            {
                WriteToFile();
            }
        }

        /// <summary>
        /// Raises UserChanged even when userData is null, naming the properties derived from the
        /// purchased section so bindings can refresh.
        /// </summary>
        public void SetPurchasedData(JObject jo, bool isWriteToFile = true)
        {
            if (userData != null)
            {
                userData["purchased"] = jo;
                if (isWriteToFile)
                {
                    WriteToFile();
                }
            }
            UserChanged?.Invoke(this, new List<string> { "VipLevel", "VipLevelString", "QCoin", "IncomeQCoin", "Points" });
        }

        public override string ToString()
        {
            return userData.ToString();
        }

        /// <summary>
        /// 将用户数据写入本地
        /// </summary>
        private void WriteToFile()
        {
            // Skipped when there is no user id. The pointer file is overwritten first, then the
            // user folder is created if needed and the encrypted JSON replaces its user.dat.
            if (UserId != 0)
            {
                string userCode = UserId.ToString();
                string userFilePathBase = basePath;
                string userFilePath =  userFilePathBase + "\\" + userCode;
                string indicatorFilePath = userFilePath + "\\user.dat";
                string jsonData = this.ToString();

                FileStream fs = new FileStream(userIndicatorFilePath, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write("app = quant" + Environment.NewLine + "user = " + userCode);
                sw.Close();
                fs.Close();

                if (!Directory.Exists(userFilePath))
                {
                    Directory.CreateDirectory(userFilePath);
                }

                FileStream indicatorFileStream = new FileStream(indicatorFilePath, FileMode.Create, FileAccess.Write);
                BinaryWriter indicatorFileWriter = new BinaryWriter(indicatorFileStream);
                indicatorFileWriter.Write(QuantAES.Encrypt(jsonData, ComputerInfo.GetFingerPrint(), ComputerInfo.GetFingerPrint2()));
                indicatorFileWriter.Close();
                indicatorFileStream.Close();
            }

        }

        private JObject GetInnerUserData()
        {
            // A missing section yields a fresh empty JObject, so property reads return their
            // defaults and nothing written into it is kept.
            JToken token = userData["user"];
            if (token == null)
                return new JObject();

            return (JObject)token;
        }

        private JObject GetInnerPurchasedData()
        {
            JToken token = userData["purchased"];
            if (token == null)
                return new JObject();

            return (JObject)token;
        }
    }
}
