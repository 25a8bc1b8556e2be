/*
 * Runs the main window of a waveform editor: the open wave pages, the ribbon's tool state, the
 * recent-file lists and the list of USB instruments. Ribbon commands act on the page that is the
 * first active view in WavePagesRegion, reached through CurrentPageModel; pages send their state
 * back through Prism events, and CurrentPageDataInit copies a page's state into the ribbon when
 * tabs change. Sample data lives in the shared WavePointPool keyed by each page's FileId, which
 * must stay equal to the view model's PageId. Files are read and written behind a modal progress
 * dialog; every open, save and close updates the JSON record list and rebuilds the four
 * recent-file lists through FilesInit. A WMI watcher re-runs a VISA scan when USB devices come or
 * go.
 */
using Microsoft.Win32;
using NLog;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using MiveVik.Communication.Enum;
using MiveVik.Communication.Visa;
using MiveVik.WpfCommon.Utils;
using MiveVik.WpfCommon.Utils.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrileLix.Commom.Utils;
using BrileLix.Math.Common.DataModels;
using BrileLix.Math.WaveFiles;
using UltraStation.Common;
using UltraStation.DataModels;
using UltraStation.DataModels.Enums;
using UltraStation.Events;
using UltraStation.Events.EventDatas;
using UltraStation.Services;
using UltraStation.ViewModels.Base;
using UltraStation.Views;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// Gets the dialog service and event aggregator through its constructor; the aggregator is used
    /// as _eventAgr for every subscription and publish here. Most handlers catch every exception
    /// and only log it, so a failed command leaves the state it had reached when it threw.
    /// </summary>
    public class MainWndViewModel : ViewModelBase
    {
        /// <summary>
        /// Handlers log failures here instead of rethrowing, so errors from commands, dialogs and
        /// the USB scan show up only in the log.
        /// </summary>
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Shared singleton that holds each page's samples under the page FileId. Save, math and
        /// issue commands read the active page's samples by PageId. SaveAs and save-from-list move
        /// the samples to the new path with ReplaceKey, so the pool key, the WaveItemModel's FileId
        /// and the view model's PageId stay equal.
        /// </summary>
        private readonly WavePointPool _wavePool = WavePointPool.GetInstance();

        /// <summary>
        /// Reads and writes the JSON lists used for the recent-file records and for the
        /// added-instruments file.
        /// </summary>
        private readonly JsonFileUtil _jsonTool = JsonFileUtil.GetInstance();

        /// <summary>
        /// Limit on open pages. New is refused at five pages. Open is refused at five unless the
        /// path is already open among the first five pages. ReSetIsNewEnable also turns New off at
        /// this count.
        /// </summary>
        private readonly int _maxTabCount = 5;

        /// <summary>
        /// Watches USB arrivals and removals. The constructor registers USBEventHandler for both,
        /// with a one-second interval.
        /// </summary>
        public USB USBWatcher = new USB();

        ///建立VISA设备管理
        private VisaDeviceManager client;

        #region 页面属性

        private string _currentPageTitle;
        /// <summary>
        /// Close decision code: 0 means save before closing, 1 means close without saving, 2 means
        /// cancel. RemoveWavePageCfmCallback sets it from the save prompt, and the close paths set
        /// 2 themselves when a step is cancelled or fails.
        /// </summary>
        private int _isNeedSave;
        /// <summary>
        /// Set by RemoveFileItemCfmCallback: true only when the user confirms removing the record
        /// of a file that no longer exists.
        /// </summary>
        private bool _isNeedDelete;

        private bool _isFileTabOpen;
        private bool _isFileSaveEnable;
        private int _selectedTabIndex;

        private bool _toolsEnable;

        private bool _undoEnable;

        private bool _redoEnable;
        private bool _isPasteable;

        private bool _isX1EditEnable;
        private bool _isX2EditEnable;
        private string _x1Point;
        private string _x2Point;

        private bool _x1Checked;

        private bool _x2Checked;

        /// <summary>
        /// The four recent-file lists shown on the file tab, rebuilt together by FilesInit: files
        /// edited today, earlier files, one entry per folder of the open files, and one entry per
        /// folder of the other recorded files.
        /// </summary>
        private ObservableCollection<WaveFileModel> _todayFiles;
        private ObservableCollection<WaveFileModel> _earlierFiles;
        private ObservableCollection<WaveFileModel> _currentFiles;
        private ObservableCollection<WaveFileModel> _historyFiles;

        private bool _isTodayGroupBoxVisible;
        private bool _isEarlierGroupBoxVisible;
        private bool _isCurrentPathGroupBoxVisible;
        private bool _isHistoryPathGroupBoxVisible;

        private ObservableCollection<WaveItemModel> _wavePages;

        /// <summary>
        /// JSON list of WaveFileModel records despite the .ini extension. It is passed to the JSON
        /// helper as given, while the two instrument files below are combined with the application
        /// base directory in AddUsbInstruments.
        /// </summary>
        public string _fileInfoPath = "FileInfo.ini";
        /// <summary>
        /// Fallback instrument table, read only when the embedded resource of the same name is
        /// missing or empty.
        /// </summary>
        public string _instrumentInfoPath = "InstrumentInfos.config.json";
        /// <summary>
        /// JSON list of InstrumentParam records for USB instruments found by earlier scans; each
        /// scan rewrites it.
        /// </summary>
        public string _addedinstrumentInfoPath = "AddedInstrumentsInfo.ini";

        private bool _checkOpenMathOperation;

        private bool _checkOpenMathFormula;

        private bool _checkOpenIssueWaveform;
        /// <summary>
        /// Table entry for the instrument identified last. The USB scan overwrites it for every
        /// address that answers, so after a scan it holds the entry of the last matching address.
        /// </summary>
        private InstrumentCommandParam _connectedInstrumentCommandParam;

        #endregion

        #region 构造函数

        /// <summary>
        /// The order of the init calls matters: WavePages must exist before FilesInit queries it,
        /// and events must be subscribed before pages start publishing.
        /// </summary>
        public MainWndViewModel(IDialogService dialogService, IEventAggregator eventAgr, IRegionManager regionManager)
            : base(dialogService, eventAgr)
        {
            // The IsFileTabOpen setter runs FilesInit at once, while WavePages is still null.
            // FilesInit's first check turns Save off in that case, and FilesInit is called again
            // below once the collection exists.
            IsFileTabOpen = true;
            IsFileSaveEnable = true;
            IsNewEnable = true;
            _dialogService = dialogService;
            _regionManager = regionManager;
            // Creates the empty page collection that FilesInit, the tab limit checks and every
            // page lookup use.
            WavePagesInit();
            // Subscribes to the page events. Handlers exist from here on, so events published by
            // pages created later reach this view model.
            EventInit();
            // Sets the ribbon defaults. The X1Checked setter calls SendCheckedXToCurrentPage,
            // which uses ?. and so sends nothing when no page is active.
            ToolsBarInit();
            // Builds the recent-file lists again, now that WavePages exists; with no open page,
            // CurrentFiles comes out empty.
            FilesInit();
            // 开启USB热插拔事件
            USBWatcher.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
            // The returned task is not awaited, so the first USB scan runs in the background while
            // construction finishes.
            AddUsbInstruments();
            // Paste stays off until a copy happens; the getter also requires ToolsEnable.
            IsPasteable = false;
        }

        /// <summary>
        /// Rebuilds the four recent-file lists from the JSON records. Example: records C:\w\a.csv
        /// (today), C:\w\b.csv (yesterday) and D:\x\c.bin (older), with a.csv open. The result is
        /// Today {a}, Earlier {b, c}, Current {a} and History {b, c}: b and c are the newest
        /// records of their folders once a is removed, so a folder with an open file can also
        /// appear in History.
        /// </summary>
        private void FilesInit()
        {
            try
            {
                // Save is enabled only while a page is open; with no page the tab selection goes
                // back to 0.
                if (WavePages != null && WavePages.Count > 0)
                {
                    IsFileSaveEnable = true;
                }
                else
                {
                    IsFileSaveEnable = false;
                    SelectedTabIndex = 0;
				}
                // Every record in the JSON file; duplicates and any extension may be present at
                // this point.
                List<WaveFileModel> allFileList = _jsonTool.ReadJsonStringToArrays<WaveFileModel>(_fileInfoPath);

                foreach (WaveFileModel item in allFileList)
                {
                    // Fills the display fields. Example: C:\w\a.csv gives FormatPath "C:>w>a.csv",
                    // FolderPath "C:>w" and Folder "w".
                    var (formatPath, folderPath, folder) = FormatPath(item.FilePath);
                    item.FormatPath = formatPath;
                    item.FolderPath = folderPath;
                    item.Folder = folder;
                }

                // Only the five readable extensions, matched in any case, go into the Today and
                // Earlier lists. Records with the same path in any case collapse to the first one
                // in file order.
                var groupedFiles = allFileList
                    .Where(f => f.FilePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ||
                                f.FilePath.EndsWith(".bin", StringComparison.OrdinalIgnoreCase) ||
                                f.FilePath.EndsWith(".arb", StringComparison.OrdinalIgnoreCase) ||
                                f.FilePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ||
                                f.FilePath.EndsWith(".raf", StringComparison.OrdinalIgnoreCase))
                    .GroupBy(x => x.FilePath, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .ToList();
                // Today holds the records whose LastEditTime falls on the local current date,
                // newest first; Earlier holds the remaining filtered records, newest first.
                var todayFilesList = groupedFiles.Where(f => f.LastEditTime.Date == DateTime.Today)
                                            .OrderByDescending(f => f.LastEditTime)
                                            .ToList();
                var earlierFilesList = groupedFiles
                        .Except(todayFilesList)
                        .OrderByDescending(f => f.LastEditTime)
                        .ToList();

                var currentPathFileList = new List<WaveFileModel>();
                var historyPathFileList = new List<WaveFileModel>();

                // Built from the unfiltered records: a record counts as current when its FilePath
                // exactly equals (ordinal, case-sensitive) the FilePath of an open page. Only the
                // first such record of each folder is kept, in file order.
                currentPathFileList = allFileList
                    .Where(f => WavePages.Any(page => page.FilePath == f.FilePath))
                    .GroupBy(x => x.FolderPath)
                    .Select(g => g.First())
                    .ToList();

                // Every record not picked as current, sorted newest first before grouping, so each
                // folder is represented by its most recently edited file.
                historyPathFileList = allFileList
                    .Except(currentPathFileList)
                    .OrderByDescending(f => f.LastEditTime)
                    .GroupBy(x => x.FolderPath)
                    .Select(g => g.First())
                    .ToList();
                // New collections replace the old ones, so bindings are notified through the
                // property setters.
                TodayFiles = new ObservableCollection<WaveFileModel>(todayFilesList);
                EarlierFiles = new ObservableCollection<WaveFileModel>(earlierFilesList);
                CurrentFiles = new ObservableCollection<WaveFileModel>(currentPathFileList);
                HistoryFiles = new ObservableCollection<WaveFileModel>(historyPathFileList);

                // Each group box is shown only when its list has at least one entry.
                IsTodayGroupBoxVisible = TodayFiles.Any();
                IsEarlierGroupBoxVisible = EarlierFiles.Any();
                IsCurrentPathGroupBoxVisible = CurrentFiles.Any();
                IsHistoryPathGroupBoxVisible = HistoryFiles.Any();
            }
            catch (Exception ex)
            {
                // On failure the previous lists and flags stay as they were, apart from any
                // already replaced before the throw.
                _logger.Error(ex, $"FilesInit Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 波形管理初始化
        /// </summary>
        private void WavePagesInit()
        {
            WavePages = new ObservableCollection<WaveItemModel>();
        }

        /// <summary>
        /// 初始化订阅事件
        /// </summary>
        private void EventInit()
        {
            // The handlers below keep the ribbon in step with the active page. RemoveWavePageEvent
            // is also published by RemoveWaveCommandHandler in this class, so closing a page from
            // the menu and from its tab run the same code.
            _eventAgr.GetEvent<RemoveWavePageEvent>().Subscribe(RemoveWavePageEventHandler);
            _eventAgr.GetEvent<XPointUpdateEvent>().Subscribe(XPointUpdateEventHandler);
            _eventAgr.GetEvent<CheckedXSyncEvent>().Subscribe(CheckedXSyncEventHandler);
            _eventAgr.GetEvent<WavePageInitEvent>().Subscribe(WavePageInitEventHandler);
            _eventAgr.GetEvent<SectionZoomCheckedSyncEvent>().Subscribe(SectionZoomCheckedSyncEventHandler);
            _eventAgr.GetEvent<UnDoSyncEvent>().Subscribe(UndoSyncEventHandler);
            _eventAgr.GetEvent<ReDoSyncEvent>().Subscribe(RedoSyncEventHandler);
        }

        /// <summary>
        ///  标识与控制栏初始化
        /// </summary>
        private void ToolsBarInit()
        {
            try
            {
                // X1 is the default marker; setting it true first clears X2 through the setter
                // pair below.
                X1Checked = true;
                X2Checked = false;
                // Default marker positions as text: X1 at point 0 and X2 at point 16384.
                X1Point = 0.ToString();
                X2Point = 16384.ToString();

                // Insert is the default edit mode; the EditInsertChecked setter clears Cover only
                // when set true, so both start consistent.
                EditInsertChecked = true;
                EditCoverChecked = false;

                // Point link shown by default; the setter also selects the "show" radio option.
                IsLineShow = true;
                // Icons are resource strings looked up by key; the empty string is the fallback
                // when a key is missing.
                PointLinkIcon = ResourcesTool.GetInstance().GetResourcesString("Source_point_line", "");
                XAxisPointChecked = true;
                CurrentXAxisIcon = ResourcesTool.GetInstance().GetResourcesString("Source_point", "");

                // Grid shown by default, which selects the "show" option of the grid pair.
                IsGridsShow = true;

                GridsCheckedIcon = ResourcesTool.GetInstance().GetResourcesString("Source_gridding_nor", "");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"ToolsBarInit Exception: {ex.Message}");
            }
        }

        #endregion 构造函数

        #region 属性方法 当前页面标题菜单

        /// <summary>
        /// 当前页面标题
        /// </summary>
        public string CurrentPageTitle
        {
            get { return _currentPageTitle; }
            set
            {
                SetProperty(ref _currentPageTitle, value);
            }
        }

        #endregion 属性方法 当前页面标题菜单

        #region 属性方法 页面 标识

        public int IsNeedSave
        {
            get { return _isNeedSave; }
            set
            {
                SetProperty(ref _isNeedSave, value);
            }
        }

        public bool IsNeedDelete
        {
            get { return _isNeedDelete; }
            set
            {
                SetProperty(ref _isNeedDelete, value);
            }
        }

        /// <summary>
        /// Opening or closing the file tab always refreshes the recent-file lists.
        /// </summary>
        public bool IsFileTabOpen
        {
            get { return _isFileTabOpen; }
            set
            {
                SetProperty(ref _isFileTabOpen, value);
                // Runs on every assignment, even with the same value, so the close and save paths
                // use IsFileTabOpen = false both to hide the tab and to refresh the lists.
                FilesInit();
            }
        }

        public bool IsFileSaveEnable
        {
            get { return _isFileSaveEnable; }
            set
            {
                SetProperty(ref _isFileSaveEnable, value);
            }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                SetProperty(ref _selectedTabIndex, value);
            }
        }

        /// <summary>
        /// Localized base name for new pages; NewWaveCommandCallback appends a count to keep names
        /// apart.
        /// </summary>
        private string TabWaveTitle => LanguageService.GetInstance().GetLanguageString("Wave_Tab_NewWaveTable","");

        #endregion 属性方法  页面 标识

        #region 属性方法 标识与控制栏 控制

        private string OpenWaveFileTitle => LanguageService.GetInstance().GetLanguageString("Main_File_Open_Wave_Title","");

        private string SaveWaveFileTitle => LanguageService.GetInstance().GetLanguageString("Main_File_Save_Save_File", "");

        private string SaveAsWaveFileTitle => LanguageService.GetInstance().GetLanguageString("Main_File_SaveAs_Save_File_As", "");

        private string ImportWaveFileTitle => LanguageService.GetInstance().GetLanguageString("Main_File_Import_Wave_File", "");

        private string ConfirmDialogTitle => LanguageService.GetInstance().GetLanguageString("Confirm_Title_Tips", "");

        private string ConfirmDialogCloseMessage => LanguageService.GetInstance().GetLanguageString("Confirm_Close_Message", "");

        private string ConfirmDialogCloseAllMessage => LanguageService.GetInstance().GetLanguageString("Confirm_Close_All_Message", "");

        private string AlertDialogTitle => LanguageService.GetInstance().GetLanguageString("Alert_Title_Tips", "");

        private string AlertDialogNewMessage => LanguageService.GetInstance().GetLanguageString("Alert_New_Message", "");
        private string AlertDialogOpenMessage => LanguageService.GetInstance().GetLanguageString("Alert_Open_Message", "");
        private string AlertDialogReadMessage => LanguageService.GetInstance().GetLanguageString("Alert_ReadFile_Message", "");
        private string ConfirmCloseFileRecord => LanguageService.GetInstance().GetLanguageString("Confirm_Close_File_Record", "");

        private string  AlertReadFileError=> LanguageService.GetInstance().GetLanguageString("Alert_ReadFile_Error","");

        /// <summary>
        /// Tools are enabled by ReSetIsNewEnable exactly while at least one page is open.
        /// </summary>
        public bool ToolsEnable
        {
            get { return _toolsEnable; }
            set
            {
                SetProperty(ref _toolsEnable, value);
                // Turning tools off also clears the stored undo and redo flags. Turning them on
                // changes nothing else; the undo, redo and paste getters combine their stored
                // flags with ToolsEnable.
                if (!value)
                {
                    // value is false on this path, so both calls store false.
                    UndoSyncEventHandler(_undoEnable&&value);

                    RedoSyncEventHandler(_redoEnable && value);
				}
            }
        }

        #endregion 属性方法  标识与控制栏 控制

        #region 属性方法  标识与控制栏 工具

        /// <summary>
        /// 撤销
        /// </summary>
        public bool UndoEnable
        {
            // Reports undo only when both the page allows it and tools are on. Example:
            // _undoEnable true with no open page gives false.
            get { return _undoEnable & ToolsEnable; }
            set
            {
                SetProperty(ref _undoEnable, value);
            }
        }

        /// <summary>
        /// 订阅撤销事件，同步撤销
        /// </summary>
        /// <param name="undoEnable"></param>
        private void UndoSyncEventHandler(bool undoEnable)
        {
            // Called from UnDoSyncEvent, from the ToolsEnable setter and from CurrentPageDataInit,
            // so it is the single place where the stored undo flag changes.
            try
            {
                UndoEnable = undoEnable;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UndoSyncEventHandler Exception:[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// 重做
        /// </summary>
        public bool RedoEnable
        {
            // Same rule as UndoEnable: the stored flag counts only while tools are on.
            get { return _redoEnable & ToolsEnable; }
            set
            {
                SetProperty(ref _redoEnable, value);
            }
        }

        /// <summary>
        /// 订阅重做事件，同步重做
        /// </summary>
        /// <param name="redoEnable"></param>
        private void RedoSyncEventHandler(bool redoEnable)
        {
            // Called from ReDoSyncEvent, the ToolsEnable setter and CurrentPageDataInit.
            try
            {
                RedoEnable = redoEnable;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RedoSyncEventHandler Exception:[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// 粘贴开关
        /// </summary>
        public bool IsPasteable
        {
            // Set true by a copy and required by ExcutePasteWaveCommand; with no open page it
            // reads false because ToolsEnable is false.
            get { return _isPasteable & ToolsEnable; }
            set
            {
                SetProperty(ref _isPasteable, value);
            }
        }

        /// <summary>
        /// X1值编辑
        /// </summary>
        public bool IsX1EditEnable
        {
            get { return _isX1EditEnable; }
            set
            {
                SetProperty(ref _isX1EditEnable, value);
            }
        }

        /// <summary>
        /// X2值编辑
        /// </summary>
        public bool IsX2EditEnable
        {
            get { return _isX2EditEnable; }
            set
            {
                SetProperty(ref _isX2EditEnable, value);
            }
        }

        /// <summary>
        /// X1的Point值
        /// </summary>
        public string X1Point
        {
            get { return _x1Point; }
            set
            {
                SetProperty(ref _x1Point, value);
            }
        }

        /// <summary>
        /// X2的Point值
        /// </summary>
        public string X2Point
        {
            get { return _x2Point; }
            set
            {
                SetProperty(ref _x2Point, value);
            }
        }

        /// <summary>
        /// 双击X1值编辑
        /// </summary>
        private DelegateCommand _x1DoubleClick;

        /// <summary>
        /// Commands are created on first read and cached in their backing field; every command
        /// property below follows this pattern.
        /// </summary>
        public DelegateCommand X1DoubleClick =>
            _x1DoubleClick ?? (_x1DoubleClick = new DelegateCommand(X1DoubleClickHandler));

        void X1DoubleClickHandler()
        {
            // Opens the X1 text box for editing; losing focus closes it again.
            IsX1EditEnable = true;
        }

        /// <summary>
        /// X1输入框编辑失去焦点事件
        /// </summary>
        private DelegateCommand<object> _x1LostFocus;

        public DelegateCommand<object> X1LostFocus =>
            _x1LostFocus ?? (_x1LostFocus = new DelegateCommand<object>(X1LostFocusHandler));

        /// <summary>
        /// Ends X1 editing and passes the typed text to the page. X1Point itself is not changed
        /// here: it follows the page through XPointUpdateEventHandler or CurrentPageDataInit.
        /// </summary>
        void X1LostFocusHandler(object point)
        {
            try
            {
                IsX1EditEnable = false;
                if (point == null)
                {
                    // Null input keeps the shown value; assigning the same value back through
                    // SetProperty changes nothing.
                    X1Point = X1Point;
                    return;
                }
                string pointStr = point as string;
                // Anything that is not a string, such as a boxed number, is ignored in the same
                // way.
                if (pointStr == null)
                {
                    X1Point = X1Point;
                    return;
                }
                // Marker index 1 and the raw text go to the page, which does the parsing; with no
                // page the text is dropped.
                CurrentPageModel?.SetXPoint(1, pointStr);
			}
            catch (Exception ex)
            {
                // Any failure in the page keeps the shown value and is only logged.
                X1Point = X1Point;
                _logger.Error(ex, $"X1LostFocusHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 双击X2值编辑
        /// </summary>
        private DelegateCommand _x2DoubleClick;

        public DelegateCommand X2DoubleClick =>
            _x2DoubleClick ?? (_x2DoubleClick = new DelegateCommand(X2DoubleClickHandler));

        void X2DoubleClickHandler()
        {
            IsX2EditEnable = true;
        }

        /// <summary>
        /// X2输入框编辑失去焦点事件
        /// </summary>
        private DelegateCommand<object> _x2LostFocus;

        public DelegateCommand<object> X2LostFocus =>
            _x2LostFocus ?? (_x2LostFocus = new DelegateCommand<object>(X2LostFocusHandler));

        /// <summary>
        /// Works like X1LostFocusHandler with two differences: empty text is also rejected, and
        /// with no open page the typed text becomes X2Point directly, without parsing.
        /// </summary>
        void X2LostFocusHandler(object point)
        {
            try
            {
                IsX2EditEnable = false;
                if (point == null)
                {
                    X2Point = X2Point;
                    return;
                }
                string pointStr = point as string;
                // Treats the empty string like null, so clearing the box keeps the previous X2
                // value.
                if (pointStr == null || pointStr.IsNullorEmpty())
                {
                    X2Point = X2Point;
                    return;
                }
                if (CurrentPageModel != null)
                {
                    CurrentPageModel.SetXPoint(2, pointStr);
				}
                else
                {
                    // No page exists to validate the text, so it is stored as typed and shown as
                    // is.
                    X2Point = pointStr;
                }
            }
            catch (Exception ex)
            {
                X2Point = X2Point;
                _logger.Error(ex, $"X2LostFocusHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 发送当前检查X、X1还是X2
        /// </summary>
        /// <param name="checkedX"></param>
        private void SendCheckedXToCurrentPage(int checkedX)
        {
            // Tells the page which marker (1 or 2) later edits apply to; with no page nothing is
            // sent.
            try
            {
                CurrentPageModel?.SetCheckedX(checkedX);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"SendCheckedXToCurrentPage[{checkedX}] Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 订阅标识改变事件，同步当前页面标识
        /// </summary>
        /// <param name="eventData"></param>
        private void XPointUpdateEventHandler(XPointUpdateEventData eventData)
        {
            // Copies the page's new marker text into the ribbon. CheckedX 1 updates X1; any other
            // value, for example 0 or 2, updates X2.
            try
            {
                if (eventData != null)
                {
                    if (eventData.CheckedX == 1)
                    {
                        X1Point = eventData.NewXPoint;
                    }
                    else
                    {
                        X2Point = eventData.NewXPoint;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"XPointUpdateEventHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 订阅标识检查事件，切换标识检查
        /// </summary>
        /// <param name="checkedX"></param>
        private void CheckedXSyncEventHandler(int checkedX)
        {
            try
            {
                // Values other than 1 and 2 fall back to marker 1. Example: checkedX 0 or 3
                // selects X1.
                if (checkedX != 1 && checkedX != 2)
                {
                    checkedX = 1;
                }
                if (checkedX == 1)
                {
                    // The X1Checked setter also clears X2Checked and sends 1 back to the current
                    // page.
                    X1Checked = true;

				}
                else
                {
                    X2Checked = true;
				}
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"CheckedXSyncEventHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// X1检查
        /// </summary>
        public bool X1Checked
        {
            // X1 and X2 form an exclusive pair. Setting one true first sets the other false, whose
            // setter does nothing more for false, so there is no loop. Setting one false alone
            // leaves both false.
            get { return _x1Checked; }
            set
            {
                if (value)
                {
                    // The other marker is cleared before this one is stored and before the page is
                    // told.
                    X2Checked = false;
                    SendCheckedXToCurrentPage(1);
                }
                SetProperty(ref _x1Checked, value);
            }
        }

        /// <summary>
        /// X2检查
        /// </summary>
        public bool X2Checked
        {
            // Mirror of X1Checked: true clears X1 and sends marker 2 to the page.
            get { return _x2Checked; }
            set
            {
                if (value)
                {
                    X1Checked = false;
                    SendCheckedXToCurrentPage(2);
                }
                SetProperty(ref _x2Checked, value);
            }
        }

        /// <summary>
        /// 编辑模式改变事件
        /// </summary>
        private DelegateCommand<string> _editTypeChangeCommand;

        public DelegateCommand<string> EditTypeChangeCommand =>
            _editTypeChangeCommand ?? (_editTypeChangeCommand = new DelegateCommand<string>(EditTypeChangeCommandHandler));

        /// <summary>
        /// 当前编辑模式
        /// </summary>
        private WaveEditType currentEditType;

        /// <summary>
        /// 切换编辑模式的执行方法
        /// </summary>
        /// <param name="waveEditType"></param>
        void EditTypeChangeCommandHandler(string waveEditType)
        {
            // Switches between Insert and Cover. Empty input does nothing; any non-empty value
            // reaches SetEditTypeToCurrentPage.
            try
            {
                if (string.IsNullOrEmpty(waveEditType))
                {
                    return;
                }
                // Set must run before Send, because Send reads the currentEditType field that Set
                // writes.
                SetEditTypeToCurrentPage(waveEditType);
                SendEditTypeToCurrentPage();
                // A click on the active option unchecks its button; the ribbon is told again.
                RaisePropertyChanged(currentEditType == WaveEditType.Cover ? nameof(EditCoverChecked) : nameof(EditInsertChecked));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "EditTypeChangeCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 切换编辑模式
        /// </summary>
        /// <param name="waveEditType"></param>
        private void SetEditTypeToCurrentPage(string waveEditType)
        {
            if (string.IsNullOrEmpty(waveEditType))
            {
                return;
            }
            // Only "Cover" in any case selects Cover; every other text, for example "insert" or
            // "abc", selects Insert.
            if (waveEditType.Equals(WaveEditType.Cover.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                currentEditType = WaveEditType.Cover;
                EditCoverChecked = true;
            }else
            {
                currentEditType = WaveEditType.Insert;
                EditInsertChecked = true;
			}
        }

        /// <summary>
        /// 给当前页面发送编辑模式标识
        /// </summary>
        private void SendEditTypeToCurrentPage()
        {
            // Needs both the view and its view model; the chosen mode stays in currentEditType for
            // later.
            if (CurrentPage == null || CurrentPageModel == null)
            {
                return;
            }
            CurrentPageModel.SetWaveEditType(currentEditType);
        }

        private bool _editCoverChecked;

        /// <summary>
        /// 覆盖模式
        /// </summary>
        public bool EditCoverChecked
        {
            // Cover and Insert are an exclusive pair: setting one true clears the other; setting
            // one false clears nothing.
            get { return _editCoverChecked; }
            set
            {
                if (value)
                {
                    EditInsertChecked = false;
                }
                SetProperty(ref _editCoverChecked, value);
            }
        }

        private bool _editInsertChecked;

        /// <summary>
        /// 默认，插入模式
        /// </summary>
        public bool EditInsertChecked
        {
            get { return _editInsertChecked; }
            set
            {
                if (value)
                {
                    EditCoverChecked = false;
                }
                SetProperty(ref _editInsertChecked, value);
            }
        }

        private bool _sectionZoomChecked;

        /// <summary>
        /// 区间放大
        /// </summary>
        public bool SectionZoomChecked
        {
            // Plain flag, changed by the zoom command, by SectionZoomCheckedSyncEvent, by
            // CurrentPageDataInit and, when no page is open, by SendDrawTypeToCurrentPage.
            get { return _sectionZoomChecked; }
            set
            {
                SetProperty(ref _sectionZoomChecked, value);
            }
        }

        /// <summary>
        /// 区间放大指令
        /// </summary>
        private DelegateCommand _sectionZoomCommand;

        public DelegateCommand SectionZoomCommand =>
            _sectionZoomCommand ?? (_sectionZoomCommand = new DelegateCommand(SectionZoomCommandHandler));

        /// <summary>
        /// Toggles section zoom. Turning it on also turns every drawing mode off, so zoom and
        /// drawing are not active together.
        /// </summary>
        void SectionZoomCommandHandler()
        {
            try
            {
                SectionZoomChecked = !SectionZoomChecked;
                if (SectionZoomChecked)
                {
                    // "NONE" matches none of Point, Free or Line, so SetDrawTypeToCurrentPage
                    // takes its last branch and clears all three drawing toggles.
                    SetDrawTypeToCurrentPage(WaveDrawType.NONE.ToString());
                    SendDrawTypeToCurrentPage();
                }
                // The page gets the new zoom state whether it was turned on or off.
                CurrentPageModel?.SetSectionZoomChecked(SectionZoomChecked);
			}
            catch (Exception ex)
            {
                _logger.Error("SectionZoomCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 缩放到最大指令
        /// </summary>
        private DelegateCommand _zoomResetCommand;

        public DelegateCommand ZoomResetCommand =>
            _zoomResetCommand ?? (_zoomResetCommand = new DelegateCommand(ZoomResetCommandHandler));

        /// <summary>
        /// 区域返回，主视图还原缩放
        /// </summary>
        void ZoomResetCommandHandler()
        {
            try
            {
                // Asks the page to restore the main view's zoom; with no page nothing happens.
                CurrentPageModel?.MainViewZoomReset();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ZoomResetCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 用户点清除 指令
        /// </summary>
        private DelegateCommand _pointClearCommand;

        public DelegateCommand PointClearCommand =>
            _pointClearCommand ?? (_pointClearCommand = new DelegateCommand(PointClearCommandHandler));

        private void PointClearCommandHandler()
        {
            try
            {
                // Asks the page to clear the user-drawn points; with no page nothing happens.
                CurrentPageModel?.UserPointClearFun();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "PointClearCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 绘图模式改变事件
        /// </summary>
        private DelegateCommand<string> _drawTypeChangeCommand;

        public DelegateCommand<string> DrawTypeChangeCommand =>
            _drawTypeChangeCommand ?? (_drawTypeChangeCommand = new DelegateCommand<string>(DrawTypeChangeCommandHandler));

        /// <summary>
        /// 当前绘图模式
        /// </summary>
        private WaveDrawType currentWaveDrawType;

        /// <summary>
        /// 切换绘图模式的执行方法
        /// </summary>
        /// <param name="drawType"></param>
        void DrawTypeChangeCommandHandler(string drawType)
        {
            // Applies a drawing mode chosen on the ribbon; empty input does nothing.
            try
            {
                if (string.IsNullOrEmpty(drawType))
                {
                    return;
                }
                SetDrawTypeToCurrentPage(drawType);
                // 发送绘图标识设置
                SendDrawTypeToCurrentPage();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "DrawTypeChangeCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 切换绘图模式
        /// </summary>
        /// <param name="waveDrawType"></param>
        private void SetDrawTypeToCurrentPage(string waveDrawType)
        {
            // Drawing buttons toggle. A click on the active mode turns it off and leaves NONE. A
            // click on another mode turns that one on, and its setter clears the other two.
            // Example: Line active, "Point" clicked: Point turns on, Line turns off, and the mode
            // is Point.
            if (string.IsNullOrEmpty(waveDrawType))
            {
                return;
            }
            if (waveDrawType.Equals(WaveDrawType.Point.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                IsPointChecked = !IsPointChecked;
                if (IsPointChecked)
                {
                    currentWaveDrawType = WaveDrawType.Point;
                }
                else
                {
                    currentWaveDrawType = WaveDrawType.NONE;
				}
            }
            else if (waveDrawType.Equals(WaveDrawType.Free.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                currentWaveDrawType = WaveDrawType.Free;
                IsFreeChecked = !IsFreeChecked;
                if (IsFreeChecked)
                {
                    currentWaveDrawType = WaveDrawType.Free;
                }
                else
                {
                    currentWaveDrawType = WaveDrawType.NONE;
				}
            }
            else if (waveDrawType.Equals(WaveDrawType.Line.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                currentWaveDrawType = WaveDrawType.Line;
                IsLineChecked = !IsLineChecked;
                if (IsLineChecked)
                {
                    currentWaveDrawType = WaveDrawType.Line;
                }
                else
                {
                    currentWaveDrawType = WaveDrawType.NONE;
				}
            }else
            {
                // Any text other than the three modes, "NONE" included, turns all drawing off.
                currentWaveDrawType = WaveDrawType.NONE;
                IsLineChecked = false;
                IsFreeChecked = false;
                IsPointChecked = false;
            }

        }

        /// <summary>
        /// 给当前页面发送绘图模式设置
        /// </summary>
        private void SendDrawTypeToCurrentPage()
        {
            try
            {
                // With no page, choosing a drawing mode only unchecks section zoom on the ribbon;
                // the mode itself is kept in currentWaveDrawType.
                if (CurrentPage == null || CurrentPageModel == null)
                {
                    if (IsLineChecked || IsFreeChecked || IsPointChecked)
                    {
                        SectionZoomChecked = false;
                    }
                    return;
                }
                // The page receives the mode decided by SetDrawTypeToCurrentPage, which is NONE
                // when the click turned a mode off.
                CurrentPageModel.SetWaveDrawType(currentWaveDrawType);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SendDrawTypeToCurrentPage Exception: " + ex.Message);
            }

        }

        private bool _isPointChecked;

        /// <summary>
        /// 描点模式
        /// </summary>
        public bool IsPointChecked
        {
            // Point, Free and Line are a three-way exclusive group: setting one true clears the
            // other two first; setting one false leaves the others as they are.
            get { return _isPointChecked; }
            set
            {
                if (value)
                {
                    IsFreeChecked = false;
                    IsLineChecked = false;
                }
                SetProperty(ref _isPointChecked, value);
            }
        }

        private bool _isFreeChecked;

        /// <summary>
        /// 绘制模式
        /// </summary>
        public bool IsFreeChecked
        {
            get { return _isFreeChecked; }
            set
            {
                if (value)
                {
                    IsPointChecked = false;
                    IsLineChecked = false;
                }
                SetProperty(ref _isFreeChecked, value);
            }
        }

        private bool _isLineChecked;

        /// <summary>
        /// 画线模式
        /// </summary>
        public bool IsLineChecked
        {
            get { return _isLineChecked; }
            set
            {
                if (value)
                {
                    IsPointChecked = false;
                    IsFreeChecked = false;
                }
                SetProperty(ref _isLineChecked, value);
            }
        }

        private bool _isLineShow;

        /// <summary>
        /// 描点链接模式
        /// </summary>
        public bool IsLineShow
        {
            // Maps the boolean onto the show/hide radio pair, so exactly one of IsLineShowChecked
            // and IsLinehiddenChecked ends up true after any assignment.
            get { return _isLineShow; }
            set
            {
                if (value)
                {
                    IsLineShowChecked = true;
                }
                else
                {
                    IsLinehiddenChecked = true;
                }
                SetProperty(ref _isLineShow, value);
            }
        }

        private bool _isLineShowChecked;

        /// <summary>
        /// 线段显示
        /// </summary>
        public bool IsLineShowChecked
        {
            // Show and hide options of the point link are an exclusive pair; setting one true
            // clears the other.
            get { return _isLineShowChecked; }
            set
            {
                if (value)
                {
                    IsLinehiddenChecked = false;
                }
                SetProperty(ref _isLineShowChecked, value);
            }
        }

        private bool _isLinehiddenChecked;

        /// <summary>
        /// 线段隐藏
        /// </summary>
        public bool IsLinehiddenChecked
        {
            get { return _isLinehiddenChecked; }
            set
            {
                if (value)
                {
                    IsLineShowChecked = false;
                }
                SetProperty(ref _isLinehiddenChecked, value);
            }
        }

        private string _pointLinkIcon;

        /// <summary>
        /// 描点链接显示和隐藏图标
        /// </summary>
        public string PointLinkIcon
        {
            get { return _pointLinkIcon; }
            set
            {
                SetProperty(ref _pointLinkIcon, value);
            }
        }

        /// <summary>
        /// Set by the XAxisPointChecked and XAxisTimerChecked setters when they become true; it is
        /// what SetMainViewXAxisType passes to the page.
        /// </summary>
        private XAxisType _currentXAxisType;

        /// <summary>
        /// 当前X轴类型
        /// </summary>
        public XAxisType CurrentXAxisType
        {
            get { return _currentXAxisType; }
            set
            {
                SetProperty(ref _currentXAxisType, value);
            }
        }

        private string _currentXAxisIcon;

        /// <summary>
        /// X轴类型显示
        /// </summary>
        public string CurrentXAxisIcon
        {
            get { return _currentXAxisIcon; }
            set
            {
                SetProperty(ref _currentXAxisIcon, value);
            }
        }

        private bool _xAxisPointChecked;

        /// <summary>
        /// X轴点数模式
        /// </summary>
        public bool XAxisPointChecked
        {
            // Choosing point mode stores the axis type and clears the timer option; false alone
            // changes neither.
            get { return _xAxisPointChecked; }
            set
            {
                if (value)
                {
                    CurrentXAxisType = XAxisType.point;
                    XAxisTimerChecked = false;
                }
                SetProperty(ref _xAxisPointChecked, value);
            }
        }

        private bool _xAxisTimerChecked;

        /// <summary>
        /// X轴时间模式
        /// </summary>
        public bool XAxisTimerChecked
        {
            // Choosing timer mode stores the axis type and clears the point option.
            get { return _xAxisTimerChecked; }
            set
            {
                if (value)
                {
                    CurrentXAxisType = XAxisType.timer;
                    XAxisPointChecked = false;
                }
                SetProperty(ref _xAxisTimerChecked, value);
            }
        }

        /// <summary>
        /// X轴类型改变
        /// </summary>
        private DelegateCommand<string> _xAxisTypeChangeCommand;

        public DelegateCommand<string> XAxisTypeChangeCommand =>
            _xAxisTypeChangeCommand ?? (_xAxisTypeChangeCommand = new DelegateCommand<string>(XAxisTypeChangeCommandHandler));

        /// <summary>
        /// Picks the x-axis mode from an icon key. Null, empty or "Source_point" selects point
        /// mode; every other key selects timer mode with the "Source_timer" icon.
        /// </summary>
        void XAxisTypeChangeCommandHandler(string icon)
        {
            try
            {
                string resourcesKey = "Source_point";
                if (string.IsNullOrEmpty(icon))
                {
                    resourcesKey = "Source_point";
                    XAxisPointChecked = true;
                }
                else
                {
                    resourcesKey = icon;
                    if ("Source_point".Equals(icon))
                    {
                        resourcesKey = "Source_point";
                        XAxisPointChecked = true;
                    }
                    else
                    {
                        resourcesKey = "Source_timer";
                        XAxisTimerChecked = true;
                    }

                }
                // The icon key is always one of the two fixed keys, whatever text came in.
                CurrentXAxisIcon = ResourcesTool.GetInstance().GetResourcesString(resourcesKey, "");
                // With no page, only the ribbon changes.
                CurrentPageModel?.SetMainViewXAxisType(CurrentXAxisType);
                // A click on the active option unchecks its button; the ribbon is told again.
                RaisePropertyChanged(XAxisTimerChecked ? nameof(XAxisTimerChecked) : nameof(XAxisPointChecked));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "XAxisTypeChangeCommandHandler Exception: " + ex.Message);
            }
        }

        private bool _isGridsShow;

        /// <summary>
        ///网格显示
        /// </summary>
        public bool IsGridsShow
        {
            // Maps the boolean onto the show/hide grid radio pair, as IsLineShow does for the
            // point link.
            get { return _isGridsShow; }
            set
            {
                if (value)
                {
                    GridsShowChecked = true;
                }
                else
                {
                    GridsHiddenchecked = true;
                }
                SetProperty(ref _isGridsShow, value);
            }
        }

        private bool _gridsShowChecked;

        /// <summary>
        /// 网格-显示
        /// </summary>
        public bool GridsShowChecked
        {
            get { return _gridsShowChecked; }
            set
            {
                if (value)
                {
                    GridsHiddenchecked = false;

                }
                SetProperty(ref _gridsShowChecked, value);
            }
        }

        private bool _gridsHiddenchecked;

        /// <summary>
        /// 网格-隐藏
        /// </summary>
        public bool GridsHiddenchecked
        {
            get { return _gridsHiddenchecked; }
            set
            {
                if (value)
                {
                    GridsShowChecked = false;

                }
                SetProperty(ref _gridsHiddenchecked, value);
            }
        }

        private string _gridsCheckedIcon;

        public string GridsCheckedIcon
        {
            get { return _gridsCheckedIcon; }
            set
            {
                SetProperty(ref _gridsCheckedIcon, value);
            }
        }

        /// <summary>
        /// 网格显示改变
        /// </summary>
        private DelegateCommand<string> _gridsShowChangeCommand;

        public DelegateCommand<string> GridsShowChangeCommand =>
            _gridsShowChangeCommand ?? (_gridsShowChangeCommand = new DelegateCommand<string>(GridsShowChangeCommandHandler));

        /// <summary>
        /// Shows or hides the grid from an icon key. Only "Source_gridding_nor" or empty means
        /// show; any other key hides the grid. Unlike the x-axis handler, a non-empty key is itself
        /// used to look up the icon.
        /// </summary>
        void GridsShowChangeCommandHandler(string icon)
        {
            try
            {
                string resourcesKey = "Source_gridding_nor";
                if (string.IsNullOrEmpty(icon))
                {
                    resourcesKey = "Source_gridding_nor";
                    IsGridsShow = true;

                }
                else
                {
                    // CurrentPageDataInit passes "Source_gridding_dispaly" for a hidden grid, so
                    // that key both hides the grid and supplies its icon.
                    resourcesKey = icon;
                    if ("Source_gridding_nor".Equals(icon))
                    {
                        IsGridsShow = true;
                    }
                    else
                    {
                        IsGridsShow = false;
                    }

                }
                GridsCheckedIcon = ResourcesTool.GetInstance().GetResourcesString(resourcesKey, "");
                // A click on the active option unchecks its button; the ribbon is told again.
                RaisePropertyChanged(IsGridsShow ? nameof(GridsShowChecked) : nameof(GridsHiddenchecked));

                // The page gets the grid state only when both view and view model exist.
                if (CurrentPage != null && CurrentPageModel != null)
                {
                    CurrentPageModel.SetGridsIsShow(IsGridsShow);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GridsShowChangeCommandHandler Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// 描点链接显示改变
        /// </summary>
        private DelegateCommand<string> _pointLinkChangeCommand;

        public DelegateCommand<string> PointLinkChangeCommand =>
            _pointLinkChangeCommand ?? (_pointLinkChangeCommand = new DelegateCommand<string>(PointLinkChangeCommandHandler));

        /// <summary>
        /// Same pattern as the grid handler: only "Source_point_line" or empty shows the point
        /// link; any other key, such as "Source_point_noline", hides it and is used as the icon
        /// key.
        /// </summary>
        void PointLinkChangeCommandHandler(string icon)
        {
            try
            {
                string resourcesKey = "Source_point_line";
                if (string.IsNullOrEmpty(icon))
                {
                    resourcesKey = "Source_point_line";
                    IsLineShow = true;

                }
                else
                {
                    resourcesKey = icon;
                    if ("Source_point_line".Equals(icon))
                    {
                        IsLineShow = true;
                    }
                    else
                    {
                        IsLineShow = false;
                    }

                }
                PointLinkIcon = ResourcesTool.GetInstance().GetResourcesString(resourcesKey, "");
                // A click on the active option unchecks its button; the ribbon is told again.
                RaisePropertyChanged(IsLineShow ? nameof(IsLineShowChecked) : nameof(IsLinehiddenChecked));
                if (CurrentPage != null && CurrentPageModel != null)
                {
                    // Sends the link state to the page, so a call from CurrentPageDataInit writes
                    // the page's own value back to it.
                    CurrentPageModel.SetPointLink(IsLineShow);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "PointLinkChangeCommandHandler Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// 选项卡切换执行方法
        /// </summary>
        private DelegateCommand _openPageChanegeCommand;

        public DelegateCommand OpenPageChanegeCommand =>
            _openPageChanegeCommand ?? (_openPageChanegeCommand = new DelegateCommand(OpenPageChanegeCommandHandler));

        /// <summary>
        /// Runs when the selected tab changes; the ribbon is reloaded from the page that is active
        /// now.
        /// </summary>
        void OpenPageChanegeCommandHandler()
        {
            CurrentPageDataInit();
        }

        /// <summary>
        /// 新建波形页面后调用
        /// </summary>
        private void WavePageInitEventHandler(object obj)
        {
            // Runs when a page reports it has finished initializing; the payload is ignored.
            CurrentPageDataInit();
        }

        /// <summary>
        /// 订阅区间放大指令，切换区间放大
        /// </summary>
        /// <param name="sectionZoomChecked"></param>
        private void SectionZoomCheckedSyncEventHandler(bool sectionZoomChecked)
        {
            // Updates only the ribbon flag; nothing is sent back to the page.
            try
            {
                SectionZoomChecked = sectionZoomChecked;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SectionZoomCheckedSyncEventHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 当前页面属性初始化
        /// </summary>
        private void CurrentPageDataInit()
        {
            // Copies the active page's settings into the ribbon. The link, grid, axis and marker
            // handlers also send their values back to the page, while draw and edit mode use only
            // the Set methods, which change ribbon toggles and never call the page.
            try
            {
                // Until the page reports IsInitialized, the ribbon is left as it is and only the
                // title is blanked.
                if (CurrentPage == null || CurrentPageModel == null || !CurrentPageModel.IsInitialized)
                {
                    CurrentPageTitle = "";
                    return;
                }
                // All page state is read before any of it is applied, since the handlers below
                // push values into the page.
                WaveDrawType waveDrawType = CurrentPageModel.GetWaveDrawType();
                int checkedX = CurrentPageModel.GetCheckedX();
                WaveEditType waveEditType = CurrentPageModel.GetWaveEditType();

                int x1Point = CurrentPageModel.X1Point;
                int x2Point = CurrentPageModel.X2Point;
                bool pointLink = CurrentPageModel.GetPointLink();
                // Page state is turned back into the icon keys the handlers expect; the hidden
                // keys also mean "off" to them.
                string lineIcon = "Source_point_line";
                if (!pointLink)
                {
                    lineIcon = "Source_point_noline";
                }
                bool gridsIsShow = CurrentPageModel.GetGridsIsShow();
                string gridIcon = "Source_gridding_nor";
                if (!gridsIsShow)
                {
                    gridIcon = "Source_gridding_dispaly";
                }
                var xAxisType = CurrentPageModel.GetXAxisType();
                string axisIcon = "Source_point";
                if (xAxisType == XAxisType.timer)
                {
                    axisIcon = "Source_timer";
                }
                PointLinkChangeCommandHandler(lineIcon);
                GridsShowChangeCommandHandler(gridIcon);
                XAxisTypeChangeCommandHandler(axisIcon);

                // Normalizes the marker and sets X1Checked or X2Checked, whose setters also call
                // SetCheckedX on the page.
                CheckedXSyncEventHandler(checkedX);

                // Set methods only; the draw mode goes through the same toggling
                // SetDrawTypeToCurrentPage that ribbon clicks use.
                SetDrawTypeToCurrentPage(waveDrawType.ToString());
                SetEditTypeToCurrentPage(waveEditType.ToString());
                // Passed through the sync handlers so the stored flags change in one place and the
                // getters still apply ToolsEnable.
                UndoSyncEventHandler(CurrentPageModel.UndoEnable);
                RedoSyncEventHandler(CurrentPageModel.RedoEnable);
                // The formatted texts are shown, not the integer positions.
                X1Point = CurrentPageModel.X1PointFormat;
                X2Point = CurrentPageModel.X2PointFormat;

                SectionZoomChecked = CurrentPageModel.GetSectionZoomChecked();


                // Title shown after the window name, e.g. "- wave" for a file called wave.
                CurrentPageTitle = "- " + CurrentPageModel.CurrentWave.FileName;
            }
            catch (Exception ex)
            {
                // Any failure while reading the page leaves a blank title and keeps whatever
                // ribbon values were already applied.
                CurrentPageTitle = "";
                _logger.Error(ex, "CurrentPageDataInit Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 当前页面
        /// </summary>
        private OxyWaveItem CurrentPage
        {
            // Re-evaluated on each read, so right after ActivatePage it returns the newly
            // activated view.
            get { return GetCurrentPage(); }
        }

        public ObservableCollection<WaveFileModel> TodayFiles
        {
            get { return _todayFiles; }
            set
            {
                SetProperty(ref _todayFiles, value);
            }
        }
        public ObservableCollection<WaveFileModel> EarlierFiles
        {
            get { return _earlierFiles; }
            set
            {
                SetProperty(ref _earlierFiles, value);
            }
        }
        public ObservableCollection<WaveFileModel> CurrentFiles
        {
            get { return _currentFiles; }
            set
            {
                SetProperty(ref _currentFiles, value);
            }
        }
        public ObservableCollection<WaveFileModel> HistoryFiles
        {
            get { return _historyFiles; }
            set
            {
                SetProperty(ref _historyFiles, value);
            }
        }
        public bool IsTodayGroupBoxVisible
        {
            get { return _isTodayGroupBoxVisible; }
            set
            {
                SetProperty(ref _isTodayGroupBoxVisible, value);
            }
        }
        public bool IsEarlierGroupBoxVisible
        {
            get { return _isEarlierGroupBoxVisible; }
            set
            {
                SetProperty(ref _isEarlierGroupBoxVisible, value);
            }
        }
        public bool IsCurrentPathGroupBoxVisible
        {
            get { return _isCurrentPathGroupBoxVisible; }
            set
            {
                SetProperty(ref _isCurrentPathGroupBoxVisible, value);
            }
        }
        public bool IsHistoryPathGroupBoxVisible
        {
            get { return _isHistoryPathGroupBoxVisible; }
            set
            {
                SetProperty(ref _isHistoryPathGroupBoxVisible, value);
            }
        }
        /// <summary>
        /// 波形文件集合
        /// </summary>
        public ObservableCollection<WaveItemModel> WavePages
        {
            // One WaveItemModel per open tab. Its FileId is the pool key and equals the view
            // model's PageId; its FilePath is empty for pages that were never saved.
            get { return _wavePages; }
            set
            {
                SetProperty(ref _wavePages, value);
            }
        }

        /// <summary>
        /// 当前页面模型
        /// </summary>
        private OxyWaveItemViewModel CurrentPageModel => GetCurrentPageModel();

        /// <summary>
        /// 获取当前页面
        /// </summary>
        private OxyWaveItem GetCurrentPage()
        {
            // Returns null when the region is not registered yet or has no active view.
            if (_regionManager.Regions.Any() && _regionManager.Regions.ContainsRegionWithName("WavePagesRegion"))
            {
                IRegion wavePagesRegion = _regionManager.Regions["WavePagesRegion"];
                if (!wavePagesRegion.ActiveViews.Any())
                {
                    return null;
                }
                // The first active view is taken as the current page; a view of another type gives
                // null.
                return wavePagesRegion.ActiveViews.FirstOrDefault() as OxyWaveItem;
			}
            return null;
        }

        /// <summary>
        /// 获取当前页面模型
        /// </summary>
        private OxyWaveItemViewModel GetCurrentPageModel()
        {
            var waveItem = GetCurrentPage();
            if (waveItem == null)
            {
                return null;
            }
            // Null when there is no current page or its DataContext is not an
            // OxyWaveItemViewModel.
            return waveItem.DataContext as OxyWaveItemViewModel;
        }

        /// <summary>
        /// Makes the page of fileId the active tab, so that the save code of the close paths,
        /// which works on CurrentPageModel, saves that page.
        /// </summary>
        private void ActivatePage(string fileId)
        {
            // Matches the view model's PageId to fileId exactly. When no view matches, the active
            // page stays as it was, and CurrentPageModel keeps pointing at it.
            IRegion wavePagesRegion = _regionManager.Regions["WavePagesRegion"];
            object view = wavePagesRegion.Views.FirstOrDefault(s => s is OxyWaveItem page && page.DataContext is OxyWaveItemViewModel model && model.PageId == fileId);
            if (view != null)
            {
                wavePagesRegion.Activate(view);
            }
        }

        /// <summary>
        /// Cleared by MathOperationCommandCallBack whenever that dialog closes, whatever its
        /// result.
        /// </summary>
        public bool CheckOpenMathOperation
        {
            get { return _checkOpenMathOperation; }
            set
            {
                SetProperty(ref _checkOpenMathOperation, value);
            }
        }

        /// <summary>
        /// Cleared by MathFormulaCommandCallBack whenever the formula dialog closes.
        /// </summary>
        public bool CheckOpenMathFormula
        {
            get { return _checkOpenMathFormula; }
            set
            {
                SetProperty(ref _checkOpenMathFormula, value);
            }
        }

        /// <summary>
        /// Cleared when the waveform delivery dialog closes.
        /// </summary>
        public bool CheckOpenIssueWave
        {
            get { return _checkOpenIssueWaveform; }
            set
            {
                SetProperty(ref _checkOpenIssueWaveform, value);
            }
        }

        /// <summary>
        /// Set from the background USB scan, not from the UI thread.
        /// </summary>
        public InstrumentCommandParam ConnectedInstrumentCommandParam
        {
            get { return _connectedInstrumentCommandParam; }
            set
            {
                SetProperty(ref _connectedInstrumentCommandParam, value);
            }
        }

        #endregion 属性方法  标识与控制栏 工具

        #region 属性方法 菜单栏 文件

        private bool _isNewEnable;

        /// <summary>
        /// 是否能点击新建
        /// </summary>
        public bool IsNewEnable
        {
            // Decided by ReSetIsNewEnable from the page count and the memory used by the pool.
            get { return _isNewEnable; }
            set
            {
                SetProperty(ref _isNewEnable, value);
            }
        }

        /// <summary>
        /// 打开指令
        /// </summary>
        private DelegateCommand _openFileCommand;

        public DelegateCommand OpenFileCommand =>
            _openFileCommand ?? (_openFileCommand = new DelegateCommand(OpenFileCommandHandler));

        /// <summary>
        /// 打开命令执行方法
        /// </summary>
        void OpenFileCommandHandler()
        {
            // Opens a wave file chosen in a file picker, subject to the tab limit, and shows it in
            // a page.
            try
            {
                // 标识选中项绝对路径
                string fileName = string.Empty;
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = OpenWaveFileTitle;
                // The picker offers the five readable formats, plus all files.
                openFileDialog.Filter = "Designer Files (*.csv;*.bin;*.txt;*.raf;*.arb)|*.csv;*.bin;*.txt;*.raf;*.arb|All Files (*.*)|*.*";
                // Cancelling the picker ends the command with nothing changed.
                if (openFileDialog.ShowDialog() == false)
                {
                    return;
                }
                fileName = openFileDialog.FileName;
                WaveFileData waveFileData;
                // Example: with five pages open, reopening the path of one of them is allowed and
                // reuses that page; any other path shows the limit alert.
                if (WavePages.Count >= _maxTabCount && WavePages.Take(_maxTabCount).All(page => page.FilePath != fileName))
                {
                    AlertDialogViewModel alertModel = new AlertDialogViewModel()
                    {
                        Title = AlertDialogTitle,
                        AlertMsg = string.Format(AlertDialogOpenMessage,_maxTabCount)
                    };
                    IDialogParameters param = new DialogParameters();
                    param.Add("viewModel", alertModel);
                    _dialogService.ShowDialog("AlertDialog", param, null);
                    return;
                }
                // Shows the read progress dialog; null comes back on a read error or when the file
                // is missing.
                waveFileData = ReadWaveFile(fileName);
                // Only a file with at least one sample is opened.
                if (waveFileData != null && waveFileData.Datas != null && waveFileData.Datas.Any())
                {
                    OpenWaveFile(fileName, waveFileData);
                    // Updates the tool and New buttons for the new page count and memory use.
                    ReSetIsNewEnable();
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"OpenFileCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 保存指令
        /// </summary>
        private DelegateCommand _saveFileCommand;

        public DelegateCommand SaveFileCommand =>
            _saveFileCommand ?? (_saveFileCommand = new DelegateCommand(SaveFileCommandHandler));

        /// <summary>
        /// 保存命令执行方法
        /// </summary>
        void SaveFileCommandHandler()
        {
            // Saves the active page. Pages with a usable existing file are written in place; the
            // others go through a save-as dialog, which keeps the page's FileId unlike
            // SaveAsCommandHandler.
            try
            {
                WaveItemModel currentWavePage = null;
                if (CurrentPageModel == null)
                    return;

                if (!string.IsNullOrEmpty(CurrentPageModel.PageId))
                {
                    // The WaveItemModel is found by FileId equal to the view model's PageId.
                    currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(CurrentPageModel.PageId));
                }

                // Samples come from the pool; BulidWaveFileData takes the amplitude from the
                // active page or, when that is 0, from the samples.
                List<float> currentDatas = _wavePool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                WaveFileData outWaveFileData = BulidWaveFileData(currentDatas);


                // 另存为
                if ((currentWavePage.FilePath == null ||
                    !new string[] { "csv", "raf", "arb", "txt" }.Contains(currentWavePage.FilePath.Split(".").LastOrDefault())) ||
                    !File.Exists(currentWavePage.FilePath))
                {
                    // 标识选中项绝对路径
                    string fileName = string.Empty;
                    // Taken when FilePath is null, its text after the last dot is not exactly csv,
                    // raf, arb or txt, or the file is gone. Example: a.bin and a.CSV both lead
                    // here, because the match is case-sensitive and bin has no writer.
                    fileName = CurrentPageModel.PageTitle;
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = SaveWaveFileTitle;
                    saveFileDialog.Filter = "Designer Files (*.csv)|*.csv|Designer Files (*.txt)|*.txt|Designer Files (*.raf)|*.raf|Designer Files (*.arb)|*.arb|All Files (*.*)|*.*";
                    // The page title is offered as the file name.
                    saveFileDialog.FileName = CurrentPageModel.PageTitle;
                    if (saveFileDialog.ShowDialog() == false)
                    {
                        return;
                    }

					bool isSaveFileHeader = true;
                    bool isCancel = false;
                    IDialogParameters param1 = new DialogParameters();
                    // ShowDialog is modal, and isCancel is read right after it, so the callback
                    // must have run by then. Any result other than OK cancels the save.
                    _dialogService.ShowDialog("SaveHeaderCheck", param1, dialogResult =>
                    {
                        if (ButtonResult.OK != dialogResult.Result)
                        {
                            isCancel = true;
                        }
                        else
                        {
                            if (dialogResult != null && dialogResult.Parameters != null && dialogResult.Parameters.ContainsKey("IsSaveHeader"))
                            {
                                isSaveFileHeader = dialogResult.Parameters.GetValue<bool>("IsSaveHeader");
                            }
                        }

                    });
                    if (isCancel)
                    {
                        return;
					}
                    // The header choice is kept on the page so later plain saves reuse it.
                    currentWavePage.IsSaveFileHeader = isSaveFileHeader;

					fileName = saveFileDialog.FileName;
                    // The display name is the text before the first dot: my.wave.csv gives "my".
                    string selectedFileName = Path.GetFileName(fileName).Split(".").FirstOrDefault();

                    // A failed write stops here, so the page keeps its old path and name.
                    if (!WriteWaveFile(fileName, outWaveFileData, isSaveFileHeader))
                    {
                        return;
                    }
                    // Clears the pool's edit flag for this page after a successful write.
                    WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                    // Only path and name change; FileId, the pool key and PageId stay as they
                    // were.
                    currentWavePage.FilePath = fileName;
                    currentWavePage.FileName = selectedFileName;
                    CurrentPageModel.PageTitle = selectedFileName;
                    CurrentPageTitle = "- " + selectedFileName;

                    // Records or refreshes the file in the recent-file JSON, then rebuilds the
                    // lists.
                    OpenFileWithJson(fileName, selectedFileName, currentWavePage.FileId);
                    FilesInit();
				}
                else
                {
                    // Writes in place with the stored header choice, or with a header when none
                    // was ever chosen.
                    if (!WriteWaveFile(currentWavePage.FilePath, outWaveFileData, currentWavePage.IsSaveFileHeader.HasValue ? currentWavePage.IsSaveFileHeader.Value: true))
                    {
                        return;
                    }
                    WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                    OpenFileWithJson(currentWavePage.FilePath, currentWavePage.FileName, currentWavePage.FileId);
                    FilesInit();
				}
                // Hides the file tab; the setter rebuilds the lists once more.
                IsFileTabOpen = false;

			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"SaveFileCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 另存为指令
        /// </summary>
        private DelegateCommand _saveAsCommand;

        public DelegateCommand SaveAsCommand =>
            _saveAsCommand ?? (_saveAsCommand = new DelegateCommand(SaveAsCommandHandler));

        /// <summary>
        /// 另存为命令执行方法
        /// </summary>
        void SaveAsCommandHandler()
        {
            // Always asks for a new file. After a successful write the page takes the new path as
            // its identity: pool key, FileId and PageId all become the full path.
            try
            {
                WaveItemModel currentWavePage = null;

                if (CurrentPageModel == null)
                    return;

                if (!string.IsNullOrEmpty(CurrentPageModel.PageId))
                {
                    currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(CurrentPageModel.PageId));
                }
                // 标识选中项绝对路径
                string fileName = string.Empty;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = SaveAsWaveFileTitle;
                saveFileDialog.Filter = "Designer Files (*.csv)|*.csv|Designer Files (*.txt)|*.txt|Designer Files (*.raf)|*.raf|Designer Files (*.arb)|*.arb|All Files (*.*)|*.*";
                saveFileDialog.FileName = CurrentPageModel.PageTitle;
                // Samples are read before the picker opens.
                List<float> currentDatas = _wavePool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                if (saveFileDialog.ShowDialog() == false)
                {
                    return;
                }

                WaveFileData outWaveFileData = BulidWaveFileData(currentDatas);
                fileName = saveFileDialog.FileName;

				bool isSaveFileHeader = true;
                bool isCancel = false;
                IDialogParameters param1 = new DialogParameters();
                _dialogService.ShowDialog("SaveHeaderCheck", param1, dialogResult =>
                {
                    if (ButtonResult.OK != dialogResult.Result)
                    {
                        isCancel = true;
                    }
                    else
                    {
                        if (dialogResult != null && dialogResult.Parameters != null && dialogResult.Parameters.ContainsKey("IsSaveHeader"))
                        {
                            isSaveFileHeader = dialogResult.Parameters.GetValue<bool>("IsSaveHeader");
                        }
                    }

                });
                if (isCancel)
                {
                    return;
				}

				// Display name is the text before the first dot of the chosen file name.
				string selectedFileName = Path.GetFileName(fileName).Split(".").FirstOrDefault();
                if (!WriteWaveFile(fileName, outWaveFileData, isSaveFileHeader))
                {
                    return;
                }
                WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                currentWavePage.FilePath = fileName;
                currentWavePage.IsSaveFileHeader = isSaveFileHeader;
                currentWavePage.FileName = selectedFileName;
                // ReplaceKey must run while FileId still holds the old key. PageId is then changed
                // to match, so lookups by FileId == PageId keep finding this page.
                _wavePool.ReplaceKey(currentWavePage.FileId, fileName);
                currentWavePage.FileId = fileName;
                CurrentPageModel.PageId = fileName;
                CurrentPageModel.PageTitle = selectedFileName;
                CurrentPageTitle = "- " + selectedFileName;
                // The record's id is the path, as OpenFileWithJson does for every record.
                OpenFileWithJson(fileName, selectedFileName, fileName);
                FilesInit();
                IsFileTabOpen = false;
			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"SaveAsCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 从历史列表文件打开指令
        /// </summary>
        private DelegateCommand<string> _openFileFromListCommand;

        public DelegateCommand<string> OpenFileFromListCommand =>
            _openFileFromListCommand ?? (_openFileFromListCommand = new DelegateCommand<string>(OpenFileFromListCommandHandler));

        /// <summary>
        /// Opens a file from the recent-file lists with the same tab limit as the Open command.
        /// </summary>
        void OpenFileFromListCommandHandler(string selectFilePath)
        {
            try
            {
                string fileName = string.Empty;
                fileName = selectFilePath;
                WaveFileData waveFileData;
                if (WavePages.Count >= _maxTabCount && WavePages.Take(_maxTabCount).All(page => page.FilePath != fileName))
                {
                    AlertDialogViewModel alertModel = new AlertDialogViewModel()
                    {
                        Title = AlertDialogTitle,
                        AlertMsg = string.Format(AlertDialogOpenMessage,_maxTabCount)
                    };
                    IDialogParameters param = new DialogParameters();
                    param.Add("viewModel", alertModel);
                    _dialogService.ShowDialog("AlertDialog", param, null);
                    return;
                }
                // A missing file prompts for removing its record and gives null.
                waveFileData = ReadWaveFile(fileName);

                OpenWaveFile(fileName, waveFileData);
                ReSetIsNewEnable();

			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"OpenFileFromListCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 从历史列表文件保存指令
        /// </summary>
        private DelegateCommand<string> _saveFileFromListCommand;

        public DelegateCommand<string> SaveFileFromListCommand =>
            _saveFileFromListCommand ?? (_saveFileFromListCommand = new DelegateCommand<string>(SaveFileFromListCommandHandler));

        /// <summary>
        /// 从历史列表保存命令执行方法
        /// </summary>
        void SaveFileFromListCommandHandler(string selectFilePath)
        {
            // Save-as started from a recent-file entry: the picker opens in that entry's folder
            // and the active page is written there, taking the new path as its identity as
            // SaveAsCommandHandler does.
            try
            {
                WaveItemModel currentWavePage = null;

                if (CurrentPageModel == null)
                    return;

                if (!string.IsNullOrEmpty(CurrentPageModel.PageId))
                {
                    currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(CurrentPageModel.PageId));
                }
                // 标识选中项绝对路径
                string fileName = CurrentPageModel.PageTitle;

                List<float> currentDatas = _wavePool.GetCurrentWaveDatas(CurrentPageModel.PageId);

                // Folder of the selected entry, used only as the picker's starting folder.
                string dirPath = Path.GetDirectoryName(selectFilePath);

                WaveFileData outWaveFileData = BulidWaveFileData(currentDatas);

                // 另存为
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = SaveAsWaveFileTitle;
                saveFileDialog.InitialDirectory = dirPath;
                saveFileDialog.Filter = "Designer Files (*.csv)|*.csv|Designer Files (*.txt)|*.txt|Designer Files (*.raf)|*.raf|Designer Files (*.arb)|*.arb|All Files (*.*)|*.*";

                saveFileDialog.FileName = fileName;
                if (saveFileDialog.ShowDialog() == false)
                {
                    return;
                }

                fileName = saveFileDialog.FileName;
                bool isSaveFileHeader = true;
                bool isCancel = false;
                IDialogParameters param1 = new DialogParameters();
                _dialogService.ShowDialog("SaveHeaderCheck", param1, dialogResult =>
                {
                    if (ButtonResult.OK != dialogResult.Result)
                    {
                        isCancel = true;
                    }
                    else
                    {
                        if (dialogResult != null && dialogResult.Parameters != null && dialogResult.Parameters.ContainsKey("IsSaveHeader"))
                        {
                            isSaveFileHeader = dialogResult.Parameters.GetValue<bool>("IsSaveHeader");
                        }
                    }

                });
                if (isCancel)
                {
                    return;
				}
			    string selectedFileName = Path.GetFileName(fileName).Split(".").FirstOrDefault();
                if (!WriteWaveFile(fileName, outWaveFileData, isSaveFileHeader))
                {
                    return;
                }
                // Same identity switch as in SaveAsCommandHandler: ReplaceKey before FileId and
                // PageId change.
                WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                currentWavePage.FilePath = fileName;
                currentWavePage.IsSaveFileHeader = isSaveFileHeader;
                currentWavePage.FileName = selectedFileName;
                _wavePool.ReplaceKey(currentWavePage.FileId, fileName);
                currentWavePage.FileId = fileName;
                CurrentPageModel.PageId = fileName;
                CurrentPageModel.PageTitle = selectedFileName;
                CurrentPageTitle = "- " + selectedFileName;
                OpenFileWithJson(fileName, selectedFileName, fileName);
                FilesInit();
                IsFileTabOpen = false;

			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"SaveFileFromListCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 插入指令
        /// </summary>
        private DelegateCommand _insertWaveCommand;

        public DelegateCommand InsertWaveCommand =>
            _insertWaveCommand ?? (_insertWaveCommand = new DelegateCommand(InsertNewWaveCommandHandler));

		/// <summary>
		/// 插入命令执行方法
		/// </summary>
		void InsertNewWaveCommandHandler()
        {
            // One button, two uses: with an active page the StandardWave dialog inserts into it;
            // with none it creates a new page.
            try
            {
                IDialogParameters param = new DialogParameters();
                StandardWaveParam waveViewParam = new StandardWaveParam();
                Action<IDialogResult> action;

                if (CurrentPageModel != null)
                {
                    // The dialog gets the page's id, title and x-range values so the generated
                    // points fit the current page.
                    waveViewParam.PageId = CurrentPageModel.PageId;
                    waveViewParam.PageName = CurrentPageModel.PageTitle;
                    waveViewParam.MinX = CurrentPageModel.MinX;
                    waveViewParam.MinXToEnd = CurrentPageModel.MinXToEnd;
                    waveViewParam.AbsX = CurrentPageModel.AbsX;
                    if (CurrentPageModel.CurrentWave != null)
                    {
                        waveViewParam.CurrentWave = CurrentPageModel.CurrentWave;
                    }

                    param.Add("waveParam", waveViewParam);
                    param.Add("isInsert", true);
                    // The insert callback applies the points only if the dialog's FileId is still
                    // the active page.
                    action = InsertWaveCommandCallback;
                }else
                {
                    // With no page, the dialog works in new-page mode and its result goes to
                    // NewWaveCommandCallback.
                    waveViewParam.IsNewPage = true;
					param.Add("waveParam", waveViewParam);
					param.Add("isInsert", false);
					action = NewWaveCommandCallback;
				}

                _dialogService.ShowDialog("StandardWave", param, action);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "InsertNewWaveCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 插入命令执行回调
        /// </summary>
        /// <param name="dialogResult"></param>
        void InsertWaveCommandCallback(IDialogResult dialogResult)
        {
            // Inserts the points from the StandardWave dialog into the active page. OK with
            // waveData is needed, and the FileId must name the page that is active now.
            try
            {
                if (dialogResult.Result != ButtonResult.OK)
                {
                    return;
                }
                WavePointsSendData waveData;
                bool getWaveData = dialogResult.Parameters.TryGetValue<WavePointsSendData>("waveData", out waveData);
                if (!getWaveData || waveData == null)
                {
                    return;
                }

				if (WavePages == null)
                {
                    return;
                }
                WaveItemModel currentWavePage = null;
                if (string.IsNullOrEmpty(waveData.FileId))
                {
                    return;
                }
                currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(waveData.FileId));
                // The active page may have changed while the dialog was open; points for another
                // page are dropped.
                if (currentWavePage == null || CurrentPageModel == null || currentWavePage.FileId != CurrentPageModel.PageId)
                {

                    return;
                }
                CurrentPageModel.WavePointInsert(waveData.WavePoints);
			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"InsertWaveCommandCallback Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 新建指令
        /// </summary>
        private DelegateCommand<string> _newWaveCommand;

        public DelegateCommand<string> NewWaveCommand =>
            _newWaveCommand ?? (_newWaveCommand = new DelegateCommand<string>(NewWaveCommandHandler));

        /// <summary>
        /// 新建命令执行方法
        /// </summary>
        void NewWaveCommandHandler(string waveType)
        {
            // Asks the StandardWave dialog for a new page, refusing at the tab limit. waveType
            // goes to the dialog as given; Ctrl+N passes an empty string.
            try
            {
                IDialogParameters param = new DialogParameters();
                if (WavePages.Count >= _maxTabCount)
                {
                    AlertDialogViewModel alertModel = new AlertDialogViewModel()
                    {
                        Title = AlertDialogTitle,
                        AlertMsg = string.Format(AlertDialogNewMessage,_maxTabCount)
                    };
                    param.Add("viewModel", alertModel);
                    _dialogService.ShowDialog("AlertDialog", param, null);
                    return;
                }

                StandardWaveParam waveViewParam = new StandardWaveParam();
                waveViewParam.IsNewPage = true;
                param.Add("waveParam", waveViewParam);
                param.Add("waveType", waveType);
                _dialogService.ShowDialog("StandardWave", param, NewWaveCommandCallback);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "NewWaveCommandHandler Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 新建命令执行回调
        /// </summary>
        /// <param name="dialogResult"></param>
        async void NewWaveCommandCallback(IDialogResult dialogResult)
        {
            // Creates the page for the StandardWave dialog's points, or updates an existing page
            // that has the returned FileId.
            try
            {
                bool isNew = false;
                if (dialogResult.Result != ButtonResult.OK)
                {
                    return;
                }
                WavePointsSendData waveData;
                bool getWaveData = dialogResult.Parameters.TryGetValue<WavePointsSendData>("waveData", out waveData);
                if (!getWaveData || waveData == null)
                {
                    return;
                }
                // The loading indicator is shown before the work begins.
                await ShowLoading();

                await Task.Run(() =>
                {
                    // Everything inside runs back on the UI thread through Dispatcher.Invoke,
                    // since it changes WavePages and navigates the region.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            if (WavePages == null)
                            {
                                WavePages = new ObservableCollection<WaveItemModel>();
                            }
                            WaveItemModel currentWavePage = null;
                            if (!string.IsNullOrEmpty(waveData.FileId))
                            {
                                currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(waveData.FileId));
                            }
                            // A new page is made when no page has the returned FileId or the
                            // dialog asks for a new page.
                            if (currentWavePage == null || waveData.IsNewPage)
                            {
                                string selectedFileName = TabWaveTitle;
                                string selectedFileNameSuffix = "";
                                // Suffix is the number of existing names starting with the base
                                // title. Example: with base "Wave" and pages "Wave" and "Wave1",
                                // the new page is "Wave2"; with no such page it is plain "Wave".
                                var waveItems = WavePages.Where(s => s.FileName.StartsWith(selectedFileName));
                                if (waveItems.Any())
                                {
                                    selectedFileNameSuffix = waveItems.Count().ToString();
                                }

                                isNew = true;
                                currentWavePage = new WaveItemModel();
                                // A missing FileId gets a new Guid, which becomes the pool key and
                                // PageId.
                                currentWavePage.FileId = string.IsNullOrEmpty(waveData.FileId) ? Guid.NewGuid().ToString() : waveData.FileId;
                                currentWavePage.FileName = selectedFileName + selectedFileNameSuffix;
                            }
                            // Wave parameters are copied even when an existing page is reused.
                            currentWavePage.Offset = waveData.Offset;
                            currentWavePage.Amplitude = waveData.Ampl;
                            currentWavePage.Frequency = waveData.Frequency;
                            currentWavePage.SampleRate = waveData.SampleRate;
                            currentWavePage.PointsCount = waveData.WaveLength;
                            if (isNew)
                            {
                                // Only a new model is added, so a reused page is not listed twice.
                                WavePages.Add(currentWavePage);
                            }

                            NavigationParameters param = new NavigationParameters();
                            param.Add("WaveItem", currentWavePage);
                            // The pool must hold the samples before navigation, so the new
                            // OxyWaveItem finds them under its FileId.
                            _wavePool.InitWaveDataWithData(currentWavePage.FileId, waveData.WavePoints.ToArray());
                            // The WaveItem parameter tells the navigated OxyWaveItem which page it
                            // shows.
                            _regionManager.RequestNavigate("WavePagesRegion", "OxyWaveItem", param);

                            IsFileTabOpen = false;
                            ReSetIsNewEnable();
                            FilesInit();
						}
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "NewWaveCommandCallback Exception: " + ex.Message);
                        }
                        finally
                        {
                            // The loading indicator closes even when page creation fails.
                            CloseLoading();
                        }
                    });
                });

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "NewWaveCommandCallback Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes ToolsEnable and IsNewEnable from the page count and pool size.
        /// </summary>
        void ReSetIsNewEnable()
        {
            try
            {
                // Pool size in MB at 4 bytes a float. Example: 50,000,000 points give 50,000,000 /
                // 1,048,576 × 4 ≈ 190.7.
                double usedMomery = _wavePool.TotalWaveLength / 1024.0 / 1024.0 * 4;//单位M，float占4个字节
                double totalMomery = WavePointPool._TotalPhysicalMemory;
                int waveItemCount = 0;
                if (WavePages != null)
                {
                    waveItemCount = WavePages.Count;
                }
                if (waveItemCount > 0)
                {
                    // Tools are on exactly while at least one page is open.
                    ToolsEnable = true;
                }
                else
                {
                    ToolsEnable = false;
                }
                // New is disabled when the samples reach half of
                // WavePointPool._TotalPhysicalMemory, or when five pages are open.
                if (usedMomery >= totalMomery * 0.5||waveItemCount>=_maxTabCount)
                {
                    IsNewEnable = false;
                }else
                {
                    IsNewEnable = true;
				}
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ReSetIsNewEnable Exception: " + ex.Message);
            }
		}

        /// <summary>
        /// 关闭波形数据
        /// </summary>
        private DelegateCommand _mainRemoveWaveCommand;

        public DelegateCommand MainRemoveWaveCommand =>
            _mainRemoveWaveCommand ?? (_mainRemoveWaveCommand = new DelegateCommand(RemoveWaveCommandHandler));

        /// <summary>
        /// 关闭波形命令执行方法
        /// </summary>
        void RemoveWaveCommandHandler()
        {
            // Closes the active page from the menu by publishing the same event a page's tab uses.
            if (CurrentPageModel == null || CurrentPageModel.CurrentWave == null)
            {
                return;
            }

            // Handled by RemoveWavePageEventHandler, subscribed in EventInit.
            _eventAgr.GetEvent<RemoveWavePageEvent>().Publish(CurrentPageModel.CurrentWave);
        }

        /// <summary>
        /// 判断点击波形关闭X能否弹出提示框
        /// </summary>
        bool AssertShowSaveConfirmDialog(WaveItemModel waveItem)
        {
            // Decides whether closing a page needs the save prompt; unknown pages and null input
            // never do.
            bool result = false;
            if (waveItem == null || WavePages == null)
            {
                return result;
            }
            var currentWaveItem = WavePages.FirstOrDefault(s => s.FileId.Equals(waveItem.FileId));
            if (currentWaveItem == null)
            {
                return result;
            }
            // Prompt when the file does not exist on disk, the path is null, or the pool reports
            // edit history. File.Exists gives false for null, so an unsaved page is caught by the
            // first test.
            result = !File.Exists(currentWaveItem.FilePath) || currentWaveItem.FilePath == null || WavePointPool.GetInstance().HasEditHistory(currentWaveItem.FileId);
            return result;
        }

        /// <summary>
        /// 订阅波形移除事件
        /// </summary>
        /// <param name="waveItem"></param>
        void RemoveWavePageEventHandler(WaveItemModel waveItem)
        {
            // Closes a page: asks to save when needed, drops the file's record if the file does
            // not exist, then removes the model, its view and its history.
            try
            {
                if (waveItem == null || WavePages == null)
                {
                    return;
                }
                var currentWaveItem = WavePages.FirstOrDefault(s => s.FileId.Equals(waveItem.FileId));
                if (currentWaveItem == null)
                {
                    return;
                }
                bool assertShowSaveConfirmDialog = AssertShowSaveConfirmDialog(waveItem);
                // Defaults to cancel, so a prompt closed other than by OK, No or Cancel keeps the
                // page open.
                IsNeedSave = 2;
                if (assertShowSaveConfirmDialog)
                {
                    // The save code below works on CurrentPageModel, so the page being closed is
                    // made active first.
                    ActivatePage(waveItem.FileId);
                    SaveFileDialogViewModel confirmFileModel = new SaveFileDialogViewModel()
                    {
                        Title = ConfirmDialogTitle,
                        ConfirmMsg = string.Format(ConfirmDialogCloseAllMessage, waveItem.FileName)
                    };
                    IDialogParameters param = new DialogParameters();
                    param.Add("viewModel", confirmFileModel);
                    // Modal; RemoveWavePageCfmCallback has set IsNeedSave by the time ShowDialog
                    // returns.
                    _dialogService.ShowDialog("SaveFileDialog", param, RemoveWavePageCfmCallback);
                    // Cancel leaves the page open.
                    if (IsNeedSave == 2)
                    {
                        return;
                    }
                    // OK saves first with the same rules as SaveFileCommandHandler; No (1) skips
                    // straight to removal.
                    if (IsNeedSave == 0)
                    {
                        #region 保存逻辑
                        try
                        {
                            WaveItemModel currentWavePage = null;

                            if (CurrentPageModel == null)
                            {
                                return;
                            }

                            if (!string.IsNullOrEmpty(CurrentPageModel.PageId))
                            {
                                currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(CurrentPageModel.PageId));
                            }
                            List<float> currentDatas = _wavePool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                            WaveFileData outWaveFileData = BulidWaveFileData(currentDatas);
                            if ((currentWavePage.FilePath == null ||
                            !new string[] { "csv", "raf", "arb","txt" }.Contains(currentWavePage.FilePath.Split(".").LastOrDefault())) ||
                            !File.Exists(currentWavePage.FilePath))
                            {
                                #region 另存为
                                // 标识选中项绝对路径
                                string fileName = string.Empty;
                                // Save-as for pages with no usable file. Every return inside this
                                // save block leaves the page open, e.g. when the picker or header
                                // dialog is cancelled or the write fails.
                                fileName = CurrentPageModel.PageTitle;
                                SaveFileDialog saveFileDialog = new SaveFileDialog();
                                saveFileDialog.Title = SaveWaveFileTitle;
                                saveFileDialog.Filter = "Designer Files (*.csv)|*.csv|Designer Files (*.txt)|*.txt|Designer Files (*.raf)|*.raf|Designer Files (*.arb)|*.arb|All Files (*.*)|*.*";
                                saveFileDialog.FileName = CurrentPageModel.PageTitle;
                                if (saveFileDialog.ShowDialog() == false)
                                {
                                    return;
                                }

								bool isSaveFileHeader = true;
								bool isCancel = false;
								IDialogParameters param1 = new DialogParameters();
								_dialogService.ShowDialog("SaveHeaderCheck", param1, dialogResult =>
								{
									if (ButtonResult.OK != dialogResult.Result)
									{
										isCancel = true;
									}
									else
									{
										if (dialogResult != null && dialogResult.Parameters != null && dialogResult.Parameters.ContainsKey("IsSaveHeader"))
										{
											isSaveFileHeader = dialogResult.Parameters.GetValue<bool>("IsSaveHeader");
										}
									}

								});
								if (isCancel)
								{
									return;
								}
								// Header choice stored on the page before writing, as in
								// SaveFileCommandHandler.
								currentWavePage.IsSaveFileHeader = isSaveFileHeader;
								
								fileName = saveFileDialog.FileName;
                                string selectedFileName = Path.GetFileName(fileName).Split(".").FirstOrDefault();

                                if (!WriteWaveFile(fileName, outWaveFileData, isSaveFileHeader))
                                {
                                    return;
                                }
                                WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                                currentWavePage.FilePath = fileName;
                                currentWavePage.FileName = selectedFileName;
                                CurrentPageModel.PageTitle = selectedFileName;
                                CurrentPageTitle = "- " + selectedFileName;

                                OpenFileWithJson(fileName, selectedFileName, currentWavePage.FileId);
                                FilesInit();
                                #endregion
                            }
                            else
                            {
                                if (!WriteWaveFile(currentWavePage.FilePath, outWaveFileData, currentWavePage.IsSaveFileHeader.HasValue ? currentWavePage.IsSaveFileHeader.Value : true))
                                {
                                    return;
                                }
                                WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                                OpenFileWithJson(currentWavePage.FilePath, currentWavePage.FileName, currentWavePage.FileId);
                                FilesInit();
                            }
                            IsFileTabOpen = false;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, $"SaveFileCommandHandler Exception: {ex.Message}");
                        }
                        #endregion
                    }
                }
                #region 文件记录删除
                // A page whose file does not exist (never saved, or saving skipped) loses its
                // recent-file record.
                if (!File.Exists(currentWaveItem.FilePath))
                {
                    IsNeedSave = 1;
                    var waveFileModels = _jsonTool.ReadJsonStringToArrays<WaveFileModel>(_fileInfoPath);
                    // The record is found by path and by id equal to that path; when none matches,
                    // Remove gets null and nothing is removed.
                    WaveFileModel removeWaveFile = waveFileModels.Find(
                        waveFile => waveFile.FilePath == waveItem.FilePath &&
                                    waveFile.FileId == waveItem.FilePath
                        );
                    waveFileModels.Remove(removeWaveFile);
                    _jsonTool.WriteJson(_fileInfoPath, waveFileModels);
                    FilesInit();
                }
                #endregion
				if (currentWaveItem != null)
                {
                    // Removes the page model and rebuilds the lists without it.
                    WavePages.Remove(currentWaveItem);
                    FilesInit();
				}
                var region = _regionManager.Regions["WavePagesRegion"];
                // The view is matched by PageId ignoring case; the predicate also clears the
                // matched page's history as it finds it.
                var removeWaveItem = region.Views.FirstOrDefault(s =>
                {
                    if (s is not OxyWaveItem waveView)
                    {
                        return false;
                    }
                    if (waveView.DataContext is not OxyWaveItemViewModel model)
                    {
                        return false;
                    }
                    if (!model.PageId.Equals(waveItem.FileId, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    model.RemoveHistory();
                    return true;
                });
                if (removeWaveItem != null)
                {
                    // Deactivated before removal, so the region picks its next active view.
                    region.Deactivate(removeWaveItem);
                    region.Remove(removeWaveItem);
                }
                // Updates Tools and New for the smaller page count.
                ReSetIsNewEnable();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RemoveWavePageEventHandler Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// 放大/缩小指令
        /// </summary>
        private DelegateCommand<string> _zoomCommand;

        public DelegateCommand<string> ZoomCommand =>
            _zoomCommand ?? (_zoomCommand = new DelegateCommand<string>(WaveZoomCommandHandler));

        /// <summary>
        /// 放大/缩小指令执行方法
        /// </summary>
        public void WaveZoomCommandHandler(string zoomType)
        {
            // Passes "ZoomIn" or "ZoomOut" (from the keyboard) or the ribbon's argument to the
            // page.
            CurrentPageModel?.MainViewZoomInOrOut(zoomType);
        }

        /// <summary>
        /// 数学运算
        /// </summary>
        private DelegateCommand<string> _mathOperationCommand;

        public DelegateCommand<string> MathOperationCommand =>
            _mathOperationCommand ?? (_mathOperationCommand = new DelegateCommand<string>(MathOperationCommandHandler));

        /// <summary>
        /// Opens the add/subtract/multiply dialog on the samples between the two markers of the
        /// active page.
        /// </summary>
        void MathOperationCommandHandler(string opt)
        {
            try
            {
                string mathTitle = string.Empty;
                // "Add", "Sub" and "Mul" pick their titles; any other value uses the Add title.
                switch (opt)
                {
                    case "Add":
                        mathTitle = (string)Application.Current.Resources["Math_Title_Add"];
                        break;
                    case "Sub":
                        mathTitle = (string)Application.Current.Resources["Math_Title_Sub"];
                        break;
                    case "Mul":
                        mathTitle = (string)Application.Current.Resources["Math_Title_Mul"];
                        break;
                    default:
                        mathTitle = (string)Application.Current.Resources["Math_Title_Add"];
                        break;
                }
                IDialogParameters param = new DialogParameters();

                MathOperationViewModel dialogViewModel = new MathOperationViewModel(_dialogService)
                {
                    MathTitle = mathTitle
                };
                param.Add("viewModel", dialogViewModel);

                // With no page the dialog is never shown.
                if (CurrentPageModel == null)
                {
                    return;
                }
                else
                {
                    param.Add("fileId", CurrentPageModel.PageId);
                }
                var waveDataPool = WavePointPool.GetInstance();
                List<float> currentDatas = waveDataPool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                if (currentDatas != null)
                {
                    param.Add("fileID", CurrentPageModel.PageId);
                    param.Add("amplitude", CurrentPageModel.CurrentWave.Amplitude);
                    param.Add("offset", CurrentPageModel.CurrentWave.Offset);
                    // The range is inclusive at both ends whatever the marker order. Example: X1 =
                    // 100 and X2 = 40 give GetRange(40, 61), points 40 to 100.
                    int minPoints = Math.Min(CurrentPageModel.X1Point, CurrentPageModel.X2Point);
                    int maxPoints = Math.Max(CurrentPageModel.X1Point, CurrentPageModel.X2Point);
                    param.Add("currentDatas", waveDataPool.GetCurrentWaveDatas(CurrentPageModel.PageId).GetRange(minPoints, maxPoints - minPoints + 1));
                }


                // The result is applied by MathOperationCommandCallBack.
                _dialogService.ShowDialog("MathOperation", param, MathOperationCommandCallBack);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"MathOperationCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 计算公式编辑
        /// </summary>
        private DelegateCommand _mathFormulaCommand;

        public DelegateCommand MathFormulaCommand =>
            _mathFormulaCommand ?? (_mathFormulaCommand = new DelegateCommand(MathFormulaCommandHandler));

        /// <summary>
        /// Opens the formula editor with the active page's id, x scale, amplitude, offset and
        /// sample rate; with no page nothing opens.
        /// </summary>
        void MathFormulaCommandHandler()
        {
            try
            {
                IDialogParameters param = new DialogParameters();
                if (CurrentPageModel != null)
                {
                    param.Add("fileId", CurrentPageModel.PageId);
                    param.Add("absX", CurrentPageModel.AbsX);
                    param.Add("amplitude", CurrentPageModel.CurrentWave.Amplitude);
                    param.Add("offset", CurrentPageModel.CurrentWave.Offset);
                    param.Add("sampleRate", CurrentPageModel.CurrentWave.SampleRate);
                }
                else
                {
                    return;
                }

                _dialogService.ShowDialog("FormulaEditor", param, MathFormulaCommandCallBack);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"MathFormulaCommandHandler Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Inserts the math result into the active page when the dialog returns OK with points and
        /// a fileId naming that page.
        /// </summary>
        private void MathOperationCommandCallBack(IDialogResult dialogResult)
        {
            try
            {
                // The open flag is cleared first, so it resets even on cancel or on a result that
                // is dropped.
                CheckOpenMathOperation = false;
                if (dialogResult.Result != ButtonResult.OK)
                {
                    return;
                }
                List<float> outWavePoints;
                bool getWaveData = dialogResult.Parameters.TryGetValue<List<float>>("waveData", out outWavePoints);
                if (!getWaveData || outWavePoints == null)
                {
                    return;
                }

                if (WavePages == null)
                {
                    return;
                }

                WaveItemModel? currentWavePage = null;
                string fileId = string.Empty;
                // The id comes back from the dialog; without it the result is dropped.
                dialogResult.Parameters.TryGetValue<string>("fileId", out fileId);
                if (string.IsNullOrEmpty(fileId))
                {
                    return;
                }
                currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(fileId));
                // The result is dropped if another page became active while the dialog was open.
                if (currentWavePage == null||CurrentPageModel==null || currentWavePage.FileId!=CurrentPageModel.PageId )
                {
                    return;
                }

				// Inserted with the page's current edit mode, like points from the StandardWave
				// dialog.
				CurrentPageModel.WavePointInsert(outWavePoints);
			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"MathOperationCommandCallBack Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Same checks as MathOperationCommandCallBack, for the formula editor's result.
        /// </summary>
        private void MathFormulaCommandCallBack(IDialogResult dialogResult)
        {
            try
            {
                CheckOpenMathFormula = false;
                if (dialogResult.Result != ButtonResult.OK)
                {
                    return;
                }
                List<float> outWavePoints;
                bool getWaveData = dialogResult.Parameters.TryGetValue<List<float>>("waveData", out outWavePoints);
                if (!getWaveData || outWavePoints == null)
                {
                    return;
                }

                if (WavePages == null)
                {
                    return;
                }

                 WaveItemModel? currentWavePage = null;
                 string fileId = string.Empty;
                dialogResult.Parameters.TryGetValue<string>("fileId", out fileId);
                if (string.IsNullOrEmpty(fileId))
                {
                    return;
                }
				currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(fileId));
				if (currentWavePage == null || CurrentPageModel == null || currentWavePage.FileId != CurrentPageModel.PageId)
				{
					return;
				}
				CurrentPageModel.WavePointInsert(outWavePoints);
			}
            catch (Exception ex)
            {
                _logger.Error(ex, $"MathFormulaCommandCallBack Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 关于指令
        /// </summary>
        private DelegateCommand _openAboutViewCommand;

        public DelegateCommand OpenAboutViewCommand =>
            _openAboutViewCommand ?? (_openAboutViewCommand = new DelegateCommand(ExecuteOpenAboutViewCommand));

        /// <summary>
        /// Shows the about dialog with no parameters and no callback.
        /// </summary>
        void ExecuteOpenAboutViewCommand()
        {
            IDialogParameters param = new DialogParameters();
            _dialogService.ShowDialog("AboutView", param, null);
        }

        /// <summary>
        /// 发布波形指令
        /// </summary>
        private DelegateCommand _openIssueWaveTableCommand;

        public DelegateCommand OpenIssueWaveTableCommand =>
            _openIssueWaveTableCommand ?? (_openIssueWaveTableCommand = new DelegateCommand(ExecuteOpenIssueWaveTableCommand));

        /// <summary>
        /// Opens the waveform delivery dialog with the active page's parameters, all its samples
        /// and the instrument chosen last time.
        /// </summary>
        void ExecuteOpenIssueWaveTableCommand()
        {
            try
            {
                IDialogParameters param = new DialogParameters();
                WaveItemModel waveParam = new WaveItemModel();
                if (CurrentPageModel != null)
                {
                    param.Add("fileId", CurrentPageModel.PageId);
                    waveParam.FileId = CurrentPageModel.PageId;
                    waveParam.Offset = CurrentPageModel.CurrentWave.Offset;
                    waveParam.Amplitude = CurrentPageModel.CurrentWave.Amplitude;
                    waveParam.SampleRate = CurrentPageModel.CurrentWave.SampleRate;
                    param.Add("waveParam", waveParam);
                }
                else
                {
                    return;
                }
                var waveDataPool = WavePointPool.GetInstance();
                List<float> currentDatas = waveDataPool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                if (currentDatas != null)
                {
                    // All samples of the page are passed, not just the marker range.
                    param.Add("currentDatas", currentDatas);
                }

                WaveformDeliveryParam waveformDeliveryParam = new WaveformDeliveryParam();
                // Preselects the instrument picked in the previous delivery dialog.
                waveformDeliveryParam.Instrument = SelectInstrument;
                waveformDeliveryParam.Model = SelectInstrumentModel;
                waveformDeliveryParam.ModelName = SelectInstrumentModelName;
                if (CurrentPageModel != null)
                {
                    waveformDeliveryParam.PageId = CurrentPageModel.PageId;
                    param.Add("waveformDeliveryParam", waveformDeliveryParam);
                }
                else
                {
                    param.Add("waveformDeliveryParam", waveformDeliveryParam);
                }
                // The callback runs on any dialog result; the instrument choice is updated only
                // when the dialog returns one.
                _dialogService.ShowDialog("WaveformDelivery", param, result =>
                {
                    CheckOpenIssueWave = false;
                    InstrumentParam newInstrument;
                    bool findSelect = result.Parameters.TryGetValue<InstrumentParam>("DeliveryInstrumentParam", out newInstrument);
                    if (newInstrument != null && findSelect)
                    {
                        // Kept for the next time the dialog opens.
                        SelectInstrument = newInstrument.VisaAddress;
                        SelectInstrumentModel = newInstrument.Model;
                        SelectInstrumentModelName = newInstrument.ModelName;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"ExecuteOpenIssueWaveTableCommand Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 发布波形窗口打开前的选择项列表
        /// </summary>
        public string SelectInstrument { get; set; }

        /// <summary>
        /// 发布波形窗口打开前的选择项列表
        /// </summary>
        public string SelectInstrumentModel { get; set; }

        /// <summary>
        /// 发布波形窗口打开前的选择项列表
        /// </summary>
        public string SelectInstrumentModelName { get; set; }

        /// <summary>
        /// 设置指令
        /// </summary>
        private DelegateCommand _openSettingCommand;

        public DelegateCommand OpenSettingCommand =>
            _openSettingCommand ?? (_openSettingCommand = new DelegateCommand(ExecuteOpenSettingCommand));

        void ExecuteOpenSettingCommand()
        {
            IDialogParameters param1 = new DialogParameters();

            _dialogService.ShowDialog("Settings", param1, null);
        }

        /// <summary>
        /// 帮助指令
        /// </summary>
        private DelegateCommand _openHelpCommand;

        public DelegateCommand OpenHelpCommand =>
            _openHelpCommand ?? (_openHelpCommand = new DelegateCommand(ExecuteOpenHelpCommand));

        /// <summary>
        /// Opens the user guide PDF under Help in the application folder.
        /// </summary>
        void ExecuteOpenHelpCommand()
        {
            string pdfPath = AppDomain.CurrentDomain.BaseDirectory;
            // "en-us" in any case picks the English guide; every other language picks the Chinese
            // guide.
            switch (AppSettings.Default.Language_Type.ToLower())
            {
                case "en-us":
                    pdfPath = pdfPath + @"Help\Ultra Station User Guide_EN.pdf";
                    break;
                case "zh-cn":
                    pdfPath = pdfPath + @"Help\Ultra Station User Guide_CN.pdf";
                    break;
                default:
                    pdfPath = pdfPath + @"Help\Ultra Station User Guide_CN.pdf";
                    break;
            }

            try
            {
                // The path is handed to explorer, which opens it with the associated program;
                // failures are only logged.
                System.Diagnostics.Process.Start("explorer", pdfPath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExecuteOpenHelpCommand Exception: " + ex.Message);
            }

        }

        #endregion 属性方法  菜单栏 文件

        #region 属性方法 菜单栏 编辑

        /// <summary>
        /// 清除命令
        /// </summary>
        private DelegateCommand _clearWaveCommand;

        public DelegateCommand ClearWaveCommand =>
            _clearWaveCommand ?? (_clearWaveCommand = new DelegateCommand(ExcuteClearWaveCommand));

        /// <summary>
        /// 清除命令执行方法
        /// </summary>
        void ExcuteClearWaveCommand()
        {
            // Asks the page to clear points; with no page nothing happens.
            try
            {
                CurrentPageModel?.ClearWavePoints();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"ExcuteClearWaveCommand Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// 复制命令
        /// </summary>
        private DelegateCommand _copyWaveCommand;

        public DelegateCommand CopyWaveCommand =>
            _copyWaveCommand ?? (_copyWaveCommand = new DelegateCommand(ExcuteCopyWaveCommand));

        /// <summary>
        /// 复制命令执行方法
        /// </summary>
        void ExcuteCopyWaveCommand()
        {
            // A copy enables Paste; IsPasteable then stays true until changed elsewhere.
            try
            {
                if (CurrentPageModel != null)
                {
                    CurrentPageModel.CopyWavePoints();
                    IsPasteable = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExcuteCopyWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 剪切命令
        /// </summary>
        private DelegateCommand _cutWaveCommand;

        public DelegateCommand CutWaveCommand =>
            _cutWaveCommand ?? (_cutWaveCommand = new DelegateCommand(ExcuteCutWaveCommand));

        /// <summary>
        /// 剪切命令执行方法
        /// </summary>
        void ExcuteCutWaveCommand()
        {
            // Cut is copy followed by clear; copying first keeps the points available for Paste.
            try
            {
                if (CurrentPageModel != null)
                {
                    ExcuteCopyWaveCommand();
                    ExcuteClearWaveCommand();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExcuteCutWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 粘贴命令
        /// </summary>
        private DelegateCommand _pasteWaveCommand;

        public DelegateCommand PasteWaveCommand =>
            _pasteWaveCommand ?? (_pasteWaveCommand = new DelegateCommand(ExcutePasteWaveCommand));

        /// <summary>
        /// 粘贴命令执行方法
        /// </summary>
        void ExcutePasteWaveCommand()
        {
            try
            {
                // Paste also needs IsPasteable, which is false before the first copy or while
                // tools are off.
                if (CurrentPageModel != null && IsPasteable)
                {
                    CurrentPageModel.PasteWavePoints();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExcutePasteWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 撤销指令
        /// </summary>
        private DelegateCommand _undoWaveCommand;

        public DelegateCommand UndoWaveCommand =>
            _undoWaveCommand ?? (_undoWaveCommand = new DelegateCommand(ExecuteUndoWaveCommand));

        void ExecuteUndoWaveCommand()
        {
            try
            {
                // Undo and redo are done by the page; the ribbon flags follow through
                // UnDoSyncEvent and ReDoSyncEvent.
                CurrentPageModel?.UndoWaveform();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExecuteUndoWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 重做指令
        /// </summary>
        private DelegateCommand _redoWaveCommand;

        public DelegateCommand RedoWaveCommand =>
            _redoWaveCommand ?? (_redoWaveCommand = new DelegateCommand(ExecuteRedoWaveCommand));

        void ExecuteRedoWaveCommand()
        {
            try
            {
                CurrentPageModel?.RedoWaveform();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExecuteRedoWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 水平镜像
        /// </summary>
        private DelegateCommand _horizontalMirrorWaveCommand;

        public DelegateCommand HorizontalMirrorWaveCommand =>
            _horizontalMirrorWaveCommand ?? (_horizontalMirrorWaveCommand = new DelegateCommand(ExcuteHorizontalMirrorWaveCommand));

        /// <summary>
        /// 水平镜像命令执行方法
        /// </summary>
        void ExcuteHorizontalMirrorWaveCommand()
        {
            try
            {
                // Mirroring is done by the page; with no page nothing happens.
                CurrentPageModel?.HorizontalMirrorWavePoints();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExcuteHorizontalMirrorWaveCommand Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 垂直镜像
        /// </summary>
        private DelegateCommand _verticalMirrorWaveCommand;

        public DelegateCommand VerticalMirrorWaveCommand =>
            _verticalMirrorWaveCommand ?? (_verticalMirrorWaveCommand = new DelegateCommand(ExcuteVerticalMirrorWaveCommand));

        /// <summary>
        /// 垂直镜像命令执行方法
        /// </summary>
        void ExcuteVerticalMirrorWaveCommand()
        {
            try
            {
                CurrentPageModel?.VerticalMirrorWavePoints();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ExcuteVerticalMirrorWaveCommand Exception: " + ex.Message);
            }
        }

        #endregion 属性方法  菜单栏 编辑


        // USB事件处理
        void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Runs for both arrival and removal events from the USB watcher and re-scans the VISA
            // instruments.
            try
            {
                var watcher = sender as ManagementEventWatcher;
                // The watcher is stopped while the scan runs and started again afterwards.
                watcher.Stop();
                if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                {
                    // On arrival the scan runs only when USB.WhoPnPEntity returns at least one
                    // entry for this fixed GUID.
                    PnPEntityInfo[] pnpEntityInfos = USB.WhoPnPEntity(new Guid("a9fdbb24-128a-11d5-9961-00108335e361"));
                    if (pnpEntityInfos != null && pnpEntityInfos.Any())
                    {
                        // Wait blocks the watcher's thread until the scan, including any alert
                        // dialogs it shows, has finished.
                        AddUsbInstruments().Wait();
                    }
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    // Removals always re-scan, so records of unplugged instruments are dropped.
                    AddUsbInstruments().Wait();
                }
                watcher.Start();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"USBEventHandler Exception: {ex.Message}");
            }
        }

        private string USBDiaTitle => LanguageService.GetInstance().GetLanguageString("USB_Dia_Title", "");

        // 鼠标键盘指令
        public void MainWnd_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard shortcuts, read from the current key state rather than e.Key. Branches are
            // tested in order and the first match wins, and only the left Ctrl key counts.
            try
            {
                if (Keyboard.IsKeyDown(Key.F12))
                {
                    // F12 starts save-as with an empty path, so the picker gets no folder from a
                    // recent-file entry.
                    SaveFileFromListCommandHandler("");
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.S))
                {
                    // Ctrl+S comes before the other branches, so Ctrl+Shift+S also saves.
                    SaveFileCommandHandler();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.C))
                {
                    // Copy needs Ctrl+Shift+C; plain Ctrl+C is not handled here.
                    ExcuteCopyWaveCommand();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.X))
                {
                    ExcuteCutWaveCommand();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.V))
                {
                    ExcutePasteWaveCommand();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.Z))
                {
                    ExecuteUndoWaveCommand();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.Y))
                {
                    ExecuteRedoWaveCommand();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.N))
                {
                    // Ctrl+N asks for a new page with an empty wave type.
                    NewWaveCommandHandler("");
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.E))
                {
                    if (CurrentPageModel == null)
                    {
                        return;
                    }
                    WaveEditType changeType = WaveEditType.Insert;
                    // Ctrl+E flips the page's mode: Insert becomes Cover, anything else becomes
                    // Insert.
                    if (CurrentPageModel.GetWaveEditType() == WaveEditType.Insert)
                    {
                        changeType = WaveEditType.Cover;
                    }
                    EditTypeChangeCommandHandler(changeType.ToString());
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.OemPlus))
                {
                    WaveZoomCommandHandler("ZoomIn");
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.OemMinus))
                {
                    WaveZoomCommandHandler("ZoomOut");
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && (Keyboard.IsKeyDown(Key.D1) || Keyboard.IsKeyDown(Key.NumPad1)))
                {
                    // Ctrl+1 on either the main row or the number pad resets the zoom.
                    ZoomResetCommandHandler();
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.D))
                {
                    // Ctrl+D opens the waveform delivery dialog.
                    ExecuteOpenIssueWaveTableCommand();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainWnd_KeyDown Exception:[" + ex.Message + "]");
                // The key is marked handled only when a shortcut threw.
                e.Handled = true;
            }
        }
        /// <summary>
        /// 添加USB支持的仪器
        /// </summary>
        public Task AddUsbInstruments()
        {
            // Runs off the UI thread because VISA opens and queries can block. Dialogs are
            // marshalled back through the Dispatcher. The device event handler waits for the
            // returned scan.
            return Task.Run(() =>
            {
                // Scans the USB VISA resources, identifies each instrument from its table and
                // records the known ones. When the address list is null, nothing is written and no
                // refresh event is sent. When it is empty, every stored USB record is dropped.
                try
                {

                    string[] usbAddressList = VisaDeviceDiscovery.GetVisaAddresses(true, DeviceConnectionType.USB);
                    if (usbAddressList != null)
                    {
                        List<InstrumentCommandParam> instrumentInfoList = new List<InstrumentCommandParam>();
						// 读取资源文件内置仪器信息
						Stream instruments = Assembly.GetExecutingAssembly().GetManifestResourceStream("UltraStation.InstrumentInfos.config.json");
                        // The embedded table is used when present and non-empty; otherwise the
                        // file next to the executable, if any.
                        if (instruments != null && instruments.Length > 0)
                        {
                            instrumentInfoList = _jsonTool.ReadJsonStreamToArrays<InstrumentCommandParam>(instruments);
                        }
                        else
                        {
                            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _instrumentInfoPath);
                            if (File.Exists(filePath))
                            {
                                instrumentInfoList = _jsonTool.ReadJsonStringToArrays<InstrumentCommandParam>(filePath);
                            }
                        }
						// 读取已连接识别成功的仪器文件
						string addedInstrumentFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _addedinstrumentInfoPath);
                        // Previously recorded instruments; new addresses are added and stale USB
                        // ones removed before writing back.
                        List<InstrumentParam> addedInstrumentList = _jsonTool.ReadJsonStringToArrays<InstrumentParam>(addedInstrumentFilePath);

                        foreach (string usbAddress in usbAddressList)
                        {
                            try
                            {
                                // One session per address, closed in the finally block after
                                // identification.
                                client = new VisaDeviceManager();
                                // Opens without a device clear.
                                client.SendClearOnConnect = false;
                                client.DoOpen(usbAddress);
                                if (client.IsConnected)
                                {
                                    // Fields of the identification reply split at commas. Example:
                                    // "vendor,M100,serial,fw" gives model "M100".
                                    List<string> idnFields = new List<string>(client.QueryIdn().Split(','));

                                    // A reply with fewer than two fields throws here; the
                                    // per-address catch skips that address.
                                    string model = idnFields[1];
                                    // The first table entry with this model is the default match.
                                    ConnectedInstrumentCommandParam = instrumentInfoList.Find(Instrument => Instrument.Model == model);
                                    if (ConnectedInstrumentCommandParam != null)
                                    {
                                        // Option "1" with a query means one model has several
                                        // table entries told apart by the reply to that query.
                                        if (ConnectedInstrumentCommandParam.Option == "1"
                                        && !string.IsNullOrEmpty(ConnectedInstrumentCommandParam.OptionQuery))
                                        {
                                            List<InstrumentCommandParam> containModelParams = instrumentInfoList.Where(Instrument => Instrument.Model == model).ToList();
                                            string optionQueryString = ConnectedInstrumentCommandParam.OptionQuery;
                                            string optionQueryResponse = client.Query(optionQueryString, true);
                                            // The first entry of the same model whose
                                            // OptionResponse pattern matches the reply wins; with
                                            // no match the default entry stays.
                                            InstrumentCommandParam instrumentResponse = containModelParams.Find(Instrument => Regex.IsMatch(optionQueryResponse, Instrument.OptionResponse));
                                            if (instrumentResponse != null)
                                            {
                                                ConnectedInstrumentCommandParam = instrumentResponse;
                                            }
                                        }

                                        //增加已知USB仪器
                                        if (addedInstrumentList.Find(s => s.VisaAddress == usbAddress) == null)
                                        {
											// 之前没有打开过
                                            InstrumentParam newInstrument = new InstrumentParam()
                                            {
                                                ID = Guid.NewGuid().ToString(),
                                                Model = model,
                                                ModelName = ConnectedInstrumentCommandParam.ModelName,
                                                VisaAddress = usbAddress
                                            };
                                            // New addresses are put first. Addresses already
                                            // recorded are left unchanged, and unknown models are
                                            // never recorded.
                                            addedInstrumentList.Insert(0, newInstrument);
                                        }
                                    }
                                    else
                                    {
                                        // Alerts for unsupported models run on the UI thread;
                                        // Invoke waits, so the scan pauses until the alert is
                                        // closed.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            string messageFormat = LanguageService.GetInstance().GetLanguageString("Unsupport_Msg", "");
                                            AlertDialogViewModel alertModel = new AlertDialogViewModel()
                                            {
                                                Title = USBDiaTitle,
                                                AlertMsg = string.Format(messageFormat, usbAddress)
                                            };
                                            IDialogParameters param = new DialogParameters();
                                            param.Add("viewModel", alertModel);
                                            _dialogService.ShowDialog("AlertDialog", param, null);
                                        });
                                       
									}
                                }
                            }
                            catch (Exception)
                            {
								// 打开不了的USB仪器，不处理
                            }
                            finally
                            {
                                // The session only serves to identify the instrument.
                                client?.Close();
                            }
                        }
						// 删除不存在的USB硬件记录
						addedInstrumentList.RemoveAll(p => p.VisaAddress.StartsWith("USB") && !usbAddressList.Contains(p.VisaAddress));
                        // Removes stored addresses that start with "USB" and are not present now,
                        // then saves; records with other addresses are kept.
                        _jsonTool.WriteJson<List<InstrumentParam>>(addedInstrumentFilePath, addedInstrumentList);
						// Tells listeners the instrument list changed; the payload is empty.
						_eventAgr.GetEvent<UsbInstrumentRefreshEvent>().Publish("");

					}
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"AddUsbInstruments Exception: {ex.Message}");
                }
			});
		}

		/// <summary>
		/// Turns a path into the three display strings used by the recent-file lists, with "&gt;"
		/// in place of backslashes.
		/// </summary>
		private (string, string, string) FormatPath(string filePath)
        {
            string relativePath = ">";
            string dir = "";
            string folder = "";
            try
            {
                string? directory = Path.GetDirectoryName(filePath);
                // Example: C:\w\a.csv gives "C:>w>a.csv" and a directory of "C:>w".
                relativePath = filePath.Replace('\\', '>');
                dir = directory!.Replace('\\', '>');
                folder = Path.GetFileName(directory);
                // A file in a drive root has no folder name; the drive letter is used. Example:
                // C:\a.csv gives directory "C:>" and folder "C".
                if (folder == "")
                {
                    folder = Path.GetPathRoot(filePath).Replace(":\\", "");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"FormatPath Exception: {ex.Message}");
            }
            // On error the defaults ">", "" and "" come back for the fields not set yet.
            return (relativePath, dir, folder);
        }

        /// <summary>
        /// 打开指定路径的文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="waveFileData"></param>
        private void OpenWaveFile(string filePath, WaveFileData waveFileData)
        {
            // Shows file data in a page. A page already showing the same path is reused and
            // reloaded; otherwise a new page is added with a name not used by any open page.
            try
            {
                WavePointsSendData waveData = new WavePointsSendData();
                waveData.WavePoints = waveFileData.Datas;
                if (WavePages == null)
                {
                    WavePages = new ObservableCollection<WaveItemModel>();
                }
                WaveItemModel currentWavePage = null;
                // The path is the page identity; an empty path gets a new Guid.
                waveData.FileId = string.IsNullOrEmpty(filePath) ? Guid.NewGuid().ToString() : filePath;
                // 已打开的文件
                foreach (var page in WavePages)
                {
                    // Matched on FilePath exactly; a reused page gets its samples replaced by the
                    // file's current contents.
                    if (page.FilePath != null && waveData.FileId == page.FilePath)
                    {
                        currentWavePage = page;
                        break;
                    }
                }
                if (currentWavePage == null)
                {
                    // Base name is the text before the first dot.
                    string originalName = Path.GetFileName(filePath).Split(".").FirstOrDefault();
                    string uniqueName = originalName;
                    int uniqueId = 1;
                    bool isUnique = false;
                    while (!isUnique)
                    {
                        // The first try has no suffix, then _2, _3 and so on. Example: with pages
                        // "wave" and "wave_2" open, another wave.csv becomes "wave_3".
                        string currentFileName = uniqueName + (uniqueId > 1 ? $"_{uniqueId}" : "");
                        bool isExist = WavePages.Where(s => s.FileName == currentFileName).Any();
                        if (!isExist)
                        {
                            //没有重复的名字
                            isUnique = true;
                            originalName = currentFileName;
                        }
                        else
                        {
                            //名字存在，继续尝试下一个标识的名字
                            uniqueId++;
                        }
                    }


                    currentWavePage = new WaveItemModel();
                    // waveData.FileId is never empty at this point, so FileId is the path or the
                    // Guid chosen above.
                    currentWavePage.FileId = string.IsNullOrEmpty(waveData.FileId) ? filePath : waveData.FileId;
                    currentWavePage.FileName = originalName;
                    currentWavePage.FilePath = filePath;
                    // Amplitude and sample rate come from the file header; ReadWaveFile has filled
                    // in a zero amplitude from the samples.
                    currentWavePage.Amplitude = waveFileData.Head.Amp;
                    currentWavePage.SampleRate = waveFileData.Head.SampleRate;
                    currentWavePage.PointsCount = waveData.WavePoints.Count;
                    WavePages.Add(currentWavePage);

                }else
                {
					// 已打开的文件
					currentWavePage.IsOpen = true;
				}
				NavigationParameters param = new NavigationParameters();
                param.Add("WaveItem", currentWavePage);
                // The pool must hold the samples before navigation, as in NewWaveCommandCallback.
                _wavePool.InitWaveDataWithData(currentWavePage.FileId, waveData.WavePoints.ToArray());

				_regionManager.RequestNavigate("WavePagesRegion", "OxyWaveItem", param);
                // Records the opening in the recent-file JSON, which moves the file into Today.
                OpenFileWithJson(filePath, currentWavePage.FileName, currentWavePage.FileId);
                FilesInit();
                // Hides the file tab; the setter rebuilds the lists a second time.
                IsFileTabOpen = false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"OpenWaveFile Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds or refreshes the recent-file record for a path. Records are matched by both
        /// FilePath and FileId equal to the path, and new records always get the path as their
        /// FileId.
        /// </summary>
        void OpenFileWithJson(string filePath, string fileName, string fileId)
        {
            List<WaveFileModel> waveFileModels = _jsonTool.ReadJsonStringToArrays<WaveFileModel>(_fileInfoPath);
            WaveFileModel openWaveFile = waveFileModels.Find(
                waveFile => waveFile.FilePath == filePath &&
                            waveFile.FileId == filePath);
            if (openWaveFile != null)
            {
                // An existing record only gets its time updated; its stored name stays as it was.
                openWaveFile.LastEditTime = DateTime.Now;
            }
            else
            {
                WaveFileModel newWaveFile = new WaveFileModel()
                {
                    FileName = fileName,
                    FilePath = filePath,
                    FileId = filePath,
                    LastEditTime = DateTime.Now
                };
                // New records go first in the list.
                waveFileModels.Insert(0, newWaveFile);
            }
            _jsonTool.WriteJson(_fileInfoPath, waveFileModels);
        }

        // 读取文件
        private WaveFileData? ReadWaveFile(string fileName, bool showProcessDialog = true)
        {
            // Reads a wave file by extension, optionally behind a progress dialog. Returns null
            // for an empty name, a read error or a missing file; a missing file also offers to
            // remove its record.
            WaveFileData waveData = new WaveFileData();

            if (string.IsNullOrEmpty(fileName))
                return null;

            if (File.Exists(fileName))
            {
                try
                {
                    // Extension with its dot, lowercased, so a.CSV reads as CSV.
                    string fileSuffix = Path.GetExtension(fileName).ToLowerInvariant();
                    if (showProcessDialog)
                    {
                        // A fresh token for this read; the task sets the field back to null when
                        // it ends.
                        _cancelDeliveryToken = new CancellationTokenSource();
                        IDialogParameters param = new DialogParameters();
                        param.Add("Title", LanguageService.GetInstance().GetLanguageString("Opening_Wave_Issue_Progress_Title", ""));
                        param.Add("IsShowCancel", false);
                        // The read runs on a task while the modal progress dialog is shown below.
                        // FinishProgressBar is called only after waveData is set, so the result is
                        // in place when the dialog is told to finish.
                        deliveryTask = new Task(() =>
                        {
                            try
                            {
                                switch (fileSuffix)
                                {
                                    case ".csv":
                                        waveData = WaveFileRead.ReadDataFromCSV(fileName);
                                        break;
                                    case ".bin":
                                        waveData = WaveFileRead.ReadDataFromBIN(fileName);
                                        break;
                                    case ".arb":
                                        waveData = WaveFileRead.ReadDataFromARB(fileName);
                                        break;
                                    case ".raf":
                                        waveData = WaveFileRead.ReadDataFromRAF(fileName);
                                        // raf files marked "u16" hold unsigned 16-bit codes; they
                                        // are scaled into floats from -1 to 1.
                                        if (waveData.Head.ExtendData8 == "u16")
                                        {
                                            for (int i = 0; i < waveData.Datas.Count; i++)
                                            {
                                                // Example: 0 gives -1, 32767 gives 1, and 16384
                                                // gives about 0.00003.
                                                double value = (waveData.Datas[i] * 2d) / 32767 - 1;
                                                waveData.Datas[i] = (float)value;
                                            }
                                        }

                                        break;
                                    case ".txt":
                                        waveData = WaveFileRead.ReadDataFromTXT(fileName);
                                        break;
                                    // Unknown extensions leave the empty WaveFileData created at
                                    // the start.
                                    default:
                                        break;
                                }
                                FinishProgressBar(_eventAgr);
                            }
                            catch (Exception)
                            {
                                // A failed read closes the dialog with ABORT; waveData stays as it
                                // was.
                                CloseProgressBar(_eventAgr);
                            }
                            _cancelDeliveryToken = null;

                        }, _cancelDeliveryToken.Token);
                        deliveryTask.Start();
                        // ShowDialog blocks until the dialog closes; the task's Dispatcher.Invoke
                        // calls still run during that wait, as they are needed to close it.
                        _dialogService.ShowDialog("ProgressBarDialog", param, DeliveryProgressCallBack);
                    }
                    else
                    {
                        // Same reading as in the task, done directly on the calling thread with no
                        // dialog.
                        switch (fileSuffix)
                        {
                            case ".csv":
                                waveData = WaveFileRead.ReadDataFromCSV(fileName);
                                break;
                            case ".bin":
                                waveData = WaveFileRead.ReadDataFromBIN(fileName);
                                break;
                            case ".arb":
                                waveData = WaveFileRead.ReadDataFromARB(fileName);
                                break;
                            case ".raf":
                                waveData = WaveFileRead.ReadDataFromRAF(fileName);
                                if (waveData.Head.ExtendData8 =="u16")
                                {
                                    for (int i = 0; i < waveData.Datas.Count; i++)
                                    {
                                        double value = (waveData.Datas[i] * 2d) / 32767 - 1;
                                        waveData.Datas[i] = (float)value;
                                    }
                                }

                                break;
                            case ".txt":
                                waveData = WaveFileRead.ReadDataFromTXT(fileName);
                                break;
                            default:
                                break;
                        }
                    }
                    // A zero header amplitude is derived from the samples: twice the largest
                    // magnitude, capped at 20 and rounded to two places. Example: samples from
                    // -1.234 to 0.9 give 2.468, stored as 2.47; samples of ±15 give 30, stored as
                    // 20.
                    if (waveData.Head.Amp == 0)
                    {
                        float maxValue = waveData.Datas.Max();
                        float minValue = waveData.Datas.Min();
                        float magnitude = Math.Max(Math.Abs(minValue), Math.Abs(maxValue)) * 2;
                        waveData.Head.Amp = magnitude > 20 ? 20 : magnitude;
                        waveData.Head.Amp = Math.Round(waveData.Head.Amp, 2);
                    }
                }
                catch (IOException ex)
                {
                    // I/O failures, such as a locked file, show the read alert and give null.
                    AlertDialogViewModel alertModel = new AlertDialogViewModel()
                    {
						Title = AlertDialogTitle,
                        AlertMsg = AlertDialogReadMessage
                    };
                    IDialogParameters param = new DialogParameters();
                    param.Add("viewModel", alertModel);
                    _dialogService.ShowDialog("AlertDialog", param, null);
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other failure shows the read error alert and gives null.
                    AlertDialogViewModel alertModel = new AlertDialogViewModel()
                    {
						Title = AlertDialogTitle,
                        AlertMsg = AlertReadFileError
                    };
                    IDialogParameters param = new DialogParameters();
                    param.Add("viewModel", alertModel);
                    _dialogService.ShowDialog("AlertDialog", param, null);
                    return null;
                }
            }
            else
            {
                // The file is gone: the user may remove its record from the recent-file JSON.
                ConfirmDialogViewModel confirmModel = new ConfirmDialogViewModel()
                {
                    Title = ConfirmDialogTitle,
                    ConfirmMsg = ConfirmCloseFileRecord
                };
                IDialogParameters param = new DialogParameters();
                param.Add("viewModel", confirmModel);
                _dialogService.ShowDialog("ConfirmDialog", param, RemoveFileItemCfmCallback);
                // Set by RemoveFileItemCfmCallback while the modal confirm dialog was open.
                if (IsNeedDelete)
                {
                    var waveFileModels = _jsonTool.ReadJsonStringToArrays<WaveFileModel>(_fileInfoPath);
                    // Matched by path and by id equal to the path, as OpenFileWithJson stores
                    // them.
                    WaveFileModel removeWaveFile = waveFileModels.Find(
                        waveFile => waveFile.FilePath == fileName &&
                                    waveFile.FileId == fileName
                        );
                    waveFileModels.Remove(removeWaveFile);
                    _jsonTool.WriteJson(_fileInfoPath, waveFileModels);
                    FilesInit();
                }
                // A missing file always gives null, whether or not its record was removed.
                return null;
            }
            return waveData;
        }

		// 委托回调
		private Task deliveryTask;
        /// <summary>
        /// Shared by reads and writes; each operation creates a new source, and its task sets the
        /// field to null when done.
        /// </summary>
        private CancellationTokenSource _cancelDeliveryToken;

		// 委托进度回调
		private void DeliveryProgressCallBack(IDialogResult result)
        {
            // Only a Cancel result cancels the running operation's token; finished or aborted
            // dialogs change nothing.
            try
            {
                //取消
                if (result.Result != ButtonResult.Cancel)
                {
                    return;
                }
                if (_cancelDeliveryToken != null)
                {
					_cancelDeliveryToken.Cancel();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"AddInstrumentsCallBack Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Tells the progress dialog the operation failed; published on the UI thread.
        /// </summary>
        public void CloseProgressBar(IEventAggregator eventAgr)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                eventAgr.GetEvent<ProgressCloseEvent>().Publish("ABORT");
            });
        }

        /// <summary>
        /// Tells the progress dialog the operation finished; published on the UI thread.
        /// </summary>
        public void FinishProgressBar(IEventAggregator eventAgr)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                eventAgr.GetEvent<ProgressCloseEvent>().Publish("FINISH");
            });
        }


		/// <summary>
		/// Writes a wave file behind the same progress dialog as ReadWaveFile. The header flag
		/// decides whether the writers include the file header.
		/// </summary>
		private bool WriteWaveFile(string fileName, WaveFileData waveData, bool isSaveFileHeader)
        {
            bool isWritten = false;
            try
            {
                // Writing follows the same progress-dialog pattern as ReadWaveFile and blocks
                // until the write task finishes. The answer tells whether the file was written.
                _cancelDeliveryToken = new CancellationTokenSource();
                IDialogParameters param = new DialogParameters();
                param.Add("Title", LanguageService.GetInstance().GetLanguageString("Saving_Wave_Issue_Progress_Title", ""));
                param.Add("IsShowCancel", false);
                deliveryTask = new Task(() =>
                {
                    try
                    {
                        // The extension is the text after the last dot, in any case. bin and
                        // unknown extensions write nothing and fail the save.
                        string fileSuffix = fileName.Split(".").LastOrDefault().ToLowerInvariant();
                        // Example: out.v1.TXT gives "txt"; a name with no dot gives the whole
                        // name, which has no writer.
                        switch (fileSuffix)
                        {
                            case "csv":
                                WaveFileWrite.WriteDataToCSV(fileName, waveData, isSaveFileHeader);
                                break;
                            case "raf":
								// raf, arb and txt get a fixed cookie in place of the CSV cookie
								// set by BulidWaveFileData.
								waveData.Head.Cookie = "RIGOL";
								WaveFileWrite.WriteDataToRAF(fileName, waveData, isSaveFileHeader);
                                break;
                            case "arb":
								waveData.Head.Cookie = "RIGOL";
								WaveFileWrite.WriteDataToARB(fileName, waveData, isSaveFileHeader);
                                break;
                            case "txt":
								waveData.Head.Cookie = "RIGOL";
								WaveFileWrite.WriteDataToTXT(fileName, waveData, isSaveFileHeader);
                                break;
                            default:
                                throw new NotSupportedException("No writer for the extension " + fileSuffix);
                        }
                        // Set only after the writer returns, and read after the modal dialog
                        // closes.
                        isWritten = true;
                        FinishProgressBar(_eventAgr);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "WriteWaveFile Exception: " + ex.Message);
                        CloseProgressBar(_eventAgr);
                    }
                    _cancelDeliveryToken = null;

                }, _cancelDeliveryToken.Token);
                deliveryTask.Start();
                _dialogService.ShowDialog("ProgressBarDialog", param, DeliveryProgressCallBack);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "WriteWaveFile Exception: " + ex.Message);
            }
            // False when the write threw, the extension has no writer, or setting up the task
            // failed.
            return isWritten;
        }
        // 构建WaveFileData数据
        private WaveFileData BulidWaveFileData(List<float> dataPoints)
        {
            // Wraps samples in a WaveFileData with a header built from the active page, so it
            // needs CurrentPageModel to be the page being saved.
            try
            {
                WaveFileData waveData = new WaveFileData();
                waveData.Datas = dataPoints;
                double ampl = 0;

                // A non-zero page amplitude is used as is.
                if (CurrentPageModel.CurrentWave.Amplitude != 0)
                {
                    ampl = CurrentPageModel.CurrentWave.Amplitude;
                }
                else
                {
                    // Same rule as ReadWaveFile, without rounding. Empty samples make Max throw,
                    // and the method returns null.
                    float maxValue = dataPoints.Max();
                    float minValue = dataPoints.Min();
                    float magnitude = Math.Max(Math.Abs(minValue), Math.Abs(maxValue)) * 2;
                    ampl = magnitude > 20 ? 20 : magnitude;
                }

                // DataNumber comes from the page's PointsCount, not from the sample count; the
                // header length field is 15 and every extension field is empty.
                FileHead outHead = new FileHead()
                {
                    Cookie = "RIGOL:CSV DATA FILE",
                    Type = "Arb",
                    Amp = ampl,
                    Mode = "Insert",
                    SampleRate = CurrentPageModel.CurrentWave.SampleRate,
                    DataNumber = CurrentPageModel.CurrentWave.PointsCount,
                    FileHeadLength = 15,
                    ExtendData1 = "",
                    ExtendData2 = "",
                    ExtendData3 = "",
                    ExtendData4 = "",
                    ExtendData5 = "",
                    ExtendData6 = "",
                    ExtendData7 = "",
                    ExtendData8 = "",
                };
                waveData.Head = outHead;
                return waveData;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"BulidWaveFileData Exception: {ex.Message}");
                return null;
            }
        }

        // 关闭软件 点击主窗口关闭按钮被调用
        public void CloseMainCommandHandler()
        {
            #region 保存逻辑
            // Prompts for each unsaved page in turn. Cancel stops the loop with IsNeedSave left at
            // 2; with no prompt, or none cancelled, it is not 2 and the window may close.
            try
            {
                // Starts at 1, so with no page needing a prompt the result is "close without
                // saving".
                IsNeedSave = 1;
                // Pages are handled in tab order; each needing a prompt is activated and asked
                // about in turn.
                foreach (var wavePage in WavePages)
                {
                    bool assertShowSaveConfirmDialog = AssertShowSaveConfirmDialog(wavePage);
                    if (assertShowSaveConfirmDialog)
                    {
                        // Defaults to cancel, as for one tab; the page is shown while asked about.
                        IsNeedSave = 2;
                        ActivatePage(wavePage.FileId);
                        SaveFileDialogViewModel confirmFileModel = new SaveFileDialogViewModel()
                        {
                            Title = ConfirmDialogTitle,
                            ConfirmMsg = string.Format(ConfirmDialogCloseAllMessage, wavePage.FileName)
                        };
                        IDialogParameters param = new DialogParameters();
                        param.Add("viewModel", confirmFileModel);
                        // Modal; RemoveWavePageCfmCallback sets IsNeedSave before ShowDialog
                        // returns.
                        _dialogService.ShowDialog("SaveFileDialog", param, RemoveWavePageCfmCallback);
                        if (IsNeedSave == 2)
                        {
                            break;
                        }
                        // OK saves this page with the same rules as SaveFileCommandHandler; No (1)
                        // moves on to the next page.
                        if (IsNeedSave == 0)
                        {
                            #region 保存逻辑
                            try
                            {
                                WaveItemModel currentWavePage = null;

                                // Saving acts on the active page, which is this loop
                                // iteration's page (made active above).
                                if (CurrentPageModel == null)
                                {
                                    // Every failure or cancel inside the save sets 2 and leaves
                                    // the loop, so the remaining pages are not asked about.
                                    IsNeedSave = 2;
                                    break;
                                }

                                if (!string.IsNullOrEmpty(CurrentPageModel.PageId))
                                {
                                    currentWavePage = WavePages.FirstOrDefault(s => s.FileId.Equals(CurrentPageModel.PageId));
                                }
                                List<float> currentDatas = _wavePool.GetCurrentWaveDatas(CurrentPageModel.PageId);
                                WaveFileData outWaveFileData = BulidWaveFileData(currentDatas);
                                if ((currentWavePage.FilePath == null ||
                                !new string[] { "csv", "raf", "arb", "txt" }.Contains(currentWavePage.FilePath.Split(".").LastOrDefault())) ||
                                !File.Exists(currentWavePage.FilePath))
                                {
                                    #region 另存为
                                    // 标识选中项绝对路径
                                    string fileName = string.Empty;
                                    // Save-as for a page without a usable file, as in
                                    // SaveFileCommandHandler.
                                    fileName = CurrentPageModel.PageTitle;
                                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                                    saveFileDialog.Title = SaveWaveFileTitle;
                                    saveFileDialog.Filter = "Designer Files (*.csv)|*.csv|Designer Files (*.txt)|*.txt|Designer Files (*.raf)|*.raf|Designer Files (*.arb)|*.arb|All Files (*.*)|*.*";
                                    saveFileDialog.FileName = CurrentPageModel.PageTitle;
                                    if (saveFileDialog.ShowDialog() == false)
                                    {
                                        IsNeedSave = 2;
                                        break;
                                    }
                                    fileName = saveFileDialog.FileName;

									bool isSaveFileHeader = true;
									bool isCancel = false;
									IDialogParameters param1 = new DialogParameters();
									_dialogService.ShowDialog("SaveHeaderCheck", param1, dialogResult =>
									{
										if (ButtonResult.OK != dialogResult.Result)
										{
											isCancel = true;
										}
										else
										{
											if (dialogResult != null && dialogResult.Parameters != null && dialogResult.Parameters.ContainsKey("IsSaveHeader"))
											{
												isSaveFileHeader = dialogResult.Parameters.GetValue<bool>("IsSaveHeader");
											}
										}

									});
									if (isCancel)
									{
										// return, not break, but with the same result: the loop
										// ends with IsNeedSave at 2.
										IsNeedSave = 2;
										return;
									}
									currentWavePage.IsSaveFileHeader = isSaveFileHeader;
									
									fileName = saveFileDialog.FileName;
                                    string selectedFileName = Path.GetFileName(fileName).Split(".").FirstOrDefault();

                                    // A failed write cancels the whole close.
                                    if (!WriteWaveFile(fileName, outWaveFileData, isSaveFileHeader))
                                    {
                                        IsNeedSave = 2;
                                        break;
                                    }
                                    WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                                    currentWavePage.FilePath = fileName;
                                    currentWavePage.FileName = selectedFileName;
                                    CurrentPageModel.PageTitle = selectedFileName;
                                    CurrentPageTitle = "- " + selectedFileName;

                                    OpenFileWithJson(fileName, selectedFileName, currentWavePage.FileId);
                                    FilesInit();
                                    #endregion
                                }
                                else
                                {
                                    if (!WriteWaveFile(currentWavePage.FilePath, outWaveFileData, currentWavePage.IsSaveFileHeader.HasValue ? currentWavePage.IsSaveFileHeader.Value : true))
                                    {
                                        IsNeedSave = 2;
                                        break;
                                    }
                                    WavePointPool.GetInstance().SetEditFlag(CurrentPageModel.PageId, false);
                                    OpenFileWithJson(currentWavePage.FilePath, currentWavePage.FileName, currentWavePage.FileId);
                                    FilesInit();
                                }
                                IsFileTabOpen = false;
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, $"SaveFileCommandHandler Exception: {ex.Message}");
                            }
                            #endregion
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"CloseMainCommandHandler Exception: {ex.Message}");
            }
            #endregion
        }

        /// <summary>
        /// Maps the save prompt to IsNeedSave: OK is 0 (save), No is 1 (don't save), Cancel is 2.
        /// Any other result leaves the value set before the prompt.
        /// </summary>
        void RemoveWavePageCfmCallback(IDialogResult result)
        {
            if (result.Result == ButtonResult.OK)
            {
                IsNeedSave = 0;
                return;
            }
            if (result.Result == ButtonResult.No)
            {
                IsNeedSave = 1;
                return;
            }
            if (result.Result == ButtonResult.Cancel)
            {
                IsNeedSave = 2;
                return;
            }
        }

        /// <summary>
        /// Only OK confirms removing the record; every other result clears IsNeedDelete.
        /// </summary>
        void RemoveFileItemCfmCallback(IDialogResult result)
        {
            if (result.Result == ButtonResult.OK)
            {
                IsNeedDelete = true;
                return;
            }
            IsNeedDelete = false;
        }

        /// <summary>
        /// Forwards the language change to every page view model in the region, not only the active
        /// one, then to the base.
        /// </summary>
        public override void ReloadLanguageSource()
        {
            if (_regionManager.Regions.Any() && _regionManager.Regions.ContainsRegionWithName("WavePagesRegion"))
            {
                _regionManager.Regions["WavePagesRegion"].Views.ForEach(s =>
                {
                    var waveItem = s as OxyWaveItem;
                    if (waveItem != null)
                    {
                        var model = waveItem.DataContext as OxyWaveItemViewModel;
                        if (model != null)
                        {
                            model.ReloadLanguageSource();
                        }
                    }
                });
            }
            base.ReloadLanguageSource();
        }

        public override void ReloadThemeColorSource()
        {
            base.ReloadThemeColorSource();
        }

        /// <summary>
        /// Reloads the three state icons for the current theme. With a page, they are rebuilt from
        /// its state. Without one, each icon keeps the option it showed before.
        /// </summary>
        public override void ReloadThemeImageSource()
        {
            if (CurrentPageModel != null)
            {
                var pointLink = CurrentPageModel.GetPointLink();
                string lineResourcesKey = "Source_point_line";
                if (!pointLink)
                {
                    lineResourcesKey = "Source_point_noline";
                }
                PointLinkIcon = ResourcesTool.GetInstance().GetResourcesString(lineResourcesKey, "");
                var gridsIsShow = CurrentPageModel.GetGridsIsShow();
                string gridsResourcesKey = "Source_gridding_nor";
                if (!gridsIsShow)
                {
                    gridsResourcesKey = "Source_gridding_dispaly";
                }
                GridsCheckedIcon = ResourcesTool.GetInstance().GetResourcesString(gridsResourcesKey, "");
                var xAxisType = CurrentPageModel.GetXAxisType();
                string xAsixResourcesKey = "Source_point";
                if (xAxisType == XAxisType.timer)
                {
                    xAsixResourcesKey = "Source_timer";
                }
                CurrentXAxisIcon = ResourcesTool.GetInstance().GetResourcesString(xAsixResourcesKey, "");

            }
            else
            {
                // The stored icon is lowercased, OriThemesType is replaced by the current theme
                // setting, and the result is compared with the lowercased "on" resource. A match
                // reloads the "on" icon; anything else, including the "off" icon, loads the "off"
                // key.
                if (!PointLinkIcon.ToLower().Replace(OriThemesType, AppSettings.Default.Themes_type).Equals(ResourcesTool.GetInstance().GetResourcesString("Source_point_line", "").ToLower()))
                {
                    PointLinkIcon = ResourcesTool.GetInstance().GetResourcesString("Source_point_noline", "");
                }
                else
                {
                    PointLinkIcon = ResourcesTool.GetInstance().GetResourcesString("Source_point_line", "");
                }
                // Same comparison for the grid icon: only a match with the "show" resource keeps
                // it shown.
                if (!GridsCheckedIcon.ToLower().Replace(OriThemesType, AppSettings.Default.Themes_type).Equals(ResourcesTool.GetInstance().GetResourcesString("Source_gridding_nor", "").ToLower()))
                {
                    GridsCheckedIcon = ResourcesTool.GetInstance().GetResourcesString("Source_gridding_dispaly", "");
                }
                else
                {
                    GridsCheckedIcon = ResourcesTool.GetInstance().GetResourcesString("Source_gridding_nor", "");
                }
                // Same comparison for the axis icon: only a match with the point resource keeps
                // point mode's icon.
                if (!CurrentXAxisIcon.ToLower().Replace(OriThemesType, AppSettings.Default.Themes_type).Equals(ResourcesTool.GetInstance().GetResourcesString("Source_point", "").ToLower()))
                {
                    CurrentXAxisIcon = ResourcesTool.GetInstance().GetResourcesString("Source_timer", "");
                }
                else
                {
                    CurrentXAxisIcon = ResourcesTool.GetInstance().GetResourcesString("Source_point", "");
                }
            }

            base.ReloadThemeImageSource();
        }
    }
}
