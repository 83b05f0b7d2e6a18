/*
 * Wraps one file inside an AI project, caching its text and tracking whether that text differs
 * from what was last read from or written to disk. The first read of FileContent loads the text
 * from disk and records its hash as the saved hash. Setting FileContent changes only the cache;
 * Save writes the cache back and records its hash again. Rename moves the file on disk and swaps
 * in a new FileInfo, while Remove hands deletion to the owning AIProject by file name.
 */
using System;
using System.IO;

namespace quant.Utils
{
    class AIFile
    {
        private AIProject project;
        private FileInfo fileInfo;
        /// <summary>
        /// Null until FileContent is first read or set; Save treats null as nothing to write.
        /// </summary>
        private String fileContentCache;
        /// <summary>
        /// Hash of the text last loaded from or written to disk, compared with the cache's hash to
        /// decide IsSaved.
        /// </summary>
        private int savedFileContentHashCode;

        public AIProject Project
        {
            get { return this.project; }
        }

        /// <summary>
        /// With no cache this reports the empty-string hash, the same value the constructor stores
        /// as saved, so an untouched file reads as saved.
        /// </summary>
        public int CurrentContentHashCode
        {
            get
            {
                if (this.fileContentCache != null)
                {
                    return this.fileContentCache.GetHashCode();
                }
                else
                {
                    return "".GetHashCode();
                }
            }
        }

        public int SavedContentHashCode
        {
            get { return this.savedFileContentHashCode; }
        }

        /// <summary>
        /// Decided by comparing hash codes alone, not the text itself.
        /// </summary>
        public bool IsSaved
        {
            get { return this.CurrentContentHashCode == this.SavedContentHashCode; }
        }

        public FileInfo FileInfo
        {
            get
            {
                return this.fileInfo;
            }
            set
            {
                this.fileInfo = value;
            }
        }

        public String FileName
        {
            get { return fileInfo.Name;  }
            // Assigning a name renames the file with .py forced, e.g. "test.txt" becomes
            // "test.py"; Rename's result is not passed on.
            set {
                Rename(value, ".py");
            }
        }

        public String FileExtension
        {
            get { return fileInfo.Extension; }
        }

        public String FileContent
        {
            get {
                try
                {
                    if (this.fileContentCache == null)
                    {
                        // A file missing on disk loads as an empty string, and the hash taken next
                        // becomes the saved baseline, so freshly loaded content counts as saved.
                        this.fileContentCache = (fileInfo.Exists ? File.ReadAllText(fileInfo.FullName) : "");
                        this.savedFileContentHashCode = this.fileContentCache.GetHashCode();
                    }
                    return this.fileContentCache;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return "";
                }
            }
            set {
                // Only the cache changes; nothing reaches disk until Save, and IsSaved turns false
                // once the new text hashes differently.
                this.fileContentCache = value;
            }
        }

        public AIFile(AIProject project, FileInfo fileInfo)
        {
            this.project = project;
            this.fileInfo = fileInfo;
            this.savedFileContentHashCode = "".GetHashCode();
        }

        public void Remove()
        {
            // Deletion goes through the project so the file also leaves the project's list.
            this.project.RemoveFile(this.fileInfo.Name);
        }
        
        public bool Rename(String name, String extension = null)
        {
            // An empty name or the current name counts as success with nothing moved.
            if (String.IsNullOrEmpty(name) || name.Equals(this.FileName))
            {
                return true;
            }

            name = AIHelper.EnsureExtension(name, extension);
            String originFilePath = this.fileInfo.FullName;
            // GetAvailableFilePath adds a numeric suffix when the base name is taken in the
            // folder, e.g. "main.py" beside an existing main becomes main_1.py.
            String newFilePath = AIHelper.GetAvailableFilePath(name, this.fileInfo.DirectoryName);

            // When the file is not on disk the rename reports false and FileInfo is left
            // unchanged.
            if (File.Exists(originFilePath))
            {
                try
                {
                    File.Move(originFilePath, newFilePath);
                    // FileInfo is replaced only after the move succeeds, so a failed move keeps
                    // the old path.
                    this.fileInfo = new FileInfo(newFilePath);
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }
            }

            return false;
        }

        public bool Save()
        {
            // Nothing is written when content was never loaded or edited, or when its hash still
            // equals the saved hash.
            if (this.fileContentCache == null || this.IsSaved)
            {
                return true;
            }

            try
            {
                // CreateText creates or truncates the file, so the cached text replaces the whole
                // file.
                StreamWriter sw = File.CreateText(this.fileInfo.FullName);
                sw.Write(this.fileContentCache);

                sw.Flush();
                sw.Close();
                // The saved hash moves only after the write completes; on an exception it keeps
                // its old value and IsSaved stays false.
                this.savedFileContentHashCode = this.CurrentContentHashCode;

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
