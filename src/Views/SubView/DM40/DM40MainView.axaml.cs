/*
 * Shows a DM40 multimeter's live reading as a running waveform and turns button presses into
 * device commands. The constructor takes the command manager and its parameters from the DevModel
 * and hands them to the view model and to the voltage, current, resistance and set-name subviews.
 * OnLoaded builds the waveform once, starts a loop that redraws it every 100 ms on the UI thread,
 * and hooks the command manager's events. OnUnloaded stops that loop and detaches the handlers
 * that were added with +=. Incoming readings are appended to the waveform, while unit, decimal and
 * gear changes rescale it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.ViewModels;
using TELTAFEN.ObdeZo.Waveform;
using System.Drawing;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAUtils;

namespace TELTAFEN
{
    public partial class DM40MainView : UserControl
    {
        /// <summary>
        /// Used by OnEnterAction to disconnect or reconnect this device by its connection index,
        /// name and UUID.
        /// </summary>
        public ManageCMDBLEDev cmdbledev { get; set; }
        private MainViewModel_DM40 viewModel;
        private DevModel devModel;
        private ManageCMD_DM40 manageCMD;
        private ParametersDM40 parameters;
        /// <summary>
        /// Taken from the belmeza_wave control in InitWave and null until the first OnLoaded, which
        /// is why RecData and OnUnitChange use ?. on it.
        /// </summary>
        private WaveformUIModel model;
        /// <summary>
        /// Result of the last awaited command; only the reconnect case in OnEnterAction reads it.
        /// </summary>
        private APPState state;
        public DM40MainView(DevModel devModel, ManageCMDBLEDev cmdbledev)
        {
            InitializeComponent();

            this.cmdbledev = cmdbledev;

            viewModel = new MainViewModel_DM40();
            this.DataContext = viewModel;

            this.devModel = devModel;
            // The cast needs a DM40 command manager; any other ManageDevCMD type throws
            // InvalidCastException here.
            this.manageCMD = (ManageCMD_DM40)this.devModel.ManageDevCMD;
            this.parameters = manageCMD.Parameters;
            this.viewModel.ParametersDM40 = parameters;

            // Each popup subview gets the same command manager and the parameters read from it
            // above.
            subview_voltage.manageCMD = manageCMD;
            subview_voltage.parameters = parameters;
            subview_current.manageCMD = manageCMD;
            subview_current.parameters = parameters;
            subview_resistance.manageCMD = manageCMD;
            subview_resistance.parameters = parameters;
            subview_setname.manageCMD = manageCMD;
            subview_setname.parameters = parameters;
        }

        /// <summary>
        /// Runs only on the first OnLoaded. It adds one trace, initialises and starts the model,
        /// then syncs viewModel.IsRun from the model's status.
        /// </summary>
        void InitWave()
        {
            model = belmeza_wave.model;
            model.IsShowStatisticsInfo = true;
            model.IsShowLastValues = false;
            // A single orange trace in the unit of the current main value; RecData's one-element
            // lists fill this line.
            model.LineModels.Add(new LineModel("test1", parameters.GetUnit(parameters.MainValueUnit), Color.FromArgb(255, 141, 26), 1));
            model.InitTime();
            model.InitDM40();
            model.Start();

            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
        }

        /// <summary>
        /// Loop condition of the refresh task. OnUnloaded clears it, so the loop ends after at most
        /// one more pass. OnLoaded sets it again before starting a new task.
        /// </summary>
        bool _waveRefreshFlag = true;
        void StartWaveRefreshThread()
        {
            // Background loop: every 100 ms it posts a waveform redraw and a view model refresh to
            // the UI thread, since Avalonia controls may only be touched there.
            _ = Task.Run(async () =>
            {
                while (_waveRefreshFlag)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        this.belmeza_wave?.InvalidateVisual();

                        viewModel.RefreshUI();
                    });
                    await Task.Delay(100);
                }
            });
        }
        protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // The model is built only once, so unloading and loading again keep the recorded
            // points and settings.
            if (model == null) this.InitWave();
            _waveRefreshFlag = true;
            this.StartWaveRefreshThread();

            // RecData, DisHeart and ConHeart are added with +=, so OnUnloaded must remove them, or
            // a reload would attach them twice. The three unit callbacks are plain assignments,
            // which replace any earlier handler.
            manageCMD.RecData += RecData;
            manageCMD.MainUnitFlagChange = OnUnitChange;
            manageCMD.DecLenChange = OnUnitChange;
            manageCMD.GearChange = OnUnitChange;
            manageCMD.DisHeart += OnDisHeart;
            manageCMD.ConHeart += OnConHeart;
            subview_tip.EnterAction += OnEnterAction;
        }
        protected override void OnUnloaded(Avalonia.Interactivity.RoutedEventArgs e)
        {
            base.OnUnloaded(e);
            _waveRefreshFlag = false;
            manageCMD.RecData -= RecData;
            manageCMD.DisHeart -= OnDisHeart;
            manageCMD.ConHeart -= OnConHeart;
            subview_tip.EnterAction -= OnEnterAction;
        }

        /// <summary>
        /// Asks for confirmation first. The 1 or 2 passed to Show matches the cases OnEnterAction
        /// handles on subview_tip.EventIndex: 1 disconnects, 2 reconnects.
        /// </summary>
        private void OnDisBle(object sender, PointerPressedEventArgs e)
        {
            if (parameters.bleConn)
            {
                subview_tip.Show("提示", "确定断开设备？", 1);
            }
            else
            {
                subview_tip.Show("提示", "确定连接设备？", 2);
            }
        }

        /// <summary>
        /// Opens the range popup for the current gear; for any other gear value, such as
        /// capacitance or diode, the click does nothing.
        /// </summary>
        private void GearStr_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            switch (parameters.GearValue)
            {
                case ParametersDM40.AppGear.GearVol:
                    subview_voltage.IsVisible = true;
                    break;
                case ParametersDM40.AppGear.GearCurr:
                    subview_current.IsVisible = true;
                    break;
                case ParametersDM40.AppGear.GearRes:
                    subview_resistance.IsVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Index layout: 0 HOLD, 1 and 2 set and reset the recorded value, 3 toggles REL, and 4 to
        /// 9 select the voltage, current, resistance, capacitance, diode and FT gears. Each sending
        /// case first updates parameters, then awaits the command.
        /// </summary>
        private async void BtnDataItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button b && b.DataContext is DM40BtnUIDataItem item)
            {
                switch (item.Index)
                {
                    case 0:
                        parameters.SetHOLD();
                        state = await manageCMD.SetHOLD();
                        break;
                    case 1:
                        viewModel.SetRecordVal();
                        break;
                    case 2:
                        viewModel.ResetRecordVal();
                        break;
                    case 3:
                        // Rel 0x00 becomes 0x01 and any other value becomes 0x00, before SetRel is
                        // sent.
                        parameters.SetRel(Convert.ToByte(parameters.Rel == 0x00 ? 0x01 : 0x00));
                        state = await manageCMD.SetRel();
                        break;
                    case 4:
                        // SetGear is given no gear, so each gear case updates parameters before
                        // awaiting it.
                        parameters.SetGearVoltage();
                        state = await manageCMD.SetGear();
                        break;
                    case 5:
                        parameters.SetGearCurrent();
                        state = await manageCMD.SetGear();
                        break;
                    case 6:
                        parameters.SetGearResistance();
                        state = await manageCMD.SetGear();
                        break;
                    case 7:
                        parameters.SetGearCapacitance();
                        state = await manageCMD.SetGear();
                        break;
                    case 8:
                        parameters.SetGearDiode();
                        state = await manageCMD.SetGear();
                        break;
                    case 9:
                        parameters.SetGearFT();
                        state = await manageCMD.SetGear();
                        break;
                }
            }
        }

        /// <summary>
        /// Waveform controls: 0 toggles run and stop, 1 opens the name subview, 2 saves the
        /// recorded lines and 3 clears and stops. After each start or stop, IsRun is resynced from
        /// model.Workstatus.
        /// </summary>
        private void BtnDownDataItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button b && b.DataContext is DM40BtnUIDataItem item)
            {
                switch (item.Index)
                {
                    case 0:
                        if (model.Workstatus != WorkStatus.Run)
                        {
                            model.Start();
                        }
                        else
                        {
                            model.Stop();
                        }
                        viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                        break;
                    case 1:
                        subview_setname.IsVisible = true;
                        break;
                    case 2:
                        SaveFile();
                        break;
                    case 3:
                        // Clear followed by Stop leaves an empty, stopped trace; index 0 starts
                        // recording again.
                        model.Clear();
                        model.Stop();
                        viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                        break;
                }
            }
        }

        /// <summary>
        /// Called by manageCMD for each reading. The one-element list feeds the single line added
        /// in InitWave, and nothing happens before InitWave has run.
        /// </summary>
        void RecData(float data)
        {
            model?.AddPointOfTime(new List<float> { data });
        }

        /// <summary>
        /// Shared by the unit, decimal and gear callbacks. It resets the trace unit, then the
        /// layout, using a scale of 1 divided by GetPow of MainValuePower together with the
        /// matching number format.
        /// </summary>
        void OnUnitChange()
        {
            model?.SetUnit(parameters.GetUnit(parameters.MainValueUnit), parameters.MainValueUnit);
            model?.SetLayout((float)(1 / parameters.GetPow(parameters.MainValuePower)), parameters.GetStrFormat(parameters.MainValuePower));
        }

        /// <summary>
        /// Leaves the disconnected notice up; OnConHeart replaces it and hides it after one second.
        /// </summary>
        async Task OnDisHeart()
        {
            subview_tipinfo.Show("设备已经断开");
        }
        async Task OnConHeart()
        {
            subview_tipinfo.Show("蓝牙连接正常");
            await Task.Delay(1000);
            subview_tipinfo.Hide();
        }
        /// <summary>
        /// Case 1 stores the disconnect result without checking it. Case 2 returns on failure
        /// before hiding subview_tip, so the prompt stays open. Only a successful reconnect hides
        /// it.
        /// </summary>
        async Task OnEnterAction()
        {
            switch (subview_tip.EventIndex)
            {
                case 1:
                    state = await cmdbledev.DisBle(devModel.DevConnIndex, devModel.Uuid);
                    break;
                case 2:
                    subview_tipinfo.Show("连接设备中...");
                    state = await cmdbledev.ResConnBle(devModel.DevConnIndex, devModel.Name, devModel.Uuid);
                    if (state != APPState.APPState_OK)
                    {
                        subview_tipinfo.ShowErr("连接设备失败,请重试");
                        return;
                    }
                    subview_tip.IsVisible = false;
                    break;
            }
        }
        /// <summary>
        /// async void, so BtnDownDataItem_Click does not wait for it. Exceptions are caught here
        /// and shown with their full text. The success box shows the DM40 folder under
        /// AppContext.BaseDirectory, and nothing is shown when SaveData_DM40 returns false.
        /// </summary>
        private async void SaveFile()
        {
            try
            {
                if (await ManageLogData.SaveData_DM40(model.LineModels, devModel.Name, parameters.MainValuePower))
                {
                    var path = System.IO.Path.Combine(AppContext.BaseDirectory, "DM40");
                    await BELMEZAUtils.MessageBox.Show(this.GetVisualRoot() as Window, "文件保存成功,文件目录：" + path);
                }
            }
            catch (Exception e)
            {
                await BELMEZAUtils.MessageBox.Show(this.GetVisualRoot() as Window, "文件保存失败" + e.ToString());
            }
        }
    }
}
