namespace quant.Utils
{
    /// <summary>
    /// Bit flags, so kinds can be combined and tested with bitwise operators.
    /// </summary>
    enum AIProjectChangeTypes
    {
        ProjectCreated = 1,
        ProjectDeleted = 2,
        ProjectRenamed = 4,
        ProjectChanged = 8,
        /// <summary>
        /// As written, ProjectAll takes in FileChanged, not ProjectChanged.
        /// </summary>
        ProjectAll = ProjectCreated | ProjectDeleted | ProjectRenamed | FileChanged,
        
        FileCreated = 16,
        FileDeleted = 32,
        FileRenamed = 64,
        FileChanged = 128,
        /// <summary>
        /// As written, FileAll takes in ProjectChanged, not FileChanged.
        /// </summary>
        FileAll = ProjectChanged | FileCreated | FileDeleted | FileRenamed,

        All = ProjectCreated | ProjectDeleted | ProjectRenamed | ProjectChanged | FileCreated | FileDeleted | FileRenamed | FileChanged
    }
}
