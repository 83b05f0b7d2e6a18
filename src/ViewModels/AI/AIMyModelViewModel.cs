/*
 * Backs the AI project browser and code editor pane. It keeps a list of ProjectViewModel wrappers
 * over AIProject objects, and each wrapper holds FileViewModel wrappers over its editable AIFile
 * entries, with one current project and one current file at a time. User gestures arrive as
 * commands that hand creation and deletion to AIHelper or to the model objects. The lists
 * themselves change only in OnAIChanged, when AIHelper.AIChanged reports a change. Whenever
 * CurrentDocument is raised, the chosen file's TextDocument is pushed into the embedded
 * AIKerasWorkStationViewModel, whose save, save-as and run-state events call back into this class.
 * On main-window exit it lists unsaved files and lets the user save, discard or cancel.
 */
using ICSharpCode.AvalonEdit.Document;
using MvvmDialogs;
using quant.Utils;
using quant.Views;
using quant.Views.AI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using quant.ViewModels.AI.Common;

namespace quant.ViewModels.AI
{
    /// <summary>
    /// Registers with AppExitHelper and the static AIHelper.AIChanged event in its constructor;
    /// Dispose (also run from the finalizer) removes both registrations.
    /// </summary>
    class AIMyModelViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Editor and runner pane; it receives the current document through the PropertyChanged
        /// hook set up in the constructor.
        /// </summary>
        private AIKerasWorkStationViewModel pythonEditorVM;
        public AIKerasWorkStationViewModel PythonEditorVM
        {
            get
            {
                return pythonEditorVM;
            }
            set
            {
                pythonEditorVM = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<ProjectViewModel> projectList;
        public ObservableCollection<ProjectViewModel> ProjectList
        {
            get
            {
                return projectList;
            }
            set
            {
                projectList = value;
                NotifyPropertyChanged();
            }
        }

        private ProjectViewModel currentProject;
        public ProjectViewModel CurrentProject
        {
            get
            {
                return currentProject;
            }
            set
            {
                // The extra notifications are needed because FileList, ProjectDescription,
                // IsFileOpened and CurrentDocument are all computed from currentProject; raising
                // CurrentDocument also makes the constructor's hook hand the new document to the
                // editor.
                currentProject = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("FileList");
                NotifyPropertyChanged("ProjectDescription");
                NotifyPropertyChanged("IsFileOpened");
                NotifyPropertyChanged("CurrentDocument");
            }
        }

        /// <summary>
        /// Forwards to the current project's Files; it reads null and the setter does nothing while
        /// no project is current.
        /// </summary>
        public ObservableCollection<FileViewModel> FileList
        {
            get
            {
                if (currentProject != null)
                {
                    return currentProject.Files;
                }
                return null;
            }
            set
            {
                if (currentProject != null)
                {
                    currentProject.Files = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read from the first project with IsTempSelected set. With none, it
        /// offers only the new-project entry. Otherwise it offers open or close depending on
        /// IsOpened, plus rename and delete, each carrying that project view model next to its
        /// command.
        /// </summary>
        public ObservableCollection<ContextAction> ProjectContextItemList
        {
            get
            {
                ObservableCollection<ContextAction> contextActionList = new ObservableCollection<ContextAction>();
                ProjectViewModel targetProjectVM = null;
                foreach (ProjectViewModel projectVM in projectList)
                {
                    if (projectVM.IsTempSelected)
                    {
                        targetProjectVM = projectVM;
                        break;
                    }
                }
                if (targetProjectVM == null)
                {
                    contextActionList.Add(new ContextAction(null, "新建项目", NewProjectCmd));
                }
                else
                {
                    if (targetProjectVM.IsOpened)
                    {
                        contextActionList.Add(new ContextAction(targetProjectVM, "关闭项目", CloseProjectCmd));
                    }
                    else
                    {
                        contextActionList.Add(new ContextAction(targetProjectVM, "打开项目", OpenProjectCmd));
                    }
                    contextActionList.Add(new ContextAction(targetProjectVM, "重命名", PreRenameProjectCmd));
                    contextActionList.Add(new ContextAction(targetProjectVM, "删除项目", RemoveProjectCmd));
                }
                return contextActionList;
            }
        }

        /// <summary>
        /// Rebuilt on every read. Without a current project, or with no selected file in it, only
        /// the new-file entry is offered; otherwise rename and delete for the first file whose
        /// IsSelected is true.
        /// </summary>
        public ObservableCollection<ContextAction> FileContextItemList
        {
            get
            {
                ObservableCollection<ContextAction> contextActionList = new ObservableCollection<ContextAction>();
                if (currentProject == null)
                {
                    contextActionList.Add(new ContextAction(null, "新建文件", NewFileCmd));
                    return contextActionList;
                }
                FileViewModel targetFileVM = null;
                foreach (FileViewModel fileVM in currentProject.Files)
                {
                    if (fileVM.IsSelected)
                    {
                        targetFileVM = fileVM;
                        break;
                    }
                }
                if (targetFileVM == null)
                {
                    contextActionList.Add(new ContextAction(null, "新建文件", NewFileCmd));
                }
                else
                {
                    contextActionList.Add(new ContextAction(targetFileVM, "重命名", PreRenameFileCmd));
                    contextActionList.Add(new ContextAction(targetFileVM, "删除文件", RemoveFileCmd));
                }
                return contextActionList;
            }
        }

        /// <summary>
        /// True only when a project is current and that project has a current file; callers raise
        /// it by hand after changing either.
        /// </summary>
        public bool IsFileOpened
        {
            get
            {
                return currentProject != null && currentProject.CurrentFile != null;
            }
        }

        /// <summary>
        /// The setter writes through to the current project and is ignored when there is none;
        /// reads give null for an empty description.
        /// </summary>
        public string ProjectDescription
        {
            get
            {
                if (currentProject != null)
                {
                    return currentProject.ProjectDescription;
                }
                return null;
            }
            set
            {
                if (currentProject != null)
                {
                    currentProject.ProjectDescription = value;
                    NotifyPropertyChanged("ProjectDescription");
                }
            }
        }

        /// <summary>
        /// The setter replaces the file's document without raising a notification, so the editor is
        /// not updated by it.
        /// </summary>
        public TextDocument CurrentDocument
        {
            get
            {
                if (currentProject != null && currentProject.CurrentFile != null)
                {
                    return currentProject.CurrentFile.Document;
                }
                return null;
            }
            set
            {
                if (currentProject != null && currentProject.CurrentFile != null)
                {
                    currentProject.CurrentFile.Document = value;
                }
            }
        }

        /// <summary>
        /// The editor gets a callback rather than a fixed path, so each call resolves the full path
        /// of whatever file is current at that moment, or null when no file is open.
        /// </summary>
        public AIMyModelViewModel()
        {
            pythonEditorVM = new AIKerasWorkStationViewModel(() =>
            {
                if (currentProject == null || currentProject.CurrentFile == null)
                {
                    return null;
                }
                return currentProject.CurrentFile.AIFile.FileInfo.FullName;
            }, null);

            // Loaded once here; afterwards entries are added or removed only in OnAIChanged.
            projectList = ProjectViewModel.ConvertToProjectVMs(AIHelper.GetProjectList());

            AppExitHelper.AddMainWindowExitListener(OnWindowExit);
            AIHelper.AIChanged += OnAIChanged;
            // FileSaveCommand's action takes no parameter, so the text passed by the editor is
            // dropped and the current file's Document text is what gets saved.
            pythonEditorVM.OnSave += (object sender, string text) =>
            {
                FileSaveCommand.Execute(text);
            };
            // Save-as goes through CreateFile, which creates "main" with the ".py" extension in
            // the selected project, holding the editor's text.
            pythonEditorVM.OnSaveAs += (object sender, string text) =>
            {
                CreateFile(text);
            };
            // A start marks only the current project as running; a stop clears the flag on every
            // project that has it set.
            pythonEditorVM.RunningStateChanged += (object sender, bool isRunning) =>
            {
                if (isRunning)
                {
                    currentProject.IsRunning = true;
                    return;
                }
                foreach (ProjectViewModel project in projectList)
                {
                    if (project.IsRunning)
                    {
                        project.IsRunning = false;
                    }
                }
            };
            // Every NotifyPropertyChanged("CurrentDocument") in this class passes through here,
            // which is how the editor follows project and file switches; a null document is passed
            // on when no file is open.
            this.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName.Equals("CurrentDocument"))
                {
                    pythonEditorVM.CurrentDocument = this.CurrentDocument;
                }
            };
        }

        ~AIMyModelViewModel()
        {
            Dispose();
        }
        
        /// <summary>
        /// Unhooks the static event and the exit listener so AIHelper and AppExitHelper stop
        /// calling into this instance.
        /// </summary>
        public void Dispose()
        {
            AIHelper.AIChanged -= OnAIChanged;
            AppExitHelper.RemoveMainWindowExitListener(OnWindowExit);
        }

        /// <summary>
        /// Returns false when no file is unsaved, leaving the close alone. Otherwise it shows a
        /// prompt and returns true whatever the answer. closeCallback runs after saving on Yes,
        /// directly on No, and not at all on Cancel.
        /// </summary>
        private bool OnWindowExit(System.Action closeCallback)
        {
            bool hasUnsavedFile = false;
            // Each inner list starts with the project name, followed by the names of that
            // project's unsaved files.
            List<List<string>> unsavedInfoList = new List<List<string>>();
            foreach (ProjectViewModel pVM in projectList)
            {
                List<string> unsavedFileNames = new List<string> { pVM.ProjectName };
                foreach (FileViewModel fVM in pVM.Files)
                {
                    if (!fVM.IsSaved)
                    {
                        hasUnsavedFile = true;
                        unsavedFileNames.Add(fVM.FileName);
                    }
                }
                unsavedInfoList.Add(unsavedFileNames);
            }

            if (hasUnsavedFile)
            {
                List<string> unsavedInfoStrings = new List<string>();
                foreach (List<string> unsavedInfo in unsavedInfoList)
                {
                    // Count 1 means only the project name is present, so projects with no unsaved
                    // file are left out of the message.
                    if (unsavedInfo.Count > 1)
                    {
                        for (int i = 0; i < unsavedInfo.Count; i++)
                        {
                            // For project "p" with unsaved "a" and "b", the lines added are "p:",
                            // "    a" and "    b".
                            unsavedInfoStrings.Add(i == 0 ? unsavedInfo[i] + ":" : "    " + unsavedInfo[i]);
                        }
                    }
                }
                MessageBoxResult result = MessageBox.Show(
                        "以下文件还未保存，是否要保存？\n\n" + string.Join("\n", unsavedInfoStrings),
                        "量化大师",
                        MessageBoxButton.YesNoCancel
                        );
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Saves only files whose IsSaved is false, across all projects, before
                        // letting the window close.
                        foreach (ProjectViewModel pVM in projectList)
                        {
                            foreach (FileViewModel fVM in pVM.Files)
                            {
                                if (!fVM.IsSaved)
                                {
                                    fVM.Save();
                                }
                            }
                        }
                        closeCallback();
                        break;
                    case MessageBoxResult.No:
                        closeCallback();
                        break;
                    case MessageBoxResult.Cancel:
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles project-level and file-level changes reported by AIHelper. The flag test picks
        /// the branch, and inside each branch exact ChangeType values are matched.
        /// </summary>
        private void OnAIChanged(object sender, AIProjectEventArgs e)
        {
            if ((e.ChangeType & AIProjectChangeTypes.ProjectAll) != 0)
            {
                // Count before the change, compared with the count after it further down.
                int originLength = projectList.Count;
                ProjectViewModel targetProjectVM = null;
                switch (e.ChangeType)
                {
                    // A new project is wrapped, appended, made current and opened, so it is
                    // selected straight away.
                    case AIProjectChangeTypes.ProjectCreated:
                        targetProjectVM = new ProjectViewModel(AIHelper.GetProjectByName(e.ProjectName));
                        ProjectList.Add(targetProjectVM);
                        CurrentProject = targetProjectVM;
                        OpenProject(targetProjectVM);
                        break;
                    case AIProjectChangeTypes.ProjectDeleted:
                        // Deletion is matched by OldProjectName. If the deleted project was
                        // current, CurrentProject is cleared, which also clears the editor's
                        // document.
                        foreach (ProjectViewModel projectVM in projectList)
                        {
                            if (projectVM.ProjectName.Equals(e.OldProjectName))
                            {
                                targetProjectVM = projectVM;
                                break;
                            }
                        }
                        if (targetProjectVM != null)
                        {
                            projectList.Remove(targetProjectVM);
                            if (currentProject == targetProjectVM)
                            {
                                CurrentProject = null;
                            }
                        }
                        break;
                    // Rename and generic changes need no list update here; ProjectName reads
                    // straight from the model.
                    case AIProjectChangeTypes.ProjectRenamed:
                    case AIProjectChangeTypes.ProjectChanged:
                        break;
                }
                // The product is zero only when the list was empty or has become empty. For
                // example, 0 to 1 gives 1 × 0 = 0 and raises ProjectList, while 3 to 2 gives 6 and
                // does not.
                if (projectList.Count * originLength == 0)
                {
                    NotifyPropertyChanged("ProjectList");
                }
            }
            else
            {
                // Applies file changes to the project named in the event, but only while some
                // project is current, because FileList reads the current project's files.
                foreach (ProjectViewModel projectVM in projectList)
                {
                    if (projectVM.Project.ProjectName.Equals(e.ProjectName) && FileList != null)
                    {
                        // The count is taken from the current project's list, so the zero test
                        // below only spots that list becoming empty or non-empty.
                        int originLength = FileList.Count;
                        projectVM.RefreshFilesByChangeType(e.ChangeType, e.OldFileName, e.FileName);
                        NotifyPropertyChanged("IsFileOpened");
                        NotifyPropertyChanged("CurrentDocument");
                        if (originLength * FileList.Count == 0)
                        {
                            NotifyPropertyChanged("FileList");
                        }
                        break;
                    }
                }

                // A newly created file is made current and put straight into rename mode.
                if (e.ChangeType == AIProjectChangeTypes.FileCreated)
                {
                    FileViewModel newFileVM = currentProject.GetFileViewModelByName(e.FileName);
                    if (newFileVM != null)
                    {
                        FileClickCmd.Execute(newFileVM);
                        newFileVM.IsEditing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the first other project that has IsSelected and stops there, which keeps at most
        /// one project selected as long as that rule already held.
        /// </summary>
        private void OpenProject(ProjectViewModel projectVM)
        {
            foreach (ProjectViewModel oldProject in projectList)
            {
                if (oldProject != projectVM)
                {
                    if (oldProject.IsSelected)
                    {
                        oldProject.IsSelected = false;
                        break;
                    }
                }
            }
            projectVM.IsOpened = true;
            projectVM.IsSelected = true;
            CurrentProject = projectVM;
            NotifyPropertyChanged("IsFileOpened");
            NotifyPropertyChanged("CurrentDocument");
        }

        /// <summary>
        /// A running project is refused with a message; otherwise it is closed and deselected, and
        /// the current project is cleared if it was this one.
        /// </summary>
        private void CloseProject(ProjectViewModel projectVM)
        {
            if (projectVM.IsRunning)
            {
                MessageBox.Show("当前项目正在运行中，无法关闭。", "关闭失败", MessageBoxButton.OK);
                return;
            }
            projectVM.IsOpened = false;
            projectVM.IsSelected = false;
            if (currentProject == projectVM)
            {
                CurrentProject = null;
            }
            NotifyPropertyChanged("IsFileOpened");
            NotifyPropertyChanged("CurrentDocument");
        }

        /// <summary>
        /// Only asks AIHelper to delete after confirmation; the entry leaves ProjectList when
        /// OnAIChanged gets the ProjectDeleted change.
        /// </summary>
        private void RemoveProject(ProjectViewModel projectVM)
        {
            if (projectVM.IsRunning)
            {
                MessageBox.Show("当前项目正在运行中，无法删除。", "删除失败", MessageBoxButton.OK);
                return;
            }
            if (MessageBox.Show("确定删除项目“" + projectVM.ProjectName + "”？此操作不可恢复。", "删除项目", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                AIHelper.RemoveProject(projectVM.Project);
            }
        }

        /// <summary>
        /// Only switches on inline editing; the rename itself happens when the bound ProjectName
        /// setter runs, which also turns editing off.
        /// </summary>
        private void PreRenameProject(ProjectViewModel projectVM)
        {
            if (projectVM.IsRunning)
            {
                MessageBox.Show("当前项目正在运行中，无法重命名。", "重命名失败", MessageBoxButton.OK);
                return;
            }
            projectVM.IsEditing = true;
        }

        /// <summary>
        /// The running check reads the model project through the file's AIFile, not a
        /// ProjectViewModel.
        /// </summary>
        private void PreRenameFile(FileViewModel fileVM)
        {
            if (fileVM.AIFile.Project.IsRunning)
            {
                MessageBox.Show("当前项目正在运行中，无法重命名此文件。", "重命名失败", MessageBoxButton.OK);
                return;
            }
            fileVM.IsEditing = true;
        }

        /// <summary>
        /// Confirmation comes first, then the file removes itself through its AIFile; the list
        /// entry is dropped in OnFileDeleted.
        /// </summary>
        private void RemoveFile(FileViewModel fileVM)
        {
            if (fileVM.AIFile.Project.IsRunning)
            {
                MessageBox.Show("当前项目正在运行中，无法删除此文件。", "删除失败", MessageBoxButton.OK);
                return;
            }
            if (MessageBox.Show("确定删除文件“" + fileVM.FileName + "”？此操作不可恢复。", "删除文件", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                fileVM.AIFile.Remove();
            }
        }

        public void CreateProject()
        {
            AIHelper.CreateProject();
        }

        /// <summary>
        /// Uses the first project with IsSelected; nothing happens when none is selected or the
        /// list is empty. No file view model is added here.
        /// </summary>
        public void CreateFile(string text = null)
        {
            if (projectList != null && projectList.Count > 0)
            {
                foreach (ProjectViewModel projectVM in projectList)
                {
                    if (projectVM.IsSelected)
                    {
                        projectVM.Project.CreateFile("main", ".py", text);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a current project. The dialog gets the current description and a
        /// callback that writes the edited text back through ProjectDescription.
        /// </summary>
        public void EditProjectDescription()
        {
            if (CurrentProject == null)
            {
                return;
            }
            AIDescriptionEditDialogModel aIDescriptionEditDialogModel = new AIDescriptionEditDialogModel(ProjectDescription, (string description) => {
                ProjectDescription = description;
            });
            new DialogService().ShowDialog<AIDescriptionEditDialog>(this, aIDescriptionEditDialogModel);
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. The object-parameter commands
        /// below cast with "as", so a parameter of another type arrives as null.
        /// </summary>
        public ICommand NewProjectCmd
        {
            get
            {
                return new RelayCommand(() => CreateProject());
            }
        }

        public ICommand OpenProjectCmd
        {
            get
            {
                return new RelayCommand<object>(projectVM => OpenProject(projectVM as ProjectViewModel));
            }
        }

        public ICommand CloseProjectCmd
        {
            get
            {
                return new RelayCommand<object>(projectVM => CloseProject(projectVM as ProjectViewModel));
            }
        }

        public ICommand RemoveProjectCmd
        {
            get
            {
                return new RelayCommand<object>(projectVM => RemoveProject(projectVM as ProjectViewModel));
            }
        }

        public ICommand PreRenameProjectCmd
        {
            get
            {
                return new RelayCommand<object>(projectVM => PreRenameProject(projectVM as ProjectViewModel));
            }
        }

        public ICommand PreRenameFileCmd
        {
            get
            {
                return new RelayCommand<object>(fileVM => PreRenameFile(fileVM as FileViewModel));
            }
        }

        public ICommand RemoveFileCmd
        {
            get
            {
                return new RelayCommand<object>(fileVM => RemoveFile(fileVM as FileViewModel));
            }
        }

        public ICommand NewFileCmd
        {
            get
            {
                return new RelayCommand(() => CreateFile());
            }
        }

        public ICommand EditCmd
        {
            get
            {
                return new RelayCommand(() => EditProjectDescription());
            }
        }

        /// <summary>
        /// Saves only the current file, and does nothing when no file is open.
        /// </summary>
        public ICommand FileSaveCommand
        {
            get
            {
                return new RelayCommand(() => {
                    if (currentProject != null && currentProject.CurrentFile != null)
                    {
                        currentProject.CurrentFile.Save();
                    }
                });
            }
        }

        /// <summary>
        /// Assumes a current project exists. Setting CurrentFile moves the file selection, and
        /// raising CurrentDocument pushes the file into the editor.
        /// </summary>
        public ICommand FileClickCmd
        {
            get
            {
                return new RelayCommand<FileViewModel>((fileVM) => {
                    currentProject.CurrentFile = fileVM;
                    NotifyPropertyChanged("IsFileOpened");
                    NotifyPropertyChanged("CurrentDocument");
                });
            }
        }

        /// <summary>
        /// Same as a left click, and it also rebuilds the file context menu for the newly selected
        /// file.
        /// </summary>
        public ICommand FileRightClickCmd
        {
            get
            {
                return new RelayCommand<FileViewModel>((fileVM) => {
                    currentProject.CurrentFile = fileVM;
                    NotifyPropertyChanged("IsFileOpened");
                    NotifyPropertyChanged("CurrentDocument");
                    NotifyPropertyChanged("FileContextItemList");
                });
            }
        }

        /// <summary>
        /// The temporary highlight moves to the clicked project. It is opened, and made current,
        /// only if it is already in the opened state; a closed project needs a double click or the
        /// open menu entry.
        /// </summary>
        public ICommand ProjectClickCmd
        {
            get
            {
                return new RelayCommand<ProjectViewModel>((projectVM) => {
                    projectVM.IsTempSelected = true;
                    foreach (ProjectViewModel oldProject in projectList)
                    {
                        if (oldProject != projectVM && oldProject.IsTempSelected)
                        {
                            oldProject.IsTempSelected = false;
                            break;
                        }
                    }
                    if (!projectVM.IsOpened)
                    {
                        return;
                    }
                    OpenProject(projectVM);
                });
            }
        }

        /// <summary>
        /// Moves the temporary highlight without opening anything, then rebuilds the project
        /// context menu for that project.
        /// </summary>
        public ICommand ProjectRightClickCmd
        {
            get
            {
                return new RelayCommand<ProjectViewModel>((projectVM) => {
                    projectVM.IsTempSelected = true;
                    foreach(ProjectViewModel oldProject in projectList)
                    {
                        if (oldProject != projectVM && oldProject.IsTempSelected)
                        {
                            oldProject.IsTempSelected = false;
                            break;
                        }
                    }
                    NotifyPropertyChanged("ProjectContextItemList");
                });
            }
        }

        /// <summary>
        /// Opens and makes current any project, whether or not it was already opened.
        /// </summary>
        public ICommand ProjectDoubleClickCmd
        {
            get
            {
                return new RelayCommand<ProjectViewModel>((projectVM) => {
                    OpenProject(projectVM);
                });
            }
        }

        /// <summary>
        /// Wraps one AIProject. It owns the file view models and the current file, and holds three
        /// separate UI states: opened (icon), selected (the project being worked on) and
        /// temporarily selected (clicked or right-clicked).
        /// </summary>
        public class ProjectViewModel : ViewModelBase
        {
            /// <summary>
            /// Gives an empty collection for null or empty input, so Files is never null after
            /// construction.
            /// </summary>
            public static ObservableCollection<ProjectViewModel> ConvertToProjectVMs(IEnumerable<AIProject> projects)
            {
                ObservableCollection<ProjectViewModel> projectVMs = new ObservableCollection<ProjectViewModel>();
                if (projects == null || projects.Count() == 0)
                {
                    return projectVMs;
                }
                foreach (AIProject project in projects)
                {
                    projectVMs.Add(new ProjectViewModel(project));
                }
                return projectVMs;
            }
            
            private AIProject project;
            public AIProject Project
            {
                get
                {
                    return project;
                }
                set
                {
                    project = value;
                    NotifyPropertyChanged();
                }
            }

            private ObservableCollection<FileViewModel> files;
            public ObservableCollection<FileViewModel> Files
            {
                get
                {
                    return files;
                }
                set
                {
                    files = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// The new file is marked selected first, then the first other selected file is
            /// cleared. Setting null clears one selection and leaves none marked.
            /// </summary>
            private FileViewModel currentFile;
            public FileViewModel CurrentFile
            {
                get
                {
                    return currentFile;
                }
                set
                {
                    this.currentFile = value;
                    if (currentFile != null)
                    {
                        currentFile.IsSelected = true;
                    }
                    foreach (FileViewModel oldFile in files)
                    {
                        if (oldFile != currentFile)
                        {
                            if (oldFile.IsSelected)
                            {
                                oldFile.IsSelected = false;
                                break;
                            }
                        }
                    }
                    NotifyPropertyChanged();
                }
            }
            
            private bool isOpened;
            public bool IsOpened
            {
                get
                {
                    return isOpened;
                }
                set
                {
                    isOpened = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ProjectIcon");
                }
            }

            private bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ProjectBackground");
                }
            }
            
            private bool isTempSelected;
            public bool IsTempSelected
            {
                get
                {
                    return isTempSelected;
                }
                set
                {
                    isTempSelected = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ProjectBackground");
                }
            }

            private bool isEditing;
            public bool IsEditing
            {
                get
                {
                    return isEditing;
                }
                set
                {
                    isEditing = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// True only when every file reports saved; a project with no files counts as saved.
            /// </summary>
            public bool IsSaved
            {
                get
                {
                    foreach (FileViewModel file in files)
                    {
                        if (!file.IsSaved)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Reads and writes the model's flag, so FileViewModel checks through AIFile.Project
            /// see the same value.
            /// </summary>
            public bool IsRunning
            {
                get
                {
                    return project.IsRunning;
                }
                set
                {
                    project.IsRunning = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// IsSelected takes precedence over IsTempSelected, and neither gives a transparent
            /// background.
            /// </summary>
            public string ProjectBackground
            {
                get
                {
                    return isSelected ? "#b7dff0" : isTempSelected ? "#f2f9fb" : "transparent";
                }
            }

            public string ProjectIcon
            {
                get
                {
                    return isOpened ? "FolderOutlinepenOutline" : "Folder";
                }
            }

            /// <summary>
            /// Setting the name ends inline editing, so the rename box closes once a value is
            /// committed.
            /// </summary>
            public string ProjectName
            {
                get
                {
                    return project.ProjectName;
                }
                set
                {
                    project.ProjectName = value;
                    NotifyPropertyChanged("ProjectName");
                    IsEditing = false;
                }
            }

            /// <summary>
            /// An empty description reads as null; the setter raises no notification, which
            /// AIMyModelViewModel.ProjectDescription does itself.
            /// </summary>
            public string ProjectDescription
            {
                get
                {
                    return string.IsNullOrEmpty(project.ProjectDescription) ? null : project.ProjectDescription;
                }
                set
                {
                    project.ProjectDescription = value;
                }
            }

            /// <summary>
            /// Builds file view models from project.ProjectEditableFiles right away; a null project
            /// throws ArgumentNullException.
            /// </summary>
            public ProjectViewModel(AIProject project, bool isOpened = false)
            {
                if (project == null)
                {
                    throw new ArgumentNullException("project", "Argument \"project\" cannot be null !");
                }
                this.project = project;
                this.files = FileViewModel.ConvertToFileVMs(project.ProjectEditableFiles);
                this.isOpened = isOpened;
            }

            public FileViewModel GetFileViewModelByName(string name)
            {
                foreach (FileViewModel file in files)
                {
                    if (file.FileName.Equals(name))
                    {
                        return file;
                    }
                }
                return null;
            }

            /// <summary>
            /// Ignores project-level change types; of the file types, only FileCreated and
            /// FileDeleted change the list.
            /// </summary>
            public void RefreshFilesByChangeType(AIProjectChangeTypes changeType, string oldFileName, string fileName)
            {
                if ((changeType & (AIProjectChangeTypes.FileAll)) == 0)
                {
                    return;
                }
                switch (changeType)
                {
                    case AIProjectChangeTypes.FileCreated:
                        OnFileCreated(fileName);
                        break;
                    case AIProjectChangeTypes.FileDeleted:
                        OnFileDeleted(oldFileName);
                        break;
                }
            }

            /// <summary>
            /// Inserts a file in name order, assuming the list is already sorted. Null lookups,
            /// non-editable extensions and names already present are skipped. For names "a", "c",
            /// "d" and new "b", the last smaller name is at index 0, so it goes in at 1; for "z"
            /// the index becomes 3, which equals Count, so it is appended.
            /// </summary>
            private void OnFileCreated(string name)
            {
                AIFile file = project.GetFileByName(name);
                if (file == null)
                {
                    return;
                }
                if (!AIHelper.CheckIsEditableFileByExtension(file.FileExtension))
                {
                    return;
                }
                if (files.Count == 0)
                {
                    files.Add(new FileViewModel(file));
                    return;
                }
                int targetIndex = -1;
                for (int i = 0; i < files.Count; ++i)
                {
                    if (name.Equals(files[i].FileName))
                    {
                        return;
                    }
                    // CompareTo uses the current culture's string ordering, not ordinal
                    // comparison.
                    if (name.CompareTo(files[i].FileName) > 0)
                    {
                        targetIndex = i;
                    }
                }
                ++targetIndex;
                if (targetIndex >= files.Count)
                {
                    files.Add(new FileViewModel(file));
                    return;
                }
                files.Insert(targetIndex, new FileViewModel(file));
            }

            /// <summary>
            /// Removes the first file with a matching name, and clears CurrentFile through the
            /// property when it was the removed one.
            /// </summary>
            private void OnFileDeleted(string name)
            {
                FileViewModel fileVM = null;
                foreach (FileViewModel file in files)
                {
                    if (file.FileName.Equals(name))
                    {
                        fileVM = file;
                        break;
                    }
                }
                if (fileVM != null)
                {
                    files.Remove(fileVM);
                    if (currentFile == fileVM)
                    {
                        CurrentFile = null;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one AIFile with an editable TextDocument, and tracks selection, inline renaming
        /// and saved state for display.
        /// </summary>
        public class FileViewModel : ViewModelBase
        {
            public static ObservableCollection<FileViewModel> ConvertToFileVMs(IEnumerable<AIFile> files)
            {
                ObservableCollection<FileViewModel> fileVMs = new ObservableCollection<FileViewModel>();
                if (files == null || files.Count() == 0)
                {
                    return fileVMs;
                }
                foreach (AIFile file in files)
                {
                    fileVMs.Add(new FileViewModel(file));
                }
                return fileVMs;
            }

            private AIFile aiFile;
            public AIFile AIFile
            {
                get
                {
                    return aiFile;
                }
            }

            public FileInfo FileInfo
            {
                get
                {
                    return aiFile.FileInfo;
                }
            }

            /// <summary>
            /// Edited in the editor; its text reaches the AIFile only through Document_TextChanged
            /// and Save.
            /// </summary>
            private TextDocument document;

            private bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("FileBackground");
                }
            }

            private bool isEditing;
            public bool IsEditing
            {
                get
                {
                    return isEditing;
                }
                set
                {
                    isEditing = value;
                    NotifyPropertyChanged();
                }
            }

            public bool IsSaved
            {
                get
                {
                    return aiFile.IsSaved;
                }
            }
            
            public string FileBackground
            {
                get
                {
                    return isSelected ? "#b7dff0" : "transparent";
                }
            }

            public string FileIcon
            {
                get
                {
                    return "FileCodeOutline";
                }
            }

            public string FileIconColor
            {
                get
                {
                    // Follows the model's saved state; it is re-raised by the FileContent setter
                    // and by Save.
                    return IsSaved ? "#666666" : "orange";
                }
            }

            public string FileName
            {
                get
                {
                    return aiFile.FileName;
                }
                set
                {
                    aiFile.FileName = value;
                    NotifyPropertyChanged("FileName");
                    IsEditing = false;
                }
            }

            public string FileExtension
            {
                get
                {
                    return aiFile.FileExtension;
                }
            }

            /// <summary>
            /// Writes into the model and raises IsSaved and FileIconColor, so the icon colour
            /// tracks unsaved changes.
            /// </summary>
            public string FileContent
            {
                get
                {
                    return aiFile.FileContent;
                }
                set
                {
                    aiFile.FileContent = value;
                    NotifyPropertyChanged("IsSaved");
                    NotifyPropertyChanged("FileIconColor");
                }
            }

            /// <summary>
            /// Swapping the document does not move the TextChanged handler to the new one.
            /// </summary>
            public TextDocument Document
            {
                get
                {
                    return document;
                }
                set
                {
                    document = value;
                }
            }

            /// <summary>
            /// The document is filled from the file's content, and its name combines project and
            /// file, e.g. project "p1" and file "f" give "p1:f".
            /// </summary>
            public FileViewModel(AIFile aiFile)
            {
                if (aiFile == null)
                {
                    throw new ArgumentNullException("aiFile", "Argument \"aiFile\" cannot be null !");
                }
                this.aiFile = aiFile;
                document = new TextDocument(aiFile.FileContent);
                document.FileName = this.aiFile.Project.ProjectName + ":" + this.aiFile.FileName;
                document.TextChanged += Document_TextChanged;
            }
            
            /// <summary>
            /// Copies the document text into the model before saving, then re-attaches the
            /// text-change handler so the next edit marks the file unsaved again.
            /// </summary>
            public void Save()
            {
                aiFile.FileContent = document.Text;
                aiFile.Save();
                NotifyPropertyChanged("IsSaved");
                NotifyPropertyChanged("FileIconColor");
                document.TextChanged += Document_TextChanged;
            }

            /// <summary>
            /// The handler detaches itself first, so only the first edit after loading or saving
            /// copies text into the model and flips IsSaved; later keystrokes stay in the document
            /// until Save.
            /// </summary>
            private void Document_TextChanged(object sender, EventArgs e)
            {
                document.TextChanged -= Document_TextChanged;
                FileContent = document.Text;
            }
        }
    }
}
