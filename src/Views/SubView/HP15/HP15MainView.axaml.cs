/*
 * Drives the HP15 device screen. The constructor shares the device's command manager and its
 * Parameters object with a new MainViewModel_HP15, so the view, the view model and the subviews
 * all read and write one parameter set. Loading builds a two-line waveform, starts a 100 ms UI
 * refresh loop and subscribes to the command manager's data and heartbeat events. Button handlers
 * send presets, start, stop or clear the chart, open settings or save the lines. Connect and
 * disconnect pass through the subview_tip confirmation, whose EventIndex picks the BLE call.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.ViewModels;
using System;
using System.Threading.Tasks;
using TELTAFEN.ObdeZo.Waveform;
using System.Drawing;
using TELTAFEN.APPConstUtils;
using System.Collections.Generic;
using TELTAFEN.BELMEZAUtils;

namespace TELTAFEN
{
    public partial class HP15MainView : UserControl
    {
        public ManageCMDBLEDev cmdbledev { get; set; }
        private MainViewModel_HP15 viewModel;
        private DevModel devModel;
        private ManageCMD_HP15 manageCMD;
        private ParametersHP15 parameters;
        private WaveformUIModel model;
        /// <summary>
        /// Holds the result of the most recent device or BLE command from any handler, and is
        /// overwritten by each later call.
        /// </summary>
        private APPState state;
        public HP15MainView(DevModel devModel, ManageCMDBLEDev cmdbledev)
        {
            InitializeComponent();

            this.cmdbledev = cmdbledev;

            viewModel = new MainViewModel_HP15();
            this.DataContext = viewModel;

            this.devModel = devModel;
            // The cast assumes the DevModel passed in carries a ManageCMD_HP15; any other
            // ManageDevCMD type throws here.
            this.manageCMD = (ManageCMD_HP15)this.devModel.ManageDevCMD;
            this.parameters = manageCMD.Parameters;
            this.viewModel.Parameters = parameters;
        }

        /// <summary>
        /// Runs once per view instance, because OnLoaded calls it only while model is still null.
        /// Reloading therefore keeps the existing lines and samples.
        /// </summary>
        void InitWave()
        {
            model = belmeza_wave.model;
            model.IsShowStatisticsInfo = true;
            model.IsShowLastValues = false;
            // Line order matters: RecData adds data[0] to the first line and data[1] to the
            // second.
            model.LineModels.Add(new LineModel("test1", "℃", Color.FromArgb(42, 130, 228), 1) { StrFormat = "0.00000" });
            model.LineModels.Add(new LineModel("test2", "W", Color.FromArgb(255, 141, 26), 1) { StrFormat = "0.00000" });
            model.InitTime();
            model.InitHP20();
            model.Start();

            // IsRun mirrors the model's status after Start, so the run/stop button state matches
            // the chart from the first frame.
            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
        }

        /// <summary>
        /// Shared between the UI thread and the refresh loop; OnUnloaded clears it and OnLoaded
        /// sets it again before starting a new loop.
        /// </summary>
        bool _waveRefreshFlag = true;
        void StartWaveRefreshThread()
        {
            // Runs on a pool thread so the delay never blocks the UI; drawing is still done on the
            // UI thread through Post.
            _ = Task.Run(async () =>
            {
                while (_waveRefreshFlag)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        this.belmeza_wave?.InvalidateVisual();

                        viewModel.RefreshAllInfo();
                    });
                    // Gives roughly ten redraws per second. After the flag is cleared, the loop
                    // exits on its next check, at most one delay later.
                    await Task.Delay(100);
                }
            });
        }
        protected override async void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // The flag is reset before the loop starts, because an earlier unload left it false.
            if (model == null) this.InitWave();
            _waveRefreshFlag = true;
            this.StartWaveRefreshThread();

            // The thermostat query is awaited before the event handlers are attached, so data that
            // arrives during this first query is not charted.
            _ = await manageCMD.GetThermostat();
            manageCMD.RecData += RecData;
            manageCMD.DisHeart += OnDisHeart;
            manageCMD.ConHeart += OnConHeart;
            subview_tip.EnterAction += OnEnterAction;
        }
        /// <summary>
        /// Detaches the same handlers that OnLoaded attached, so repeated load and unload cycles do
        /// not stack subscriptions.
        /// </summary>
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
        /// The EventIndex passed to Show (1 to disconnect, 2 to connect) is what OnEnterAction
        /// switches on once the user confirms.
        /// </summary>
        private void OnDisBle(object sender, PointerPressedEventArgs e)
        {
            if (parameters.BleConn)
            {
                subview_tip.Show("提示", "确定断开设备？", 1);
            }
            else
            {
                subview_tip.Show("提示", "确定连接设备？", 2);
            }
        }

        private async void BtnDownDataItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button a)
            {
                if (a.DataContext is HP20BtnUIDataItem uINumberDataItem)
                {
                    // Two layouts of preset buttons share indexes. For example, index 4 and index
                    // 1 both set PresetIndex to 1 before SetPreHeat sends it; index 6 is the only
                    // one that selects preset 3.
                    switch (uINumberDataItem.Index)
                    {
                        case 0:
                        case 3:
                            parameters.PresetIndex = 0;
                            state = await manageCMD.SetPreHeat();
                            break;
                        case 1:
                        case 4:
                            parameters.PresetIndex = 1;
                            state = await manageCMD.SetPreHeat();
                            break;
                        case 2:
                        case 5:
                            parameters.PresetIndex = 2;
                            state = await manageCMD.SetPreHeat();
                            break;
                        case 6:
                            parameters.PresetIndex = 3;
                            state = await manageCMD.SetPreHeat();
                            break;
                        default:
                            break;
                    }
                    // A preset button is fully handled here, so the toolbar switch below only sees
                    // BtnUIDataItem buttons.
                    return;
                }
            }
            if (sender is Button b)
            {
                if (b.DataContext is BtnUIDataItem btnUIDataItem)
                {
                    switch (btnUIDataItem.Index)
                    {
                        case 0:
                            // Index 0 toggles between Start and Stop, and IsRun is then re-read
                            // from the model's actual status.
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
                            // The settings subview receives the same instances, so its changes act
                            // directly on this view's chart and parameters.
                            subview_setview.viewModel = viewModel;
                            subview_setview.manageCMD = manageCMD;
                            subview_setview.parameters = parameters;
                            subview_setview.model = model;
                            subview_setview.Show();
                            break;
                        case 2:
                            SaveFile();
                            break;
                        case 3:
                            // Clear also stops recording, which leaves the chart empty and idle
                            // until it is started again.
                            model.Clear();
                            model.Stop();
                            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void BleName_PointerPressed(object sender, PointerPressedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the latest values from the device before the popup opens. InterfaceState 2 reads
        /// the thermostat and 1 reads reflow settings; 4 opens the popup without a read, and any
        /// other state does nothing. A failed read shows its state and does not open the popup.
        /// </summary>
        private async void TargetTemp_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (parameters.InterfaceState == 2)
            {
                state = await manageCMD.GetThermostat();
                if (state != APPState.APPState_OK)
                {
                    await BELMEZAUtils.MessageBox.Show(this, "获取参数失败 " + state.ToString());
                    return;
                }
            }
            else if (parameters.InterfaceState == 1)
            {
                state = await manageCMD.GetReflow_HP15();
                if (state != APPState.APPState_OK)
                {
                    await BELMEZAUtils.MessageBox.Show(this, "获取参数失败 " + state.ToString());
                    return;
                }
            }
            else if (parameters.InterfaceState != 4)
            {
                return;
            }

            subview_setparam.cmd = manageCMD;
            subview_setparam.parameters = parameters;
            // TempUnit selects the unit label: true shows ℉, false shows ℃.
            subview_setparam.ShowPopup("目标温度设置", parameters.TargetTemp.ToString(), parameters.TempUnit ? "℉" : "℃");
        }
        /// <summary>
        /// Raised by the command manager with one sample set. It expects at least two values and
        /// charts only the first two; samples that arrive before InitWave has run are dropped.
        /// </summary>
        void RecData(List<float> data)
        {
            if (model == null)
            {
                return;
            }

            model.AddPointOfTime(new List<float> { data[0], data[1] });
        }

        /// <summary>
        /// Leaves the disconnect notice on screen; it is hidden only when OnConHeart runs.
        /// </summary>
        async Task OnDisHeart()
        {
            subview_tipinfo.Show("设备已经断开");
        }
        /// <summary>
        /// Shows the reconnect notice for about one second and then hides it.
        /// </summary>
        async Task OnConHeart()
        {
            subview_tipinfo.Show("蓝牙连接正常");
            await Task.Delay(1000);
            subview_tipinfo.Hide();
        }
        /// <summary>
        /// Runs after the user confirms in subview_tip; EventIndex carries the choice made in
        /// OnDisBle.
        /// </summary>
        async Task OnEnterAction()
        {
            switch (subview_tip.EventIndex)
            {
                case 1:
                    state = await cmdbledev.DisBle(devModel.DevConnIndex, devModel.Uuid);
                    if (state == APPState.APPState_OK)
                    {
                        // Only a successful disconnect changes the command manager's heartbeat
                        // counter.
                        manageCMD._heartErr = 20;
                    }
                    break;
                case 2:
                    subview_tipinfo.Show("连接设备中...");
                    // Reconnects with the stored connection index, name and Uuid; on failure the
                    // confirmation stays open so the user can retry.
                    state = await cmdbledev.ResConnBle(devModel.DevConnIndex, devModel.Name, devModel.Uuid);
                    if (state != APPState.APPState_OK)
                    {
                        subview_tipinfo.ShowErr("连接设备失败,请重试");
                        return;
                    }
                    subview_tip.IsVisible = false;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Catches exceptions inside the method, because its async void callers cannot observe a
        /// failure.
        /// </summary>
        private async void SaveFile()
        {
            try
            {
                // When SaveData_HP15 returns false, no message is shown.
                if (await ManageLogData.SaveData_HP15(model.LineModels, devModel.Name))
                {
                    // The message shows the HP15 folder under the application base directory.
                    var path = System.IO.Path.Combine(AppContext.BaseDirectory, "HP15");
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
