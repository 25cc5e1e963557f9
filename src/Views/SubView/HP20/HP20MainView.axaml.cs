/*
 * Runs the screen for one HP20 device. On load it sets up a two-line waveform once and starts a
 * background loop that, about every 100 ms, asks the UI thread to redraw the chart and refresh the
 * view model. It then reads the thermostat and reflow settings from the device and subscribes to
 * the command manager's data and heartbeat events; unloading stops the loop and removes those
 * handlers. Incoming samples are added to the waveform over time, buttons pick presets, run or
 * clear recording, open settings or save logs, and a confirmation popup leads to a Bluetooth
 * disconnect or reconnect.
 */
using TELTAFEN.APPConstUtils;
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.BELMEZAProtocol.HP20;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ViewModels;
using DorleDor.BELMEZAProtocol.HP20;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using Avalonia.Input;
using Avalonia.Media;

namespace TELTAFEN
{
    public partial class HP20MainView : UserControl
    {
        MainViewModel_HP20 viewModel;
        DevModel devModel;
        ManageCMD_HP20 manageCMD;
        ParametersHP20 parameters;
        WaveformUIModel? model;
        APPState state;

        public ManageCMDBLEDev cmdbledev { get; set; }
        /// <summary>
        /// Shared between the UI thread and the refresh task: clearing it on unload ends the loop
        /// after its current delay, and setting it again on load lets a new loop run.
        /// </summary>
        private bool _waveRefreshFlag = true;
        public HP20MainView(DevModel devModel, ManageCMDBLEDev cmdbledev)
        {
            InitializeComponent();
            this.cmdbledev = cmdbledev;
            viewModel = new MainViewModel_HP20();
            this.DataContext = viewModel;
            this.devModel = devModel;
            // Direct cast, so a device model whose ManageDevCMD is not a ManageCMD_HP20 makes the
            // constructor throw InvalidCastException.
            manageCMD = (ManageCMD_HP20)devModel.ManageDevCMD;
            parameters = manageCMD.Parameters;
            viewModel.Parameters = parameters;
        }
        private void InitWave()
        {
            model = belmeza_wave.model;
            model.IsShowStatisticsInfo = true;
            model.IsShowLastValues = false;
            // Line order matters: this first line (℃) receives data[0] in RecData and the second
            // line (W) receives data[1]; both print values with five decimals.
            model.LineModels.Add(new LineModel("test1", "℃", System.Drawing.Color.FromArgb(42, 130, 228), 1.0f) { StrFormat = "0.00000" });
            model.LineModels.Add(new LineModel("test2", "W", System.Drawing.Color.FromArgb(255, 141, 26), 1.0f) { StrFormat = "0.00000" });
            model.InitTime();
            model.InitHP20();
            model.Start();
            // IsRun mirrors the model's state after every start or stop, so the view can show
            // whether recording is running.
            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
        }
        private void StartWaveRefreshThread()
        {
            Task.Run(async () =>
            {
                while (_waveRefreshFlag)
                {
                    // Post queues the work without waiting for it, so each pass of the loop takes
                    // about 100 ms, however long the redraw itself takes.
                    Dispatcher.UIThread.Post(() =>
                    {
                        belmeza_wave?.InvalidateVisual();
                        viewModel.RefreshAllInfo();
                    });
                    await Task.Delay(100);
                }
            });
        }
        protected override async void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // The null check runs InitWave only once per view, so loading the view again reuses
            // the existing lines instead of adding duplicates.
            if (model == null) InitWave();
            _waveRefreshFlag = true;
            StartWaveRefreshThread();
            // The handlers are attached only after both reads finish, so samples or heartbeat
            // changes raised before then are not shown.
            await manageCMD.GetThermostat();
            await manageCMD.GetReflow_HP20();
            manageCMD.RecData += RecData;
            manageCMD.DisHeart += OnDisHeart;
            manageCMD.ConHeart += OnConHeart;
            subview_tip.EnterAction += OnEnterAction;
        }
        protected override void OnUnloaded(RoutedEventArgs e)
        {
            base.OnUnloaded(e);
            _waveRefreshFlag = false;
            manageCMD.RecData -= RecData;
            manageCMD.DisHeart -= OnDisHeart;
            manageCMD.ConHeart -= OnConHeart;
            subview_tip.EnterAction -= OnEnterAction;
        }

      
        private void OnDisBle(object sender, PointerPressedEventArgs e)
        {
            // The number passed to Show becomes the popup's EventIndex: 1 means disconnect and 2
            // means connect, which OnEnterAction handles.
            if(parameters.BleConn)
            {
                this.subview_tip.Show("提示", "确定断开设备？", 1);
                return;
            }
            else
            {
                this.subview_tip.Show("提示", "确定连接设备？", 2);
                return;
            }
        }
        private async void BtnDownDataItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button d && d.DataContext is HP20BtnUIDataItem item)
            {
                    // Preset buttons share presets in pairs: for example, index 4 sets PresetIndex
                    // 1 exactly as index 1 does, index 6 alone selects preset 3, and any other
                    // index does nothing. The SetPreHeat result is stored in state but not
                    // checked.
                    switch(item.Index)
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
                    }
            }
            else if (sender is Button btn)
            {
                if(btn.DataContext is BtnUIDataItem bt)
                {
                    switch(bt.Index)
                    {
                        case 0:
                        {
                                if (model.Workstatus != WorkStatus.Run)
                                    model.Start();
                                else
                                    model.Stop();
                                viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                                break;
                        }
                        case 1:
                            {
                                // The settings view gets the same instances, not copies, so its
                                // changes act directly on this screen's parameters, chart and
                                // commands.
                                subview_setview.viewModel = viewModel;
                                subview_setview.manageCMD = manageCMD;
                                subview_setview.parameters = parameters;
                                subview_setview.model = model;
                                subview_setview.Show();
                                break;
                            }
                        case 2:
                            {
                                SaveFile();
                                break;
                            }
                        case 3:
                            {
                                // The chart is cleared before it is stopped, so after this the
                                // chart is empty and recording is off.
                                model.Clear();
                                model.Stop();
                                viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                                break;
                            }    
                    }
                }
            }

        }
        private void BleName_PointerPressed(object sender, PointerPressedEventArgs e)
        {

        }
        private async void TargetTemp_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // InterfaceState decides the path: 2 refreshes the thermostat settings, 1 refreshes
            // the reflow settings, 4 opens the editor without refreshing, and any other value
            // returns with no popup. If a refresh fails, an error box is shown instead of the
            // editor.
            if(parameters.InterfaceState==2)
            {
                state = await manageCMD.GetThermostat();
                if (state != APPState.APPState_OK)
                {
                   await MessageBox.Show(this, "获取参数失败 " + state.ToString());
                   return;
                }
            }
            else if(parameters.InterfaceState == 1)
            {
                state = await manageCMD.GetReflow_HP20();
                if (state != APPState.APPState_OK)
                {
                    await MessageBox.Show(this, "获取参数失败 " + state.ToString());
                    return;
                }
            }
            else if(parameters.InterfaceState != 4)
            {
                return;
            }
            this.subview_setparam.cmd = manageCMD;
            this.subview_setparam.parameters = parameters;
            // The unit label is ℉ when TempUnit is true, otherwise ℃.
            this.subview_setparam.ShowPopup("目标温度设置", parameters.TargetTemp.ToString(), parameters.TempUnit ? "℉" : "℃");
        }
        private void RecData(List<float> data)
        {
            if (model == null)
                return;
            // Only the first two values are plotted and any extra ones are ignored; a list with
            // fewer than two entries throws ArgumentOutOfRangeException.
            List<float> vals = new List<float>() { data[0], data[1] };
            model.AddPointOfTime(vals);
        }

        async Task OnDisHeart()
        {
            // This message is never hidden here, so it stays visible until another call hides or
            // replaces it.
            this.subview_tipinfo.Show("设备已经断开");
        }
        async Task OnConHeart()
        {
            this.subview_tipinfo.Show("蓝牙连接正常");
            // The connection message disappears on its own after one second.
            await Task.Delay(1000);
            this.subview_tipinfo.Hide();
        }

        async Task OnEnterAction()
        {
            switch (this.subview_tip.EventIndex)
            {
                case 1:
                    this.state = await this.cmdbledev.DisBle(this.devModel.DevConnIndex, this.devModel.Uuid);
                    if (this.state == APPState.APPState_OK)
                    {
                        // _heartErr is set to 20 only when the disconnect returns OK.
                        this.manageCMD._heartErr = 20;
                    }
                    break;
                case 2:
                    this.subview_tipinfo.Show("连接设备中...");
                    this.state = await this.cmdbledev.ResConnBle(this.devModel.DevConnIndex, this.devModel.Name, this.devModel.Uuid);
                    if (this.state != APPState.APPState_OK)
                    {
                        this.subview_tipinfo.ShowErr("连接设备失败,请重试");
                    }
                    else
                    {
                        // The confirmation popup closes only after a successful reconnect; after a
                        // failure it stays open next to the error text.
                        this.subview_tip.IsVisible = false;
                    }
                    break;
            }
        }
        private async void SaveFile()
        {
            try
            {
                // A success message appears only when SaveData_HP20 returns true; a false result
                // gives no message at all. The folder shown is built here as the app's base
                // directory plus "HP20".
                if(await ManageLogData.SaveData_HP20(model.LineModels, devModel.Name))
                {
                    string folderPath = System.IO.Path.Combine(AppContext.BaseDirectory, "HP20");
                    await MessageBox.Show(this.GetVisualRoot() as Window, $"文件保存成功,文件目录：{folderPath}");
                }
            }
            catch(Exception ex)
            {
                // Because this method is async void, any exception from saving or from the first
                // message box is caught here and shown in full to the user.
                await MessageBox.Show(this.GetVisualRoot() as Window, "文件保存失败" + ex.ToString());
            }
        }
    }
}
