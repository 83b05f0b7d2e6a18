/*
 * Represents one project folder and keeps a list of AIFile objects for the files directly inside
 * it, built by RefreshFiles at construction. File creation, removal and folder renaming go through
 * this object so the list follows the disk. The project name is the folder name: renaming moves
 * the folder and repoints every listed file. The description lives in README.md in the folder, and
 * hashing and equality follow the project name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace quant.Utils
{
    class AIProject
    {
        /// <summary>
        /// Taken from the name hash at construction; a later rename does not update it.
        /// </summary>
        private int id;

        private bool isRunning;
        private DirectoryInfo dirInfo;
        private List<AIFile> aiFiles;

        public int Id
        {
            get { return this.id; }
        }

        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
            set
            {
                this.isRunning = value;
            }
        }

        public String ProjectPath
        {
            get { return dirInfo.FullName; }
        }

        public String ProjectName
        {
            get { return dirInfo.Name; }
            set {
                // Empty values and the current name are ignored; the target takes a suffix when
                // taken, e.g. renaming to "demo" beside an existing demo gives demo_1.
                if (String.IsNullOrEmpty(value) || value.Equals(dirInfo.Name))
                {
                    return;
                }
                String newProjectPath = AIHelper.GetAvailableProjectPath(value);
                try
                {
                    Directory.Move(dirInfo.FullName, newProjectPath);
                    dirInfo = new DirectoryInfo(newProjectPath);
                    foreach (AIFile file in aiFiles)
                    {
                        // Each AIFile is pointed at its file name under the new folder; its cached
                        // content is kept.
                        file.FileInfo = new FileInfo(newProjectPath + "\\" + file.FileName);
                    }
                }
                catch
                {
                    // Any failure ends the setter quietly, with no error passed on.
                    return;
                }
            }
        }

        public String ProjectDescription
        {
            // A missing or unreadable README.md reads as an empty string.
            get
            {
                String readmePath = dirInfo.FullName + "\\README.md";
                if (File.Exists(readmePath))
                {
                    try
                    {
                        return File.ReadAllText(readmePath);
                    }
                    catch
                    {
                        return String.Empty;
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                // Writing replaces README.md entirely, creating it if needed; null writes an empty
                // file, and exceptions are not caught here.
                TextWriter txt = TextWriter.Synchronized(File.CreateText(dirInfo.FullName + "\\README.md"));
                txt.Write(value ?? "");
                txt.Flush();
                txt.Close();
            }
        }

        public List<AIFile> ProjectFiles
        {
            get { return this.aiFiles; }
        }

        public List<AIFile> ProjectEditableFiles
        {
            // Filtered on each access through CheckIsEditableFileByExtension, so only .py files
            // come back.
            get
            {
                List<AIFile> editableFiles = new List<AIFile>();
                foreach (AIFile file in this.aiFiles)
                {
                    if (AIHelper.CheckIsEditableFileByExtension(file.FileInfo.Extension))
                    {
                        editableFiles.Add(file);
                    }
                }

                return editableFiles;
            }
        }

        public AIProject(DirectoryInfo dirInfo)
        {
            this.dirInfo = dirInfo ?? throw new ArgumentNullException("dirInfo", "Argument dirInfo cannot be null !");

            this.id = GetHashCode();

            // Files are scanned once here; later disk changes need another RefreshFiles call.
            RefreshFiles();
        }

        public void CreateFile(String name = "main", String extension = ".py", String content = null)
        {
            // The extension is forced, then a suffix is added when the base name is taken, e.g.
            // creating "main" twice gives main.py then main_1.py.
            name = AIHelper.GetAvailableFilePath(AIHelper.EnsureExtension(name, extension), dirInfo.FullName);
            FileInfo fileInfo = new FileInfo(name);
            try
            {
                TextWriter tw = TextWriter.Synchronized(File.CreateText(name));
                tw.Write(content ?? "");
                tw.Flush();
                tw.Close();
            }
            catch (Exception e)
            {
                // A write failure is only logged; the AIFile is still added to the list.
                Console.WriteLine(e);
            }
            aiFiles.Add(new AIFile(this, fileInfo));
        }

        /// <summary>
        /// Expects a full name with extension, such as "main.py"; returns false when no such file
        /// exists on disk.
        /// </summary>
        public bool RemoveFile(String name)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name", "File name cannot be null or empty !");

            String filePath = dirInfo.FullName + "\\" + name;
            if (File.Exists(filePath))
            {
                try
                {
                    AIFile found = null;
                    foreach (AIFile file in aiFiles)
                    {
                        if (file.FileName.Equals(name))
                        {
                            found = file;
                            break;
                        }
                    }
                    // The first matching list entry is removed, and the file is deleted whether or
                    // not one was found.
                    if (found != null)
                    {
                        aiFiles.Remove(found);
                    }
                    File.Delete(filePath);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public List<AIFile> RefreshFiles()
        {
            // Replaces the list with a new one, so earlier AIFile objects, with any unsaved cached
            // content, drop out of the project.
            this.aiFiles = new List<AIFile>();

            FileInfo[] fileInfos = dirInfo.GetFiles();
            foreach (FileInfo info in fileInfos)
            {
                aiFiles.Add(new AIFile(this, info));
            }

            return aiFiles;
        }

        /// <summary>
        /// Case-sensitive match on the full file name; null when nothing matches.
        /// </summary>
        public AIFile GetFileByName(String name)
        {
            foreach (AIFile file in aiFiles)
            {
                if (file.FileName.Equals(name))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Hash and equality follow the current folder name, so a rename changes both.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ProjectName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AIProject))
            {
                return false;
            }

            return this.ProjectName.Equals(((AIProject)obj).ProjectName);
        }
    }
}
