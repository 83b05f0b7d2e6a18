/*
 * Describes one change under the AI base folder as its change type plus old and new project and
 * file names, all fixed at construction. Which names are null depends on the change type: a
 * created project has only a new project name, and a deleted file has only its old project and
 * file names.
 */
using System;

namespace quant.Utils
{
    class AIProjectEventArgs: EventArgs
    {
        private AIProjectChangeTypes changeType;

        private String oldProjectName;
        private String projectName;
        private String oldFileName;
        private String fileName;

        public AIProjectChangeTypes ChangeType
        {
            get { return this.changeType;  }
        }

        public String OldProjectName
        {
            get { return this.oldProjectName;  }
        }

        public String ProjectName
        {
            get { return this.projectName; }
        }

        public String OldFileName
        {
            get { return this.oldFileName;  }
        }

        public String FileName
        {
            get { return this.fileName; }
        }

        public AIProjectEventArgs(AIProjectChangeTypes changeType, String oldProjectName, String projectName, String oldFileName, String fileName)
        {
            this.changeType = changeType;
            this.oldProjectName = oldProjectName;
            this.projectName = projectName;
            this.oldFileName = oldFileName;
            this.fileName = fileName;
        }

        public override string ToString()
        {
            // Null names appear as empty text in the concatenated result.
            return "Change Type: " + this.changeType.ToString() + "; Old Project Name: " + this.oldProjectName + "; Project Name: " + this.projectName + "; Old File Name: " + this.oldFileName + "; File Name: " + this.fileName;
        }
    }
}
