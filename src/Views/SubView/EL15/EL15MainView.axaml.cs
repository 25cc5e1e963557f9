/*
 * Drives the EL15 device screen. It holds the device's command manager and the parameters object
 * that manager exposes, and turns pointer and button presses into mode, switch and lock commands.
 * It also plots incoming readings on a three-line waveform. Each command writes Set* fields on the
 * shared parameters object, then awaits the matching manageCMD call, and keeps the result in
 * state. On load it builds the waveform once, subscribes to the manager's data and heartbeat
 * events, and starts a loop that posts a repaint and view-model refresh to the UI thread every 100
 * ms. On unload it stops that loop and unsubscribes.
 */
using TELTAFEN.ObdeZo.Waveform;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.EL15;
using TELTAFEN.BELMEZAUtils;
using TELTAFEN.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Chrome;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace TELTAFEN
{
    public partial class EL15MainView : UserControl
    {
        // 添加ViewModel字段
        private MainViewModel_EL15 viewModel;
        /// <summary>
        /// Cast from devModel.ManageDevCMD in the device constructor. It stays null after the
        /// parameterless constructor, which is why OnLoaded and OnUnloaded return early when it is
        /// null.
        /// </summary>
        private ManageCMD_EL15 manageCMD;
        public TELTAFEN.BELMEZAProtocol.BleManage.ManageCMDBLEDev cmdbledev { get; set; }
        private DevModel devModel;
       
        /// <summary>
        /// Popup titles for work modes 0 to 3, in the order used by TextBlock_PointerPressed.
        /// </summary>
        private string c_str = "电流";
        private string v_str = "电压";
        private string r_str = "电阻";
        private string p_str = "功率";
        private string discharge_str = "放电电流";
        /// <summary>
        /// The same instance the command manager uses. It is read for live device status, written
        /// with Set* fields before each command, and handed to the popups so they edit this object.
        /// </summary>
        private ParametersEL15 parameters;

        /// <summary>
        /// Taken from the waveform control in InitWave. It is null until the first load.
        /// </summary>
        private WaveformUIModel model;
        // 波形刷新线程标志
        private bool _waveRefreshFlag = true;

        /// <summary>
        /// Result of the most recent command. Only the reconnect path inspects it.
        /// </summary>
        private APPConstUtils.APPState state;
        /// <summary>
        /// Only sets up the view model. devModel, manageCMD and parameters stay null, so the
        /// pointer and button handlers need the device constructor.
        /// </summary>
        public EL15MainView()
        {
            InitializeComponent();
            viewModel = new MainViewModel_EL15();
            DataContext = viewModel;


        }
        /// <summary>
        /// devModel.ManageDevCMD must be a ManageCMD_EL15, or the cast throws InvalidCastException.
        /// The view model gets the same parameters object so its bindings show what commands
        /// change.
        /// </summary>
        public EL15MainView(DevModel devModel, TELTAFEN.BELMEZAProtocol.BleManage.ManageCMDBLEDev cmdbledev)
        {
            InitializeComponent();
            this.cmdbledev = cmdbledev;

            // 初始化ViewModel
            viewModel = new MainViewModel_EL15();
            DataContext = viewModel; // 设置DataContext为ViewModel

            this.devModel = devModel;
            manageCMD = (ManageCMD_EL15)devModel.ManageDevCMD;
            parameters = manageCMD.Parameters;

            viewModel.Parameters = parameters;
        }
 
        /// <summary>
        /// Opens the setpoint popup only in static measurement (MeasurementMode 1). The popup first
        /// receives parameters and manageCMD so it can send the edited value. The value is rounded
        /// to 3 places and formatted "0.0##": 1.23456 shows as "1.235", 2 shows as "2.0".
        /// </summary>
        private void TextBlock_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            subview_setparam.parameters = parameters;
            subview_setparam.cmd = manageCMD;

            if (parameters.MeasurementMode == 1)
            {//静态

                // ViceValue1 holds the setpoint as raw bytes. ToSingle reads its first four bytes
                // in machine byte order.
                float du = BitConverter.ToSingle(parameters.ViceValue1);

                switch (parameters.WorkMode)
                {
                    case 0:
                        subview_setparam.ShowPopup(c_str, Math.Round(du,3).ToString("0.0##"), "A");

                        break;
                    case 1:
                        subview_setparam.ShowPopup(v_str, Math.Round(du, 3).ToString("0.0##"), "V");

                        break;
                    case 2:
                        subview_setparam.ShowPopup(r_str, Math.Round(du, 3).ToString("0.0##"), "Ω");

                        break;
                    case 3:
                        subview_setparam.ShowPopup(p_str, Math.Round(du, 3).ToString("0.0##"), "W");

                        break;
                    default:
                        break;
                }

            }

          

        }
        /// <summary>
        /// Acts only in charge/discharge measurement (mode 2) with work mode 0. It queries the
        /// device first so the popup shows a fresh BatteryDischargeCurrent. If the query fails, an
        /// error tip is shown and no popup opens.
        /// </summary>
        private async void Image_PointerPressed_1(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {//充放电，与上面冲突


            subview_setparam.parameters = parameters;
            subview_setparam.cmd = manageCMD;
            if (parameters.MeasurementMode == 2 && parameters.WorkMode == 0)
            {
                //放电电流
                APPConstUtils.APPState errorType = await manageCMD.GetDischargeCurrent();
                if (errorType != APPConstUtils.APPState.APPState_OK)
                {

                    subview_tipinfo.ShowErr("获取放电电流失败");
                    return;
                }

                subview_setparam.ShowPopup(discharge_str, Math.Round(parameters.BatteryDischargeCurrent, 3).ToString("0.0##"), "A");
  
            }

        }
        /// <summary>
        /// Chooses disconnect or reconnect from parameters.bleConn after a confirmation dialog. The
        /// disconnect result is not checked. A failed reconnect shows an error and leaves
        /// subview_tip visible; success hides it.
        /// </summary>
        private async void Image_PointerPressed_2(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            if (parameters.bleConn)
            {
                //断开蓝牙
                if (await TELTAFEN.BELMEZAUtils.MessageBox.ShowDialog("提示", "确定断开设备"))
                {
                    state = await cmdbledev.DisBle(devModel.DevConnIndex, devModel.Uuid);
                }

            }
            else
            {
                //连接蓝牙
                if (await TELTAFEN.BELMEZAUtils.MessageBox.ShowDialog("提示", "确定连接设备"))
                {
                    state = await cmdbledev.ResConnBle(devModel.DevConnIndex, devModel.Name, devModel.Uuid);
                    if (state != APPConstUtils.APPState.APPState_OK)
                    {
                        subview_tipinfo.ShowErr("连接设备失败,请重试");
                        return;
                    }
                    subview_tip.IsVisible = false;


                }
            }
        }

        /// <summary>
        /// Toggles only the screen lock. The output switch is resent unchanged and clear is 0.
        /// LockFlag 0 becomes 1, and any other value becomes 0.
        /// </summary>
        private async void Image_PointerPressed_3(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            parameters.SetSwitch = Convert.ToByte(parameters.OutSwitch);
            parameters.SetClear = 0;
            parameters.SetLockScreen = Convert.ToByte(parameters.LockFlag == 0 ? 1 : 0);
            state = await manageCMD.SetLockClear();
        }


        #region 按键
        /// <summary>
        /// Buttons come from two item types, told apart by DataContext. EL15BtnUIDataItem sends
        /// device commands and returns right after its switch, so the BtnUIDataItem check below is
        /// reached only for other contexts. BtnUIDataItem controls the waveform.
        /// </summary>
        private async void BtnDownDataItem_Click(object? sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;

            // 添加空值检查
            if (button != null)
            {
                EL15BtnUIDataItem? dataItem = button.DataContext as EL15BtnUIDataItem;
                if (dataItem != null)
                {
                    // 现在 dataItem 不是 null，可以安全地访问其属性
                    switch (dataItem.Index)
                    {
                        // Indexes 0 and 1 change the measurement mode and reset the work mode to
                        // 0. Indexes 3 to 8 keep the current measurement mode and change only the
                        // work mode.
                        case 0: //电池测量
                            parameters.SetMeasurement = 1;
                            parameters.SetWorkMode = 0;
                            state = await manageCMD.SetMode();
                            break;
                        case 1: //充放电
                            parameters.SetMeasurement = 2;
                            parameters.SetWorkMode = 0;
                            state = await manageCMD.SetMode();             
                            break;
                        case 2: //开关
                            // Inverts the output: OutSwitch 0 becomes 1, and any other value
                            // becomes 0. LockFlag passes through so the lock state is not altered.
                            parameters.SetSwitch = Convert.ToByte(parameters.OutSwitch == 0 ? 1 : 0);
                            parameters.SetClear = 0;
                            parameters.SetLockScreen = parameters.LockFlag;
                            state = await manageCMD.SetLockClear();
                            break;
                        case 3: //电流
                            parameters.SetMeasurement = parameters.MeasurementMode;
                            parameters.SetWorkMode = 0;
                            state = await manageCMD.SetMode();
                            break;
                        case 4: //电压
                            parameters.SetMeasurement = parameters.MeasurementMode ;
                            parameters.SetWorkMode = 1;
                            state = await manageCMD.SetMode();

                            break;
                        case 5: //电阻
                            parameters.SetMeasurement = parameters.MeasurementMode;
                            parameters.SetWorkMode = 2;
                            state = await manageCMD.SetMode();
                            break;
                        case 6: //功率
                            parameters.SetMeasurement =parameters.MeasurementMode;
                            parameters.SetWorkMode = 3;
                            state = await manageCMD.SetMode();
                            break;
                        // Cases 7 and 8 send the same settings as cases 3 and 4.
                        case 7:
                            parameters.SetMeasurement = parameters.MeasurementMode;
                            parameters.SetWorkMode = 0;
                            state = await manageCMD.SetMode();
                            break;
                        case 8:
                            parameters.SetMeasurement = parameters.MeasurementMode;
                            parameters.SetWorkMode = 1;
                            state = await manageCMD.SetMode();
                            break;
                    }
                    return;
                }
            }
            Button? button2 = sender as Button;

            if (button2 != null)
            {
                BtnUIDataItem? dataItem = button2.DataContext as BtnUIDataItem;
                // 现在 dataItem 不是 null，可以安全地访问其属性
                if (dataItem != null)
                {
                    switch (dataItem.Index)
                    {
                        case 0:
                            // Toggles waveform acquisition. IsRun then mirrors the resulting
                            // status for the bound button.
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
                            subview_charttype.Model = model;
                            subview_charttype.IsVisible = true;
                            break;
                        case 2:
                            SaveFile();
                      
                            break;
                        case 3:
                            // Clear followed by Stop leaves an empty, stopped chart regardless of
                            // the previous status.
                            model.Clear();
                            model.Stop();
                            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
                            break;
                    }
         
                }

            }

        }
        #endregion

        /// <summary>
        /// Loaded can fire again after an unload. The null check keeps InitWave from adding the
        /// lines twice, while the refresh flag and loop are restarted on every load. The event
        /// subscriptions here are paired with the removals in OnUnloaded, so handlers are not
        /// attached more than once.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // 初始化波形图
            if (model == null) InitWave();
            _waveRefreshFlag = true;
            StartWaveRefreshThread();
            // 原有的绑定代码
            if (manageCMD == null) return;
            manageCMD.RecData += RecData;
            manageCMD.DisHeart += OnDisHeart;
            manageCMD.ConHeart += OnConHeart;
            subview_setblename.manageCMD = manageCMD;
            subview_setblename.parameters = parameters;
        }

        /// <summary>
        /// Clearing the flag ends the refresh loop the next time it wakes from its delay.
        /// </summary>
        protected override void OnUnloaded(RoutedEventArgs e)
        {
            base.OnUnloaded(e);
            _waveRefreshFlag = false;
            if (manageCMD == null) return;
            manageCMD.RecData -= RecData;
            manageCMD.DisHeart -= OnDisHeart;
            manageCMD.ConHeart -= OnConHeart;
        }

        private void BleName_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            subview_setblename.IsVisible = true;
        }

        /// <summary>
        /// Runs on the thread pool and does no UI work itself. All drawing is posted to the UI
        /// thread. The loop exits only when _waveRefreshFlag is false at the top of an iteration.
        /// </summary>
        private void StartWaveRefreshThread()
        {
            Task.Run(async () =>
            {
                while (_waveRefreshFlag)
                {
                    // 切换到UI线程刷新
                    Dispatcher.UIThread.Post(() =>
                    {   
                        belmeza_wave?.InvalidateVisual();
                        viewModel.RefreshInfo();
                     });
                    // 波形刷新频率，和原串口频率保持一致（100ms）
                    await Task.Delay(100);
                }
            });
        }

        /// <summary>
        /// Adds three lines in the order V, A, W, which matches the value order RecData supplies.
        /// InitTime and InitEL15 run before Start, and the chart is left running, with IsRun set to
        /// match.
        /// </summary>
        private void InitWave()
        {
            model = belmeza_wave.model;
            model.IsShowStatisticsInfo = true;
            model.IsShowLastValues = false;
    
  
            var l1 = new LineModel("test1", "V", System.Drawing.Color.FromArgb(42, 130, 228), 1) { StrFormat = "0.00000" };
            model.LineModels.Add(l1);
            
            var l2 = new LineModel("test2", "A", System.Drawing.Color.FromArgb(255,141,26), 1) { StrFormat = "0.00000" };
            model.LineModels.Add(l2);
            
            var l3 = new LineModel("test3", "W", System.Drawing.Color.FromArgb(212, 48, 48), 1) { StrFormat = "0.00000" };
            model.LineModels.Add(l3);
            // 初始化视图
            model.InitTime();
            model.InitEL15();

            model.Start();

            viewModel.IsRun = model.Workstatus == WorkStatus.Run;
        }
        /// <summary>
        /// Expects at least two values. The third plotted value is their product: data 12.0 and 0.5
        /// plot 12.0, 0.5 and 6.0. AlarmInterface is copied before posting so the popup uses the
        /// value present when the data arrived. The visibility check keeps a repeated alarm from
        /// reopening an open popup.
        /// </summary>
        private void RecData(List<float> data)
        {
            if (model == null)
                return;
            model.AddPointOfTime(new List<float> { data[0], data[1], data[0] * data[1] });

            // 保存alarmIndex的当前值
            int alarmIndex = parameters.AlarmInterface;

            Dispatcher.UIThread.Post(() =>
            {
                if (alarmIndex > 0 && !subview_errinfo.IsVisible)
                {
                    subview_errinfo.manageCMD = manageCMD;
                    subview_errinfo.parameters = parameters;
                    subview_errinfo.Show(alarmIndex, "设备警告");
                }
            });
        }
        /// <summary>
        /// Heartbeat handlers only show a tip. They contain no await, so each returned Task has
        /// already completed.
        /// </summary>
        private async Task OnDisHeart()
        {
            subview_tipinfo.Show("设备已经断开");
        }
        private async Task OnConHeart()
        {
            subview_tipinfo.Show("蓝牙连接正常");
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        private async void SaveFile()
        {
            // Saves all line data under the device name. On a true result it reports the EL15
            // folder under the application base directory; on false it shows nothing. Exceptions
            // are caught and shown, so this async void method does not let them escape.
            try
            {
                if (await ManageLogData.SaveData_EL15(model.LineModels, devModel.Name))
                {

                    string filePath = System.IO.Path.Combine(AppContext.BaseDirectory, "EL15");
                    await MessageBox.Show(this.GetVisualRoot() as Window, "文件保存成功,文件目录：" + filePath);

                }
            }
            catch (Exception ex)
            {
                await MessageBox.Show(this.GetVisualRoot() as Window, "文件保存失败" + ex.ToString());
            }
        }

    }

}
