/*
 * Manages AI code projects stored as subdirectories under one base folder, each holding script
 * files. The static constructor creates that folder if needed and starts a FileSystemWatcher over
 * it and its subdirectories. Each watcher callback classifies the relative path as a project (no
 * backslash) or a file inside a project, builds an AIProjectEventArgs, then raises the matching
 * specific event followed by the general AIChanged event, each run on the WPF dispatcher under one
 * lock. The other static methods list, create, find and remove projects and choose free names by
 * adding numeric suffixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace quant.Utils
{
    class AIHelper
    {
        /// <summary>
        /// Projects are the direct subfolders of this path; the watcher's relative names are
        /// measured from here, which IsProject and GetProjectName rely on.
        /// </summary>
        public static readonly String basePath = DataStorage.BasePath + "\\AI";

        public delegate void AIProjectChangeHandler(object sender, AIProjectEventArgs e);
        /// <summary>
        /// Raised after each classified change, in addition to the specific event, with the same
        /// arguments.
        /// </summary>
        public static event AIProjectChangeHandler AIChanged;
        public static event AIProjectChangeHandler AIProjectChanged;
        public static event AIProjectChangeHandler AIProjectCreated;
        public static event AIProjectChangeHandler AIProjectDeleted;
        public static event AIProjectChangeHandler AIProjectRenamed;
        public static event AIProjectChangeHandler AIProjectFileChanged;
        public static event AIProjectChangeHandler AIProjectFileCreated;
        public static event AIProjectChangeHandler AIProjectFileDeleted;
        public static event AIProjectChangeHandler AIProjectFileRenamed;

        /// <summary>
        /// Shared by every dispatched handler so handler invocations never overlap.
        /// </summary>
        private static Object eventLock = new Object();
        private static FileSystemWatcher fileSystemWatcher;

        /// <summary>
        /// Runs once before AIHelper is first used, so touching any member creates the base folder
        /// and starts watching it.
        /// </summary>
        static AIHelper()
        {
            // 检查获得 AI 代码文件的根目录
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }

            // 初始化 FileSystemWatcher
            fileSystemWatcher = new FileSystemWatcher(basePath);
            fileSystemWatcher.Created += FileSystemWatcher_Changed;
            fileSystemWatcher.Changed += FileSystemWatcher_Changed;
            fileSystemWatcher.Deleted += FileSystemWatcher_Changed;
            fileSystemWatcher.Renamed += FileSystemWatcher_Renamed;
            fileSystemWatcher.EnableRaisingEvents = true;
            // With subdirectories included, changes inside project folders arrive with names such
            // as "proj\\main.py", which the helpers below split on the backslash.
            fileSystemWatcher.IncludeSubdirectories = true;
        }

        /// <summary>
        /// A top-level rename becomes a project rename with old and new folder names; a deeper one
        /// becomes a file rename with names split from both paths, e.g. "p\\a.py" to "p\\b.py"
        /// gives project p to p and file a.py to b.py.
        /// </summary>
        private static void FileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            AIProjectEventArgs eventArg;

            if (IsProject(e.Name))
            {
                eventArg = new AIProjectEventArgs(AIProjectChangeTypes.ProjectRenamed, e.OldName, e.Name, null, null);
                if (AIProjectRenamed != null)
                {
                    EnsureMainThread(() =>
                    {
                        AIProjectRenamed.Invoke(sender, eventArg);
                    });
                }
            }
            else
            {
                eventArg = new AIProjectEventArgs(AIProjectChangeTypes.FileRenamed, GetProjectName(e.OldName), GetProjectName(e.Name), GetFileName(e.OldName), GetFileName(e.Name));
                if (AIProjectFileRenamed != null)
                {
                    EnsureMainThread(() =>
                    {
                        AIProjectFileRenamed.Invoke(sender, eventArg);
                    });
                }
            }

            // The general event follows the specific one on every rename.
            if (AIChanged != null)
            {
                EnsureMainThread(() =>
                {
                    AIChanged.Invoke(sender, eventArg);
                });
            }
        }

        /// <summary>
        /// Serves created, deleted and changed notifications, switching on ChangeType; any other
        /// type leaves eventArg null, so AIChanged is not raised.
        /// </summary>
        private static void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            bool isProject = IsProject(e.Name);
            AIProjectEventArgs eventArg = null;

            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    if (isProject)
                    {
                        // A new project has no old name, so only the new project name is set.
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.ProjectCreated, null, GetProjectName(e.Name), null, null);
                        if (AIProjectCreated != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectCreated.Invoke(sender, eventArg);
                            });
                        }
                    }
                    else
                    {
                        // For a created file the project name fills both sides and only the new
                        // file name is set.
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.FileCreated, GetProjectName(e.Name), GetProjectName(e.Name), null, GetFileName(e.Name));
                        if (AIProjectFileCreated != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectFileCreated.Invoke(sender, eventArg);
                            });
                        }
                    }
                    break;
                case WatcherChangeTypes.Deleted:
                    if (isProject)
                    {
                        // A deleted project carries only its old name.
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.ProjectDeleted, GetProjectName(e.Name), null, null, null);
                        if (AIProjectDeleted != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectDeleted.Invoke(sender, eventArg);
                            });
                        }
                    }
                    else
                    {
                        // A deleted file carries its old file name and no new one.
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.FileDeleted, GetProjectName(e.Name), GetProjectName(e.Name), GetFileName(e.Name), null);
                        if (AIProjectFileDeleted != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectFileDeleted.Invoke(sender, eventArg);
                            });
                        }
                    }
                    break;
                case WatcherChangeTypes.Changed:
                    if (isProject)
                    {
                        // A changed top-level entry carries the project name on both sides and no
                        // file names.
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.ProjectChanged, GetProjectName(e.Name), GetProjectName(e.Name), null, null);
                        if (AIProjectChanged != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectChanged.Invoke(sender, eventArg);
                            });
                        }
                    }
                    else
                    {
                        eventArg = new AIProjectEventArgs(AIProjectChangeTypes.FileChanged, GetProjectName(e.Name), GetProjectName(e.Name), GetFileName(e.Name), GetFileName(e.Name));
                        if (AIProjectFileChanged != null)
                        {
                            EnsureMainThread(() =>
                            {
                                AIProjectFileChanged.Invoke(sender, eventArg);
                            });
                        }
                    }
                    break;
            }

            // The general event fires only when a case above built arguments.
            if (eventArg != null && AIChanged != null)
            {
                EnsureMainThread(() => {
                    AIChanged.Invoke(sender, eventArg);
                });
            }
        }

        /// <summary>
        /// Watcher events arrive on worker threads, so the action runs synchronously on the
        /// application's dispatcher thread under eventLock; a handler's exception is caught and
        /// only its stack trace printed, so it does not escape into the watcher callback.
        /// </summary>
        private static void EnsureMainThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (eventLock)
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// A relative name without a backslash is a top-level entry, such as "proj"; any top-level
        /// entry, file or folder, counts as a project.
        /// </summary>
        private static bool IsProject(String path)
        {
            if (path.IndexOf("\\") > -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the text before the first backslash, e.g. "proj\\sub\\a.py" gives "proj"; a name
        /// without one is returned whole.
        /// </summary>
        private static String GetProjectName(String path)
        {
            int slashIndex = path.IndexOf("\\");
            if (slashIndex > -1)
            {
                return path.Substring(0, slashIndex);
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Returns the text after the last backslash, e.g. "proj\\sub\\a.py" gives "a.py"; a name
        /// without one gives an empty string.
        /// </summary>
        private static String GetFileName(String path)
        {
            int slashIndex = path.LastIndexOf("\\");
            if (slashIndex > -1)
            {
                return path.Substring(slashIndex + 1);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// 获取项目列表。
        /// </summary>
        public static List<AIProject> GetProjectList()
        {
            // Builds a fresh AIProject for each immediate subfolder, each scanning its own files,
            // so the list reflects the disk at call time.
            List<AIProject> list = new List<AIProject>();
            DirectoryInfo dirInfo = new DirectoryInfo(basePath);
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                list.Add(new AIProject(dir));
            }
            return list;
        }

        /// <summary>
        /// 检查项目文件后缀名是否为可编辑文件。
        /// </summary>
        public static bool CheckIsEditableFileByExtension(String extension)
        {
            // Only the exact lowercase ".py" is editable; ".PY" is not.
            if (extension == ".py")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 用指定名称（若未指定，则使用默认名称）创建项目。
        /// </summary>
        public static AIProject CreateProject(String name = null)
        {
            // Defaults to "project" and takes a suffix when that folder exists, e.g. giving
            // "project_1".
            DirectoryInfo dirInfo = new DirectoryInfo(GetAvailableDirectoryPath(name ?? "project", basePath));
            dirInfo.Create();
            AIProject project = new AIProject(dirInfo);
            // A new project starts with main.py in its empty folder and an empty README.md written
            // by the description setter.
            project.CreateFile("main", ".py");
            project.ProjectDescription = "";
            return project;
        }

        /// <summary>
        /// 删除指定项目。
        /// </summary>
        public static bool RemoveProject(AIProject project)
        {
            try
            {
                // Deletes the folder recursively; any failure, a missing folder included, is
                // reported only as false.
                Directory.Delete(project.ProjectPath, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 通过名称获取项目。
        /// </summary>
        public static AIProject GetProjectByName(String name)
        {
            if (name == null)
                throw new ArgumentNullException("name", "Argument name cannot be null !");

            // The name is joined straight onto the base path; null is returned when no such folder
            // exists.
            DirectoryInfo dirInfo = new DirectoryInfo(basePath + "\\" + name);
            if (dirInfo.Exists)
            {
                return new AIProject(dirInfo);
            }
            return null;
        }

        /// <summary>
        /// 确保文件名具有指定扩展名。
        /// </summary>
        public static String EnsureExtension(String name, String extension)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name", "File name cannot be null or empty !");

            // A null or empty extension leaves the name as given, including any extension it
            // already has.
            if (String.IsNullOrEmpty(extension))
            {
                return name;
            }

            // Everything from the last dot is replaced, e.g. "a.b.txt" with ".py" gives "a.b.py";
            // a name without a dot just gets the extension appended.
            int dotIndex = name.LastIndexOf(".");
            name = dotIndex > -1 ? name.Substring(0, dotIndex) : name;
            return name + extension;
        }

        /// <summary>
        /// 获取父目录中可用的目录路径。
        /// </summary>
        public static String GetAvailableDirectoryPath(String name, String parentDirectoryPath)
        {
            DirectoryInfo pDirInfo = new DirectoryInfo(parentDirectoryPath);
            // When the parent folder does not exist, the bare name is returned rather than a full
            // path.
            if (pDirInfo.Exists)
            {
                DirectoryInfo[] dirs = pDirInfo.GetDirectories();
                String[] names = new String[dirs.Length];
                for (int i = 0; i < dirs.Length; i++)
                {
                    names[i] = dirs[i].Name;
                }
                // Only subfolder names in the parent are compared, not file names.
                return parentDirectoryPath + "\\" + GetDifferentNameInArray(name, names);
            }

            return name;
        }

        /// <summary>
        /// 获取可用的项目路径。
        /// </summary>
        public static String GetAvailableProjectPath(String name)
        {
            return GetAvailableDirectoryPath(name: name, parentDirectoryPath: basePath);
        }

        /// <summary>
        /// 获取目录中可用的文件名称。
        /// </summary>
        public static String GetAvailableFilePath(String name, String parentDirectoryPath)
        {
            // The extension is split off so only base names are compared; an existing "main.txt"
            // also takes the name main, so "main.py" becomes main_1.py.
            int dotIndex = name.LastIndexOf(".");
            String extension = String.Empty;
            if (dotIndex > -1)
            {
                extension = name.Substring(dotIndex);
                name = name.Substring(0, dotIndex);
            }
            DirectoryInfo pDirInfo = new DirectoryInfo(parentDirectoryPath);
            if (pDirInfo.Exists)
            {
                FileInfo[] fileInfos = pDirInfo.GetFiles();
                String[] names = new String[fileInfos.Length];
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    names[i] = fileInfos[i].Name.Substring(0, fileInfos[i].Name.Length - fileInfos[i].Extension.Length);
                }
                return parentDirectoryPath + "\\" + GetDifferentNameInArray(name, names) + extension;
            }

            // Without a parent folder the name is returned with no suffix check.
            return parentDirectoryPath + "\\" + name + extension;
        }

        /// <summary>
        /// Returns defaultName when no entry equals it; otherwise defaultName, an underscore and
        /// one more than the largest integer after "defaultName_" in any entry. Example: main,
        /// main_2 and main_x give main_3, since main_x does not parse; main_4 alone gives main,
        /// because the plain name is free.
        /// </summary>
        private static String GetDifferentNameInArray(String defaultName, String[] names)
        {
            String pre = defaultName + "_";

            bool defaultNameIsUsed = false;
            // Starts at 0, so the first suffix handed out is 1.
            int fromIndex = 0;

            foreach (String name in names)
            {
                if (name.Equals(defaultName))
                {
                    defaultNameIsUsed = true;
                }
                else
                {
                    if (name.StartsWith(pre))
                    {
                        int index = -1;
                        if (int.TryParse(name.Substring(pre.Length), out index))
                        {
                            fromIndex = fromIndex < index ? index : fromIndex;
                        }
                    }
                }
            }

            if (defaultNameIsUsed)
            {
                return pre + (fromIndex = fromIndex + 1);
            }
            else
            {
                return defaultName;
            }
        }
    }
}
