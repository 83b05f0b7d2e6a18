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
        /// ProjectAll takes in every project kind.
        /// </summary>
        ProjectAll = ProjectCreated | ProjectDeleted | ProjectRenamed | ProjectChanged,
        
        FileCreated = 16,
        FileDeleted = 32,
        FileRenamed = 64,
        FileChanged = 128,
        /// <summary>
        /// FileAll takes in every file kind.
        /// </summary>
        FileAll = FileChanged | FileCreated | FileDeleted | FileRenamed,

        All = ProjectCreated | ProjectDeleted | ProjectRenamed | ProjectChanged | FileCreated | FileDeleted | FileRenamed | FileChanged
    }
}
