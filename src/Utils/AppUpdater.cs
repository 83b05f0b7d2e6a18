/*
 * Checks a remote update service and, when an update is available, hands off to a separate updater
 * executable and shuts the app down. CheckUpdate first asks the resource manager for the update
 * server, which supplies an info URL and a package URL prefix. It then queries the info URL's meta
 * endpoint with the locally recorded version. The result is kept in static fields, so GoUpdate
 * only launches anything after a CheckUpdate that resolved true; otherwise it returns a message.
 * GetCurrentVersion reads the installed version from version.ini and falls back to a built-in
 * commit hash.
 */
using AltoHttp;
using log4net;
using Newtonsoft.Json.Linq;
using quant.Utils.ResourceManager;
using quant.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace quant.Utils
{
    class AppUpdater
    {
        private static readonly string repoName = "quant_windows";
        private static readonly string versionFileName = AppDomain.CurrentDomain.BaseDirectory + "version.ini";
        private static readonly string updateExeName = AppDomain.CurrentDomain.BaseDirectory + "量化大师更新程序.exe";
        private static readonly string updateCopyPath = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string initCommitHash = "fcb64cc940229d4acf9a8e786ccf0d8bbeeb7a9e";
        /// <summary>
        /// Set by CheckUpdate and read by GoUpdate together with updatePackageUrl; both stay null
        /// until an update is found and are reset to null when the server reports none.
        /// </summary>
        private static string targetCommitHash;   // 目标commit hash
        private static string updatePackageUrl;   // 升级包地址
        private static string updatePackageUrlPrefix;   // 升级包地址前缀

        public static Promise<bool, string> CheckUpdate()
        {
            return new Promise<bool, string>((resolve, reject) =>
            {

                var getServerUrlRequest = ResourceManager.ResourceManager.PromiseRequest("update", "getUpdateServer", new JObject
                {
                    { "app", repoName }   // quant_windows
                }, false, false);

                getServerUrlRequest.Then(data =>
                {
                    // A response without info_url cannot lead to the meta query, so the promise is
                    // rejected with the service-error message.
                    if (data?["info_url"] != null)
                    {
                        // Stored now so GetUpdatePackageUrl can prepend it to the package name
                        // that arrives later with the meta response.
                        updatePackageUrlPrefix = JSONHelper.GetDataByName<string>(data, "package_url");

                        var urlPrefix = data["info_url"].ToString();
                        var getUpdateInfoRequest = GetUpdateInfo(urlPrefix);
                        getUpdateInfoRequest.Then(data1 =>
                        {
                            if (data1 != null)
                            {
                                bool needUpdate = JSONHelper.GetDataByName<bool>(data1, "need_upgrade");
                                if (needUpdate)
                                {
                                    targetCommitHash = JSONHelper.GetDataByName<string>(data1, "commit_to");
                                    updatePackageUrl = JSONHelper.GetDataByName<string>(data1, "upgrade_package_name");
                                }
                                else
                                {
                                    // Clearing both stops GoUpdate from installing a package found
                                    // by an earlier check.
                                    targetCommitHash = null;
                                    updatePackageUrl = null;
                                }
                                resolve(needUpdate);
                            }
                            else
                            {
                                reject("更新服务异常，请稍后再试");
                            }
                        }, error1 => { reject(error1); });
                    }
                    else
                    {
                        reject("更新服务异常，请稍后再试");
                    }
                }, error =>
                {
                    reject(error);
                });
            });
        }


        /// <summary>
        /// Returns an empty string once the updater launch is scheduled, or a user-facing message
        /// when no update is recorded or the updater executable is missing.
        /// </summary>
        public static string GoUpdate()
        {
            // 如果没有updateUrl，说明没有更新
            if (string.IsNullOrEmpty(targetCommitHash) || string.IsNullOrEmpty(updatePackageUrl))
            {
                return "未发现更新";
            }
            // 如果更新程序损坏，返回
            if (!File.Exists(updateExeName))
            {
                return "更新程序损坏，请重新安装“量化大师”";
            }
            // 启动外部程序
            Process updateExe = new Process();
            updateExe.StartInfo.FileName = "\"" + updateExeName + "\"";
            // Arguments in order are the full package URL, the install directory, the target
            // commit hash, the version file path and this assembly's location. Each is quoted by
            // QuoteArguments so that paths with spaces or quotes reach the updater as single
            // arguments.
            updateExe.StartInfo.Arguments = QuoteArguments.Quote(new List<string>
            {
                GetUpdatePackageUrl(), updateCopyPath, targetCommitHash, versionFileName, Assembly.GetExecutingAssembly().Location
            });
            updateExe.StartInfo.CreateNoWindow = true;
            // Shell execution is needed for the runas verb below, which requests elevation on
            // Windows major version 6 and later.
            updateExe.StartInfo.UseShellExecute = true;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                updateExe.StartInfo.Verb = "runas";
            }

            // Runs on the UI thread. The main window's closeAnyway flag is set before Shutdown is
            // called, and the updater is started after Shutdown because WPF's Shutdown returns
            // before the process ends.
            Utils.ExecInMainThread(() =>
            {
                // 关闭MainWindow
                var mainWindow = App.app as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.closeAnyway = true;
                }
                Application.Current.Shutdown();
                // 启动exe
                updateExe.Start();
            });
            return "";
        }

        // 获取版本更行信息数据
        private static Promise<JObject, string> GetUpdateInfo(string urlPrefix)
        {
            // With current version H, the query ends in current_version=H&app_version= followed by
            // Version.VersionString.
            string url = urlPrefix + "/" + repoName + "/day/meta?upgrade_type=partial" + "&current_version=" +
                GetCurrentVersion() + "&app_version=" + Version.VersionString;
            RequestData rd = new RequestData("get", url, null, null, false, true);
            return new Promise<JObject, string>((resolve, reject) =>
            {
                HttpHelper.RequestAsync(rd, data =>
                {
                    // A body that is not a JSON object resolves as null, and CheckUpdate turns
                    // that into a rejection.
                    resolve(data as JObject);
                }, err =>
                {
                    reject(err);
                });
            });
        }

        // 获取升级包地址
        private static string GetUpdatePackageUrl()
        {
            return updatePackageUrlPrefix + updatePackageUrl;
        }

        // 获取版本号
        public static string GetCurrentVersion()
        {
            // version.ini holds JSON with a version member. A missing file, unreadable or
            // unparsable content, or a missing version member all yield initCommitHash.
            if (File.Exists(versionFileName))
            {
                try
                {
                    JObject versionData = JObject.Parse(File.ReadAllText(versionFileName));
                    if (versionData?["version"] != null)
                    {
                        return versionData["version"].ToString();
                    }
                    else
                    {
                        return initCommitHash;
                    }
                }
                catch
                {
                    return initCommitHash;
                }
            }
            else
            {
                return initCommitHash;
            }
        }
    }
}
