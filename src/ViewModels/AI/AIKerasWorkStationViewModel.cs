/*
 * Backs a script editor page that saves and runs a Python file and streams its output into a
 * RichTextBox. Run raises OnSave, starts the process through PythonHelper.Run, and starts two
 * timers: one refreshes the elapsed-time tip every 500 ms and one flushes buffered output every
 * 100 ms. Output lines are buffered in outputCache under outputCacheLock by PushOutput.
 * FlushOutput merges runs of same-kind lines into blocks and appends them on the UI thread. On
 * process exit, a delayed callback stops both timers, clears CurrentProcess and appends an exit
 * line, while most toolbar and context-menu actions send keyboard shortcuts through SendKeys.
 */
using AltoHttp;
using ICSharpCode.AvalonEdit.Document;
using Newtonsoft.Json.Linq;
using quant.Extensions;
using quant.Models;
using quant.Utils;
using quant.Utils.ResourceManager;
using quant.ViewModels.AI.Common;
using quant.ViewModels.common;
using quant.Views.AI;
using quant.Views.common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace quant.ViewModels.AI
{
    /// <summary>
    /// Editor and runner state for one document; a non-null CurrentProcess is what counts as
    /// running.
    /// </summary>
    class AIKerasWorkStationViewModel : StateViewModelBase, IRefreshable
    {
        //计时器Id
        private int timerId;
        /// <summary>
        /// Both timer handles come from TimerHelper.SetInterval in Run and are cleared in the exit
        /// callback.
        /// </summary>
        private int outputRefreshTimerId;

        //计时器间隔
        private double startRunningTime;

        /// <summary>
        /// One captured output line, or, after FlushOutput merges them, one block of consecutive
        /// lines of the same kind.
        /// </summary>
        private class OutputItem 
        {
            public string Data;
            public bool IsError;

            public OutputItem(string data, bool isError)
            {
                Data = data;
                IsError = isError;
            }
        }
        /// <summary>
        /// Guards outputCache in PushOutput and FlushOutput. C# lock is re-entrant, so PushOutput
        /// can call FlushOutput while already holding it.
        /// </summary>
        private object outputCacheLock = new object();
        /// <summary>
        /// Sized for 100 entries; PushOutput flushes once 99 are buffered, so the list stays within
        /// that capacity.
        /// </summary>
        private List<OutputItem> outputCache;

        private bool isOutputScrollLocked;
        /// <summary>
        /// Assigned by the view through OutputRichTextBox; until it is set, Run's output callback
        /// pushes nothing.
        /// </summary>
        private RichTextBox outputRichTextBox;

        /// <summary>
        /// Supplies the file to run when Run gets no explicit name; a null result skips the run.
        /// </summary>
        private Func<string> currentFileGetter;

        private Process currentProcess;

        private TextDocument currentDocument;

        public delegate void OnSaveHandler(object sender, string text);
        /// <summary>
        /// Run and the save button both raise OnSave with the current document text; the save-as
        /// button raises OnSaveAs.
        /// </summary>
        public event OnSaveHandler OnSave;
        public event OnSaveHandler OnSaveAs;
        public delegate void RunningStateChangedHandler(object sender, bool isRunning);
        /// <summary>
        /// Raised from the CurrentProcess setter: true when a process is set, false when it is
        /// cleared.
        /// </summary>
        public event RunningStateChangedHandler RunningStateChanged;

        //页面菜单项
        private List<NavButtonModel> topLeftNavButtons;
        public List<NavButtonModel> TopLeftNavButtons
        {
            get { return topLeftNavButtons; }
            set
            {
                topLeftNavButtons = value;
                NotifyPropertyChanged("TopLeftNavButtons");
            }
        }
        private List<NavButtonModel> topCenterNavButtons;
        public List<NavButtonModel> TopCenterNavButtons
        {
            get { return topCenterNavButtons; }
            set
            {
                topCenterNavButtons = value;
                NotifyPropertyChanged("TopCenterNavButtons");
            }
        }
        private List<NavButtonModel> topRightNavButtons;
        public List<NavButtonModel> TopRightNavButtons
        {
            get { return topRightNavButtons; }
            set
            {
                topRightNavButtons = value;
                NotifyPropertyChanged("TopRightNavButtons");
            }
        }

        //上下文菜单项
        private List<ContextAction> editorContextItemList;
        public List<ContextAction> EditorContextItemList
        {
            get { return editorContextItemList; }
            set
            {
                editorContextItemList = value;
                NotifyPropertyChanged("EditorContextItemList");
            }
        }
        private List<ContextAction> outputContextItemList;
        public List<ContextAction> OutputContextItemList
        {
            get { return outputContextItemList; }
            set
            {
                outputContextItemList = value;
                NotifyPropertyChanged("OutputContextItemList");
            }
        }

        public bool IsOutputScrollLocked
        {
            get { return isOutputScrollLocked; }
            set
            {
                isOutputScrollLocked = value;
                NotifyPropertyChanged("IsOutputScrollLocked");
            }
        }

        public RichTextBox OutputRichTextBox
        {
            get { return outputRichTextBox; }
            set 
            {
                outputRichTextBox = value;
            }
        }

        public string ErrorMessage 
        { 
            get 
            {
                return "";
            }
        }

        public bool IsRunning 
        {
            get { return currentProcess != null; }
        }

        /// <summary>
        /// While running, shows the elapsed seconds to two decimals: a start at 1,000 ms and a
        /// current time of 3,456 ms gives 2.46. A startRunningTime of 0, meaning no run yet or
        /// output reset by ClearOutput, gives an empty string.
        /// </summary>
        public string RunningTip
        {
            get
            {
                if (IsRunning)
                    return $"（正在运行，已用时：{(DateTimeHelper.GetCurrentTimeInMilliseconds()-startRunningTime)/1000.0:f2}秒）";
                else
                {
                    if(startRunningTime!=0)
                        return $"（已结束，用时：{(DateTimeHelper.GetCurrentTimeInMilliseconds() - startRunningTime) / 1000.0:f2}秒）";
                    return "";
                }
            }
        }

        /// <summary>
        /// Setting it also raises IsRunning, switches the first top-right button between stop and
        /// play, and raises RunningStateChanged. topRightNavButtons must therefore already hold the
        /// exec button; the constructor writes the field instead of this property before the
        /// buttons exist.
        /// </summary>
        public Process CurrentProcess
        {
            get { return currentProcess; }
            set 
            {
                currentProcess = value;
                NotifyPropertyChanged("CurrentProcess");
                NotifyPropertyChanged("IsRunning");

                if (currentProcess != null)
                {
                    topRightNavButtons[0].Icon = "Stop";
                    topRightNavButtons[0].Title = "终止";
                }
                else
                {
                    topRightNavButtons[0].Icon = "Play";
                    topRightNavButtons[0].Title = "执行";
                }

                //运行状态变化的通知事件
                RunningStateChanged.Invoke(this, (currentProcess != null));
            }
        }

        /// <summary>
        /// A non-null document without a FileName throws after the field is already assigned; null
        /// is accepted.
        /// </summary>
        public TextDocument CurrentDocument 
        { 
            get { return currentDocument; }
            set 
            {
                currentDocument = value;
                if (!CheckDocument(currentDocument))
                {
                    throw new Exception("Document's FileName property cannot be null or empty!");
                }
                NotifyPropertyChanged("CurrentDocument");
            }
        }

        /// <summary>
        /// The document goes through the property, so a document without a name aborts
        /// construction. The menu keys added below are the ones OnTopNavButtonClickCmd switches on.
        /// </summary>
        public AIKerasWorkStationViewModel(Func<string> fileNameGetter, TextDocument document) : base()
        {
            isOutputScrollLocked = false;
            currentProcess = null;

            this.currentFileGetter = fileNameGetter;
            CurrentDocument = document;
            IsSuccessful = true;

            //初始化菜单
            topLeftNavButtons = new List<NavButtonModel>();
            topCenterNavButtons = new List<NavButtonModel>();
            topRightNavButtons = new List<NavButtonModel>();

            topLeftNavButtons.Add(new NavButtonModel("save", "保存", "FloppyOutline", true));
            topLeftNavButtons.Add(new NavButtonModel("save_as", "另存为", "Clone", true));
            topCenterNavButtons.Add(new NavButtonModel("undo", "撤销", "Undo", true));
            topCenterNavButtons.Add(new NavButtonModel("redo", "重做", "Repeat", true));
            topCenterNavButtons.Add(new NavButtonModel("copy", "复制", "Copy", true));
            topCenterNavButtons.Add(new NavButtonModel("paste", "粘贴", "Clipboard", true));
            topRightNavButtons.Add(new NavButtonModel("exec", "执行", "Play", true));

            //初始化编辑器上下文菜单
            editorContextItemList = new List<ContextAction>()
            {
                new ContextAction(null,"全选",() => { System.Windows.Forms.SendKeys.SendWait("^a"); },null),
                new ContextAction(null,"剪切",() => { System.Windows.Forms.SendKeys.SendWait("^x"); },null),
                new ContextAction(null,"复制",() => { System.Windows.Forms.SendKeys.SendWait("^c"); },null),
                new ContextAction(null,"粘贴",() => { System.Windows.Forms.SendKeys.SendWait("^v"); },null)
            };

            //初始化输出框上下文菜单
            outputContextItemList = new List<ContextAction>()
            {
                new ContextAction(null,"全选",() => { System.Windows.Forms.SendKeys.SendWait("^a"); },null),
                new ContextAction(null,"复制",() => { System.Windows.Forms.SendKeys.SendWait("^c"); },null),
                new ContextAction(null,"清空", ClearOutput,null),
                new ContextAction(null,"滚动锁定",(ContextAction ctx) => 
                { 
                    // Toggles the lock and shows a check icon on this menu entry while the lock is
                    // on.
                    IsOutputScrollLocked = !isOutputScrollLocked;
                    ctx.Icon = isOutputScrollLocked ? "Check" : null;
                },null),
            };

            outputCache = new List<OutputItem>(100);
        }

        //方法
        public void RefreshById(string id = null, bool isForced = false)
        {
            IsSuccessful = true;
        }

        //执行指定脚本文件
        public void Run(string fullFileName = null)
        {
            //自动保存
            SaveCommand.Execute(currentDocument == null ? "" : currentDocument.Text);

            // An explicit path wins over the getter. When both give null nothing runs, although
            // the auto-save above has already been raised.
            string fileName = fullFileName ?? currentFileGetter.Invoke();
            if (fileName != null)
            {
                if(outputRichTextBox!=null)
                    outputRichTextBox.Document.Blocks.Clear();

                // PythonHelper.Run gets an output callback, which receives a line and an isError
                // flag, and an exit callback that runs when the process ends.
                CurrentProcess = PythonHelper.Run(fileName, (output, isError) =>
                {
                    if (outputRichTextBox != null && output != null)
                    {
                        //errorWindow
                        if (isError && output.StartsWith("qm.alert_exception"))
                        {
                            // An error line starting with 'qm.alert_exception' goes to a message
                            // box instead of the output. The text after the first colon and the
                            // character after it is shown: 'qm.alert_exception: bad input' shows
                            // 'bad input'.
                            MessageBox.Show(output.Substring(output.IndexOf(':') + 2), "执行失败", MessageBoxButton.OK);
                            return;
                        }

                        PushOutput(output, isError);
                    }
                }, () =>
                {
                    // Exit handling runs after a 500 ms timeout. The exit line is flushed at once
                    // because the 100 ms flush timer has just been cleared.
                    TimerHelper.SetTimeout(() =>
                    {
                        TimerHelper.ClearInterval(timerId);
                        TimerHelper.ClearInterval(outputRefreshTimerId);
                        CurrentProcess = null;
                        NotifyPropertyChanged("RunningTip");
                        //追加提示信息
                        PushOutput("程序已经退出。", false);
                        FlushOutput();
                    }, 500,false);
                });
                // Recorded after the process is created; RunningTip measures from this point.
                startRunningTime = DateTimeHelper.GetCurrentTimeInMilliseconds();
                timerId = TimerHelper.SetInterval(() =>
                {
                    NotifyPropertyChanged("RunningTip");      
                },500);
                // Flushing in 100 ms batches turns many process lines into few UI updates.
                outputRefreshTimerId = TimerHelper.SetInterval(() =>
                {
                    FlushOutput();
                }, 100);
            }
        }

        /// <summary>
        /// Fails only for a non-null document with an empty FileName; null passes.
        /// </summary>
        public bool CheckDocument(TextDocument document)
        {
            if (document != null && string.IsNullOrEmpty(document.FileName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called from the process output callback and the exit handler. At 99 buffered items it
        /// flushes immediately instead of waiting for the timer.
        /// </summary>
        public void PushOutput(string data, bool isError)
        {
            lock (outputCacheLock)
            {
                outputCache.Add(new OutputItem(data, isError));
                if (outputCache.Count >= 99)
                {
                    FlushOutput();
                }
            }
        }

        public void FlushOutput()
        {
            //加锁，一次只做一次输出
            lock (outputCacheLock)
            {
                // Consecutive items with the same IsError flag are joined with newlines into one
                // block, so the colour changes only at boundaries. Lines a and b, then error c,
                // then d give three blocks: a and b joined, c, and d.
                if (outputCache.Count > 0)
                {
                    //获取新的输出记录的组合
                    var lst = new List<string>(100);
                    var tobeDisplayed = new List<OutputItem>();
                    // Starts with the first item's flag; each change of flag closes the running
                    // block and starts a new one with the current line.
                    bool currentErrorFlag = outputCache[0].IsError;
                    foreach (OutputItem item in outputCache)
                    {
                        if (item.IsError != currentErrorFlag)
                        {
                            tobeDisplayed.Add(new OutputItem(string.Join(Environment.NewLine, lst), currentErrorFlag));
                            // Negating the flag equals taking item.IsError, since the bool has
                            // just been found to differ.
                            currentErrorFlag = !currentErrorFlag;
                            lst.Clear();
                            lst.Add(item.Data);
                        }
                        else
                        {
                            lst.Add(item.Data);
                        }
                    }

                    // The last block is still in lst after the loop and is added here.
                    if (lst.Count > 0)
                    {
                        tobeDisplayed.Add(new OutputItem(string.Join(Environment.NewLine, lst), currentErrorFlag));
                    }

                    //推送输出到输出框中
                    Utils.Utils.ExecInMainThread((datas) =>
                    {
                        foreach (object obj in datas)
                        {
                            var item = (OutputItem)obj;
                            outputRichTextBox.AppendText(item.Data, item.IsError ? "red" : "#333333");
                            outputRichTextBox.AppendText(Environment.NewLine);
                            // Scrolls after each block unless the scroll lock is on.
                            if (!isOutputScrollLocked)
                            {
                                outputRichTextBox.ScrollToEnd();
                                outputRichTextBox.MoveCaretToEnd();
                            }
                        }    
                    }, tobeDisplayed.ToArray());
                    outputCache.Clear();
                }
            }
        }

        /// <summary>
        /// Empties the box; when no process is running it also resets startRunningTime, so
        /// RunningTip becomes empty.
        /// </summary>
        public void ClearOutput()
        {
            outputRichTextBox.Document.Blocks.Clear();
            if (!IsRunning) 
            {
                startRunningTime = 0;
                NotifyPropertyChanged("RunningTip");
            }
        }

        public ICommand RefreshCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RefreshById();
                });
            }
        }

        /// <summary>
        /// The keys match those registered in the constructor; any other key does nothing.
        /// </summary>
        public ICommand OnTopNavButtonClickCmd
        {
            get
            {
                return new RelayCommand<string>((key) =>
                {
                    switch (key)
                    {
                        case "save":
                            // A wait cursor is shown during the save and removed after a 200 ms
                            // timeout.
                            Mouse.OverrideCursor = Cursors.Wait;
                            SaveCommand.Execute(currentDocument == null ? "" : currentDocument.Text);
                            TimerHelper.SetTimeout(() =>
                            {
                                Mouse.OverrideCursor = null;
                            }, 200,true);
                            break;
                        case "save_as":
                            OnSaveAs?.Invoke(this, currentDocument == null ? "" : currentDocument.Text);
                            break;
                        case "undo":
                            System.Windows.Forms.SendKeys.SendWait("^z");
                            break;
                        case "redo":
                            System.Windows.Forms.SendKeys.SendWait("^y");
                            break;
                        case "copy":
                            System.Windows.Forms.SendKeys.SendWait("^c");
                            break;
                        case "paste":
                            System.Windows.Forms.SendKeys.SendWait("^v");
                            break;
                        // Starts a run when idle, or kills the process if it has not exited yet.
                        // The state is reset by Run's exit callback, not here.
                        case "exec":
                            if (currentProcess == null)
                                Run();
                            else
                            {
                                if(!currentProcess.HasExited)
                                    currentProcess.Kill();
                            }
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Toggles the flag only; unlike the context-menu entry, it does not update the menu's
        /// check icon.
        /// </summary>
        public ICommand LockScrollCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsOutputScrollLocked = !isOutputScrollLocked;
                });
            }
        }

        /// <summary>
        /// The parameter is the text to save and is passed on to OnSave; nothing happens when no
        /// handler is attached.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand<string>((text) =>
                {
                    OnSave?.Invoke(this, text);
                });
            }
        }

        /// <summary>
        /// Does nothing while a process is set.
        /// </summary>
        public ICommand StartRunCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if(currentProcess==null)
                        Run();
                });
            }
        }

        /// <summary>
        /// Kills only a live process; the cleanup is left to Run's exit callback.
        /// </summary>
        public ICommand StopRunCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (currentProcess != null && !currentProcess.HasExited)
                        currentProcess.Kill();
                });
            }
        }
    }
}
