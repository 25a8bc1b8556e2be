/*
 * Backs a dialog that adds a measurement instrument over LAN (tab "0") or GPIB (tab "1"),
 * recording address-field errors in a Prism ErrorsContainer that feeds INotifyDataErrorInfo. The
 * verify command builds a VISA address from the fields, opens a VisaDeviceManager session, reports
 * success and closes it. The confirm command does the same, then reads the *IDN? reply and looks
 * the model up in a JSON command-parameter list, which is loaded from an embedded resource or else
 * from a file beside the executable. It may narrow the match with an option query, stores unseen
 * addresses at the head of a JSON list on disk, and closes the dialog with OK. Both commands share
 * the client field, and an exception ends in a localized alert and a log entry.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Text.RegularExpressions;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Services.Dialogs;
using UltraStation.Services;
using NLog;
using MiveVik.Communication.Visa;
using UltraStation.DataModels;
using BrileLix.Commom.Utils;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// Each Check method sets or clears one ErrorsContainer key named after its property ("VXI",
    /// "HiSlip", "Socket", "LanIP"), so a bound control shows the error beside the matching box;
    /// LanTCPIP and the three GPIB fields get no validation here.
    /// </summary>
    public class AddInstrumentsViewModel : BindableBase, IDialogAware, INotifyDataErrorInfo
    {
        /// <summary>
        /// Receives the exception and its message from the catch block of either command.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows every alert, each time with the dialog name "AlertDialog" and a "viewModel"
        /// parameter carrying an AlertDialogViewModel.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Shared instance that reads the command-parameter list and the added-instruments list and
        /// writes the latter back.
        /// </summary>
        private readonly JsonFileUtil _jsonTool = JsonFileUtil.GetInstance();
        /// <summary>
        /// Holds the session of the latest command run; each attempt replaces it with a new
        /// manager, and it is null only until some command has created one.
        /// </summary>
        private VisaDeviceManager client;

        /// <summary>
        /// Relative name joined to the application base directory; this file is read only when the
        /// embedded resource holding the same list is missing or empty.
        /// </summary>
        public string _instrumentInfoPath = @"InstrumentInfos.config.json";
        /// <summary>
        /// Relative name of the list of instruments added so far; although it ends in .ini, it is
        /// read and written as JSON through _jsonTool after being joined to the base directory.
        /// </summary>
        public string _addedinstrumentInfoPath = @"AddedInstrumentsInfo.ini";

        #region properties
        /// <summary>
        /// Kept as a string: "0" runs the LAN branch and "1" the GPIB branch of each command, and
        /// any other value makes both commands do nothing, since their switches have no default
        /// case.
        /// </summary>
        private string _selectedTabItemIndex = "0";
        public string SelectedTabItemIndex
        {
            get { return _selectedTabItemIndex; }
            set { SetProperty(ref _selectedTabItemIndex, value); }
        }
        /// <summary>
        /// The three flags choose how the LAN address is composed. They are not kept exclusive
        /// here; the commands test IsVXI, then IsHiSlip, and otherwise use the socket form, so VXI,
        /// on by default, wins when several are set.
        /// </summary>
        private bool _isVXI = true;
        public bool IsVXI
        {
            get { return _isVXI; }
            // Turning the mode on validates the VXI text it now depends on, and turning it off
            // clears that error, so a field that does not apply leaves no error behind to keep
            // HasErrors true.
            set
            {
                if (value)
                    CheckVXI(VXI);
                else
                    ErrorsContainer.ClearErrors("VXI");
                SetProperty(ref _isVXI, value);
            }
        }
        private bool _isHiSlip;
        public bool IsHiSlip
        {
            get { return _isHiSlip; }
            // Same rule as IsVXI: the HiSlip text is checked when this mode is switched on and its
            // error is cleared when it is switched off.
            set
            {
                if (!value)
                    ErrorsContainer.ClearErrors("HiSlip");
                else
                    CheckHiSlip(HiSlip);
                SetProperty(ref _isHiSlip, value);
            }
        }
        private bool _isSocket;
        public bool IsSocket
        {
            get { return _isSocket; }
            // Same rule as IsVXI, applied to the port text under the "Socket" key.
            set
            {
                if (!value)
                    ErrorsContainer.ClearErrors("Socket");
                else
                    CheckSocket(Socket);
                SetProperty(ref _isSocket, value);
            }
        }
        private string _vXI;
        public string VXI
        {
            // Only a null backing field reads as "inst0"; an empty string is kept and then fails
            // CheckVXI.
            get
            {
                if (_vXI == null)
                {
                    _vXI = "inst0";
                }
                return _vXI;
            }
            set
            {
                // The text is checked whatever IsVXI is, and before it is stored, so any
                // ErrorsChanged from the check comes ahead of PropertyChanged.
                CheckVXI(value);
                SetProperty(ref _vXI, value);
            }
        }
        private void CheckVXI(string value)
        {
            // _VXIRegex is anchored only at the end, so the text must end in "inst" plus one to
            // ten letters or digits: "inst0" and "inst12" pass, while "inst", "inst0!", null and
            // empty fail.
            if (string.IsNullOrEmpty(value) || !_VXIRegex.IsMatch(value))
            {
                ErrorsContainer.SetErrors("VXI", new[] { VXIAddressError });
                return;
            }
            ErrorsContainer.ClearErrors("VXI");
        }
        private string _hiSlip;
        public string HiSlip
        {
            get
            {
                if (_hiSlip == null)
                {
                    _hiSlip = "hislip0";
                }
                return _hiSlip;
            }
            set
            {
                CheckHiSlip(value);
                SetProperty(ref _hiSlip, value);
            }
        }
        private void CheckHiSlip(string value)
        {
            // Same shape as CheckVXI with the "hislip" prefix: "hislip0" passes, "hislip" and
            // "hislip0 " fail.
            if (string.IsNullOrEmpty(value) || !_HiSlipRegex.IsMatch(value))
            {
                ErrorsContainer.SetErrors("HiSlip", new[] { HiSlipAddressError });
                return;
            }
            ErrorsContainer.ClearErrors("HiSlip");
        }
        private string _socket;
        public string Socket
        {
            get
            {
                // Only null falls back to port "5555"; an empty string stays and fails
                // CheckSocket.
                if (_socket == null)
                {
                    _socket = "5555";
                }
                return _socket;
            }
            set
            {
                CheckSocket(value);
                SetProperty(ref _socket, value);
            }
        }
        private void CheckSocket(string value)
        {
            int port;
            // The text must parse as an int from 1 to 65535: "5555" clears the error, while "0",
            // "65536", "" and "abc" set it. int.TryParse also accepts surrounding white space and
            // a leading sign, so " 80" and "+80" pass.
            if (!int.TryParse(value, out port) || port < 1 || port > 65535)
            {
                ErrorsContainer.SetErrors("Socket", new[] { SocketAddressError });
                return;
            }
            ErrorsContainer.ClearErrors("Socket");
        }
        /// <summary>
        /// No default: until the user types an address it stays null, which IsAddLanSureViable
        /// rejects.
        /// </summary>
        private string _lanIP;
        public string LanIP
        {
            get { return _lanIP; }
            set
            {
                CheckLANIP(value);
                SetProperty(ref _lanIP, value);
            }
        }
        private void CheckLANIP(string value)
        {
            if (string.IsNullOrEmpty(value) || !_LanIPRegex.IsMatch(value))
            {
                ErrorsContainer.SetErrors("LanIP", new[] { IpError });
                return;
            }
            ErrorsContainer.ClearErrors("LanIP");
        }
        private string _lanTCPIP;
        public string LanTCPIP
        {
            get
            {
                // Null and empty both read back as "TCPIP0", so clearing the box brings the
                // default interface name back on the next read.
                if (string.IsNullOrEmpty(_lanTCPIP))
                {
                    _lanTCPIP = "TCPIP0";
                }
                return _lanTCPIP;
            }
            set { SetProperty(ref _lanTCPIP, value); }
        }
        /// <summary>
        /// Set by whichever command ran last to the address it built; the duplicate check and every
        /// connection message use it, so a message from an attempt that failed before building its
        /// address shows the previous address or an empty one.
        /// </summary>
        private string _visaAddr = "";
        public string VisaAddr
        {
            get { return _visaAddr; }
            set { SetProperty(ref _visaAddr, value); }
        }
        /// <summary>
        /// The localized texts are looked up again on every read instead of being cached in fields.
        /// </summary>
        private string VXIAddressError
        {
            get => LanguageService.GetInstance().GetLanguageString("VXI_Address_Error", "");
        }
        private string HiSlipAddressError
        {
            get => LanguageService.GetInstance().GetLanguageString("HiSlip_Address_Error", "");
        }
        private string SocketAddressError
        {
            get => LanguageService.GetInstance().GetLanguageString("Socket_Address_Error", "");
        }
        private string LANDiaTitle
        {
            get => LanguageService.GetInstance().GetLanguageString("LAN_Dia_Title", "");
        }
        private string IpError
        {
            get => LanguageService.GetInstance().GetLanguageString("Ip_Error", "");
        }
        private string GPIBError
        {
            get => LanguageService.GetInstance().GetLanguageString("GPIB_Error", "");
        }
        private string GPIBDiaTitle
        {
            get => LanguageService.GetInstance().GetLanguageString("GPIB_Dia_Title", "");
        }
        /// <summary>
        /// Compiled once and shared by all instances; only the IP pattern is anchored at both ends.
        /// </summary>
        private static readonly Regex _HiSlipRegex = new Regex(@"hislip[A-Za-z0-9]{1,10}$");
        private static readonly Regex _LanIPRegex = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        private static readonly Regex _VXIRegex = new Regex(@"inst[A-Za-z0-9]{1,10}$");
        private string _gpibID;
        public string GpibID
        {
            get
            {
                // Null or empty reads back as "GPIB0", the interface name passed as the last
                // argument when the GPIB address is built.
                if (string.IsNullOrEmpty(_gpibID))
                {
                    _gpibID = "GPIB0";
                }
                return _gpibID;
            }
            set { SetProperty(ref _gpibID, value); }
        }
        /// <summary>
        /// No default: while it is null, both commands stop in the GPIB branch with the GPIB alert
        /// before any address is built.
        /// </summary>
        private string _gpibPriAddr;
        public string GpibPriAddr
        {
            get { return _gpibPriAddr; }
            // HasPrimaryAddress has no setter of its own, so its change is raised from the primary
            // address setter.
            set { SetProperty(ref _gpibPriAddr, value); RaisePropertyChanged("HasPrimaryAddress"); }
        }
        private string _gpibSecAddr;
        public string GpibSecAddr
        {
            get
            {
                // The text "(NONE)" means no secondary address; both commands compare against it
                // and pass an empty secondary address in that case, and an empty value also reads
                // back as "(NONE)".
                if (string.IsNullOrEmpty(_gpibSecAddr))
                {
                    _gpibSecAddr = "(NONE)";
                }
                return _gpibSecAddr;
            }
            set { SetProperty(ref _gpibSecAddr, value); }
        }
        public bool HasPrimaryAddress
        {
            // True once the primary address is neither null nor empty.
            get { return !string.IsNullOrEmpty(_gpibPriAddr); }
        }
        /// <summary>
        /// The command-parameter entry the confirm command matched to the connected model, replaced
        /// by an option-refined entry when one matches; it is null when the model was not found.
        /// </summary>
        private InstrumentCommandParam _connectedInstrumentCommandParam;
        public InstrumentCommandParam ConnectedInstrumentCommandParam
        {
            get { return _connectedInstrumentCommandParam; }
            set { SetProperty(ref _connectedInstrumentCommandParam, value); }
        }

        #endregion 


        /// <summary>
        /// Only the dialog service is injected; the JSON tool and the language texts come from
        /// their singletons.
        /// </summary>
        public AddInstrumentsViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        #region IDialogAware
        public string Title => "";

        /// <summary>
        /// Raised only by the confirm command on success (OK with model data) and by the cancel
        /// command (Cancel); alerts and failures leave the dialog open.
        /// </summary>
        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        /// <summary>
        /// Opening parameters are ignored, so every field starts from its defaults.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {

        }
        #endregion 

        #region validate data
        /// <summary>
        /// Created on first access with a callback that raises ErrorsChanged for the affected
        /// property name; the setter swaps the container without raising anything.
        /// </summary>
        private ErrorsContainer<string> _errorsContainer;
        public ErrorsContainer<string> ErrorsContainer
        {
            get
            {
                return _errorsContainer ?? (_errorsContainer = new ErrorsContainer<string>(propName => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName))));
            }
            set
            {
                _errorsContainer = value;
            }
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Reads the field rather than the property, so asking never creates the container; it is
        /// false until some check has run.
        /// </summary>
        public bool HasErrors => _errorsContainer != null && _errorsContainer.HasErrors;

        /// <summary>
        /// Goes through the property and may create the container; a property with no recorded
        /// errors yields an empty sequence.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return ErrorsContainer.GetErrors(propertyName);
        }
        /// <summary>
        /// Tests LanIP against the regex directly instead of reading ErrorsContainer, so a null or
        /// malformed IP is refined out even if no error was recorded; the VXI, HiSlip and port
        /// fields are not consulted.
        /// </summary>
        private bool IsAddLanSureViable()
        {
            if (string.IsNullOrEmpty(LanIP) || !_LanIPRegex.IsMatch(LanIP))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Commands

        private DelegateCommand _addInstrumentSureCommand;
        /// <summary>
        /// Created on first use and reused; without a CanExecute delegate the command is always
        /// enabled, so all checks happen inside the handler.
        /// </summary>
        public DelegateCommand AddInstrumentSureCommand => _addInstrumentSureCommand ?? (_addInstrumentSureCommand = new DelegateCommand(ExecuteAddInstrumentSureCommand));

        /// <summary>
        /// Runs the whole add flow synchronously: check the selected tab's fields, build the VISA
        /// address, open a session, identify the model, match it to the command-parameter list,
        /// record it and close with OK. A failed check shows an alert and returns; an exception
        /// anywhere shows the "Unconnected_Msg" alert and is logged.
        /// </summary>
        private void ExecuteAddInstrumentSureCommand()
        {
            try
            {
                InstrumentParam AddInstrumentParam;
                switch (SelectedTabItemIndex)
                {
                    case "0":
                    // The IP is checked before any address is built, so a rejected IP leaves
                    // VisaAddr unchanged.
                    if (!IsAddLanSureViable())
                        {
                            AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                            { Title = LANDiaTitle, AlertMsg = IpError };
                            IDialogParameters param = new DialogParameters();
                            param.Add("viewModel", alertDialogViewModel);
                            _dialogService.ShowDialog("AlertDialog", param, null);
                            return;
                        }
                        // The device name or port text goes in as typed; the Check methods only
                        // record errors for display and do not stop this step.
                        if (IsVXI)
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIP(LanIP, VXI, LanTCPIP);
                        else if (IsHiSlip)
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIPHiSlip(LanIP, HiSlip, LanTCPIP);
                        else
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket(LanIP, Socket, LanTCPIP);
                        // This object only carries the address to DoOpen and to the result
                        // parameters; the entry saved to disk is built separately below.
                        AddInstrumentParam = new InstrumentParam();
                        AddInstrumentParam.VisaAddress = VisaAddr;
                        client = new VisaDeviceManager();
                        client.DoOpen(AddInstrumentParam.VisaAddress);
                        // When the session does not report a connection, the branch ends with no
                        // alert and the dialog stays open.
                        if (client.IsConnected)
                        {
                            List<string> idnList = new List<string>(client.QueryIdn().Split(','));
                            // The *IDN? reply is split on commas and the second field is taken as
                            // the model. A reply with fewer than two fields throws here, and the
                            // catch below closes the session and reports a failed connection.
                            string model = idnList[1];
                            //获取支持命令的文件
                            List<InstrumentCommandParam> instrumentCommandParams = new List<InstrumentCommandParam>();
                            //从程序集获取默认文件
                            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UltraStation.InstrumentInfos.config.json");
                            // The embedded copy is used whenever it is present and non-empty;
                            // otherwise the file beside the executable is read, and if that is
                            // missing too the list stays empty, so the model is reported as
                            // unsupported.
                            if (stream != null && stream.Length > 0)
                            {
                                instrumentCommandParams = _jsonTool.ReadJsonStreamToArrays<InstrumentCommandParam>(stream);
                            }
                            //默认程序集文件没有，才从当前文件夹读取文件
                            else
                            {
                                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _instrumentInfoPath);
                                if (File.Exists(configPath)) instrumentCommandParams = _jsonTool.ReadJsonStringToArrays<InstrumentCommandParam>(configPath);
                            }
                            // Find returns the first entry whose Model equals the IDN field
                            // exactly, with no trimming or case folding; null sends the flow to
                            // the unsupported alert.
                            ConnectedInstrumentCommandParam = instrumentCommandParams.Find((InstrumentCommandParam Instrument) =>
                            {
                                return Instrument.Model == model;
                            });
                            if (ConnectedInstrumentCommandParam != null)
                            {
                                // An entry with Option "1" and a non-empty OptionQuery is refined:
                                // the instrument is sent that query and the reply is tested
                                // against the OptionResponse pattern of every entry with the same
                                // model, the first match included.
                                if (ConnectedInstrumentCommandParam.Option == "1" && !string.IsNullOrEmpty(ConnectedInstrumentCommandParam.OptionQuery))
                                {
                                    var sameModelParams = instrumentCommandParams.Where((InstrumentCommandParam Instrument) =>
                                    {
                                        return Instrument.Model == model;
                                    }).ToList();
                                    string response = client.Query(ConnectedInstrumentCommandParam.OptionQuery, true);
                                    // The first same-model entry whose pattern matches anywhere in
                                    // the reply is taken, and with no match the original Find
                                    // result stays; Regex.IsMatch throws on a null pattern, which
                                    // would end in the catch block.
                                    var optionMatch = sameModelParams.Find((InstrumentCommandParam Instrument) =>
                                    {
                                        return (Regex.IsMatch(response, Instrument.OptionResponse));
                                    });
                                    if (optionMatch != null)
                                    {
                                        ConnectedInstrumentCommandParam = optionMatch;
                                    }
                                }

                                // The session is closed here, before the added-instruments file is
                                // read or written.
                                client.DoClose();

                                string addedInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _addedinstrumentInfoPath);
                                // The whole list is read, checked and rewritten; an address
                                // already present is neither added again nor moved.
                                var addedInstruments = _jsonTool.ReadJsonStringToArrays<InstrumentParam>(addedInfoPath);
                                if (addedInstruments.Find((InstrumentParam s) => s.VisaAddress == VisaAddr)==null)
                                {
                                    InstrumentParam instrument = new InstrumentParam() { ID = Guid.NewGuid().ToString(), IpAddress = LanIP, Model = model, ModelName = ConnectedInstrumentCommandParam.ModelName, VisaAddress = VisaAddr };
                                    // New entries go to index 0, so the file lists the latest
                                    // instrument first: with [A, B] on disk, adding C writes [C,
                                    // A, B].
                                    addedInstruments.Insert(0, instrument);
                                    _jsonTool.WriteJson(addedInfoPath, addedInstruments);
                                }
                                // The caller gets the raw IDN model, the ModelName of the chosen
                                // entry (option-refined when that applied) and the address, under
                                // the keys "model", "modelName" and "visa".
                                IDialogParameters param = new DialogParameters();
                                param.Add("model", model);
                                param.Add("modelName", ConnectedInstrumentCommandParam.ModelName);
                                param.Add("visa", AddInstrumentParam.VisaAddress);
                                RequestClose?.Invoke(new DialogResult(ButtonResult.OK, param));
                            }
                            else
                            {
                                //指定UI线程执行,case1
                                Application.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        // Dispatcher.Invoke runs this on the UI thread and waits
                                        // for it, and ShowDialog is modal, so the session is
                                        // closed only after the alert is dismissed; VisaAddr is
                                        // format argument 0 of the localized text.
                                        string hintstr = LanguageService.GetInstance().GetLanguageString("Unsupport_Msg", "");
                                        AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                        { Title = LANDiaTitle, AlertMsg = string.Format(hintstr, VisaAddr) };
                                        IDialogParameters param = new DialogParameters();
                                        param.Add("viewModel", alertDialogViewModel);
                                        _dialogService.ShowDialog("AlertDialog", param, null);
                                        // This return only leaves the lambda; the method goes on
                                        // to close the session.
                                        return;
                                    }
                                ));
                                client.DoClose();
                            }
                        }
                        break;
                    // The GPIB branch follows the LAN flow, with the address built from the
                    // interface name, the primary address and an optional secondary address.
                    case "1":
                        // GPIB
                        if (GpibPriAddr == null)
                        {
                            //显示弹窗
                            AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                            { Title = GPIBDiaTitle, AlertMsg = GPIBError };
                            IDialogParameters param = new DialogParameters();
                            param.Add("viewModel", alertDialogViewModel);
                            _dialogService.ShowDialog("AlertDialog", param, null);
                            return;
                        }
                        // With the defaults "GPIB0" and "(NONE)" and a primary address of "5", the
                        // call receives "5", an empty secondary address and "GPIB0".
                        if (GpibSecAddr == "(NONE)")
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaGPIB(GpibPriAddr, "", GpibID);
                        else
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaGPIB(GpibPriAddr, GpibSecAddr, GpibID);
                        var AddInstrumentParamGpib = new InstrumentParam();
                        AddInstrumentParamGpib.VisaAddress = VisaAddr;
                        client = new VisaDeviceManager();
                        client.DoOpen(AddInstrumentParamGpib.VisaAddress);
                        if (client.IsConnected)
                        {
                            // Same IDN handling as the LAN branch: a reply with fewer than two
                            // comma fields throws and ends in the catch.
                            List<string> idnList = new List<string>(client.QueryIdn().Split(','));
                            string modelgpib = idnList[1];
                            //获取支持命令的文件
                            List<InstrumentCommandParam> instrumentCommandParams = new List<InstrumentCommandParam>();
                            //从程序集获取默认文件
                            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UltraStation.InstrumentInfos.config.json");
                            if (stream != null && stream.Length > 0)
                            {
                                instrumentCommandParams = _jsonTool.ReadJsonStreamToArrays<InstrumentCommandParam>(stream);
                            }
                            //默认程序集文件没有，才从当前文件夹读取文件
                            else
                            {
                                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _instrumentInfoPath);
                                if (File.Exists(configPath)) instrumentCommandParams = _jsonTool.ReadJsonStringToArrays<InstrumentCommandParam>(configPath);
                            }
                            ConnectedInstrumentCommandParam = instrumentCommandParams.Find((InstrumentCommandParam Instrument) =>
                            {
                                return Instrument.Model == modelgpib;
                            });
                            if (ConnectedInstrumentCommandParam != null)
                            {
                                if (ConnectedInstrumentCommandParam.Option == "1" && !string.IsNullOrEmpty(ConnectedInstrumentCommandParam.OptionQuery))
                                {
                                    var sameModelParams = instrumentCommandParams.Where((InstrumentCommandParam Instrument) =>
                                    {
                                        return Instrument.Model == modelgpib;
                                    }).ToList();
                                    string response = client.Query(ConnectedInstrumentCommandParam.OptionQuery, true);
                                    var optionMatch = sameModelParams.Find((InstrumentCommandParam Instrument) =>
                                    {
                                        return (Regex.IsMatch(response, Instrument.OptionResponse));
                                    });
                                    if (optionMatch != null)
                                    {
                                        ConnectedInstrumentCommandParam = optionMatch;
                                    }
                                }
                                client.DoClose();
                                string addedInfoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _addedinstrumentInfoPath);
                                var addedInstruments = _jsonTool.ReadJsonStringToArrays<InstrumentParam>(addedInfoPath);
                                if (addedInstruments.Find((InstrumentParam s) => s.VisaAddress == VisaAddr)==null)
                                {
                                    // For GPIB entries the IpAddress field holds the interface
                                    // name from GpibID rather than an IP.
                                    InstrumentParam instrument = new InstrumentParam() { ID = Guid.NewGuid().ToString(), IpAddress = GpibID, Model = modelgpib, ModelName = ConnectedInstrumentCommandParam.ModelName, VisaAddress = VisaAddr };
                                    addedInstruments.Insert(0, instrument);
                                    _jsonTool.WriteJson(addedInfoPath, addedInstruments);
                                }
                                // Only "model" and "visa" are passed here; GPIB results carry no
                                // "modelName" key.
                                IDialogParameters param = new DialogParameters();
                                param.Add("model", modelgpib);
                                param.Add("visa", AddInstrumentParamGpib.VisaAddress);
                                RequestClose?.Invoke(new DialogResult(ButtonResult.OK, param));
                            }
                            else
                            {
                                //指定UI线程执行,case2
                                Application.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        string hintstr = LanguageService.GetInstance().GetLanguageString("Unsupport_Msg", "");
                                        AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                        { Title = GPIBDiaTitle, AlertMsg = string.Format(hintstr, VisaAddr) };
                                        IDialogParameters param = new DialogParameters();
                                        param.Add("viewModel", alertDialogViewModel);
                                        _dialogService.ShowDialog("AlertDialog", param, null);
                                        return;
                                    }
                                ));
                                client.DoClose();
                            }
                        }
                        break;
                }
                    
            }
            catch (Exception ex)
            {
                // client may hold this attempt's session, one left from an earlier run, or be null
                // if no command has created one yet.
                client?.Close();
                // The alert title follows the selected tab, and the message shows VisaAddr, which
                // is this attempt's address only if the exception came after it was built.
                switch (SelectedTabItemIndex)
                {
                    case "0":
                        //指定UI线程执行,case3
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                string hintstr = LanguageService.GetInstance().GetLanguageString("Unconnected_Msg", "");
                                AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                { Title = LANDiaTitle, AlertMsg = string.Format(hintstr, VisaAddr) };
                                IDialogParameters param = new DialogParameters();
                                param.Add("viewModel", alertDialogViewModel);
                                _dialogService.ShowDialog("AlertDialog", param, null);
                            }
                        ));
                        break;
                    case "1":
                        //指定UI线程执行,case4
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                string hintstr = LanguageService.GetInstance().GetLanguageString("Unconnected_Msg", "");
                                AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                { Title = GPIBDiaTitle, AlertMsg = string.Format(hintstr, VisaAddr) };
                                IDialogParameters param = new DialogParameters();
                                param.Add("viewModel", alertDialogViewModel);
                                _dialogService.ShowDialog("AlertDialog", param, null);
                            }
                        ));
                        break;
                }
                // Logged after the alert is dismissed, since Dispatcher.Invoke and the modal
                // dialog block until then.
                _logger.Error(ex, "ExecuteAddInstrumentSureCommand Exception: " + ex.Message);
            }
        }

        private DelegateCommand _addInstrumentVerifyCommand;
        /// <summary>
        /// Created on first use and reused; always enabled, with the field checks made inside the
        /// handler.
        /// </summary>
        public DelegateCommand AddInstrumentVerifyCommand => _addInstrumentVerifyCommand ?? (_addInstrumentVerifyCommand = new DelegateCommand(ExecuteAddInstrumentVerifyCommand));

        /// <summary>
        /// Tests whether a session opens at the address the current fields describe, then closes
        /// it; nothing is saved and the dialog stays open. The address is built as in the confirm
        /// command, so both give the same VisaAddr for the same fields.
        /// </summary>
        private void ExecuteAddInstrumentVerifyCommand()
        {
            try
            {
                switch (SelectedTabItemIndex)
                {
                    case "0":
                        //验证正则是否匹配
                        if (!IsAddLanSureViable())
                        {
                            AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                            { Title = LANDiaTitle, AlertMsg = IpError };

                            IDialogParameters param = new DialogParameters();

                            param.Add("viewModel", alertDialogViewModel);
                            _dialogService.ShowDialog("AlertDialog", param, null);
                            return;
                        }
                        if (IsVXI)
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIP(LanIP, VXI, LanTCPIP);
                        else if (IsHiSlip)
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIPHiSlip(LanIP, HiSlip, LanTCPIP);
                        else
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket(LanIP, Socket, LanTCPIP);
                        InstrumentParam instrumentParam = new InstrumentParam();
                        instrumentParam.VisaAddress = VisaAddr;
                        client = new VisaDeviceManager();
                        client.DoOpen(instrumentParam.VisaAddress);
                        // Only success raises an alert here; a session that opens without
                        // reporting a connection produces no message.
                        if (client.IsConnected)
                        {
                            //指定UI线程执行
                            Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    // The address is formatted from instrumentParam, which holds
                                    // the same value as VisaAddr at this point.
                                    string hintMsg = LanguageService.GetInstance().GetLanguageString("Connected_Msg", "");
                                    AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                    { Title = LANDiaTitle, AlertMsg = string.Format(hintMsg, instrumentParam.VisaAddress) };
                                    IDialogParameters param = new DialogParameters();
                                    param.Add("viewModel", alertDialogViewModel);
                                    _dialogService.ShowDialog("AlertDialog", param, null);
                                }
                            ));
                        }
                        // Closed whether or not the connection test succeeded.
                        client.DoClose();
                        break;
                    case "1":
                        // A primary address that was never set stops the GPIB test with the GPIB
                        // alert before any address is built.
                        if (GpibPriAddr == null)
                        {
                            //显示弹窗
                            AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                            { Title = GPIBDiaTitle, AlertMsg = GPIBError };
                            IDialogParameters param = new DialogParameters();
                            param.Add("viewModel", alertDialogViewModel);
                            _dialogService.ShowDialog("AlertDialog", param, null);
                            return;
                        }
                        if (GpibSecAddr == "(NONE)")
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaGPIB(GpibPriAddr, "", GpibID);
                        else
                            VisaAddr = VisaDeviceDiscovery.GetVisaAddressViaGPIB(GpibPriAddr, GpibSecAddr, GpibID);
                        var instrumentParamGpib = new InstrumentParam();
                        instrumentParamGpib.VisaAddress = VisaAddr;
                        client = new VisaDeviceManager();
                        client.DoOpen(instrumentParamGpib.VisaAddress);
                        // As in the LAN case, only a reported connection leads to an alert.
                        if (client.IsConnected)
                        {
                            //指定UI线程执行
                            Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    string hintMsg = LanguageService.GetInstance().GetLanguageString("Connected_Msg", "");
                                    AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                    { Title = GPIBDiaTitle, AlertMsg = string.Format(hintMsg, instrumentParamGpib.VisaAddress) };
                                    IDialogParameters param = new DialogParameters();
                                    param.Add("viewModel", alertDialogViewModel);
                                    _dialogService.ShowDialog("AlertDialog", param, null);
                                }
                            ));
                        }
                        client.DoClose();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Shows the same localized "Unconnected_Msg" alert as the confirm command, titled
                // for the selected tab, with VisaAddr as format argument 0.
                switch (SelectedTabItemIndex)
                {
                    case "0":
                        //指定UI线程执行
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                string hintMsg = LanguageService.GetInstance().GetLanguageString("Unconnected_Msg", "");
                                AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                { Title = LANDiaTitle, AlertMsg = string.Format(hintMsg, VisaAddr) };
                                IDialogParameters param = new DialogParameters();
                                param.Add("viewModel", alertDialogViewModel);
                                _dialogService.ShowDialog("AlertDialog", param, null);
                            }
                        ));
                        break;
                    case "1":
                        //指定UI线程执行
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                string hintMsg = LanguageService.GetInstance().GetLanguageString("Unconnected_Msg", "");
                                AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel
                                { Title = GPIBDiaTitle, AlertMsg = string.Format(hintMsg, VisaAddr) };
                                IDialogParameters param = new DialogParameters();
                                param.Add("viewModel", alertDialogViewModel);
                                _dialogService.ShowDialog("AlertDialog", param, null);
                            }
                        ));
                        break;
                }
                // Logged once the modal alert has been dismissed.
                _logger.Error(ex, "ExecuteAddInstrumentVerifyCommand Exception: " + ex.Message);
            }
        }

        private DelegateCommand _addInstrumentCancelCommand;
        public DelegateCommand AddInstrumentCancelCommand => _addInstrumentCancelCommand ?? (_addInstrumentCancelCommand = new DelegateCommand(ExecuteAddInstrumentCancelCommand));

        void ExecuteAddInstrumentCancelCommand()
        {
            // Closes with Cancel and no parameters; nothing entered here is saved.
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        #endregion
    }
}
