/*
 * Holds the main window's state. One command manager is created once and given to both a Bluetooth
 * device command manager and a TCP client, and the TCP client's connection events drive IsEnable.
 * LoadDevices turns each device in Devices into a view page and sizes the grid that lays the pages
 * out. GetConnDevIndex hands out free connection slots from 0 to 3 for new devices. Update details
 * are fetched over HTTP, parsed with regular expressions into version and change-note properties,
 * and announced through PropertyChanged for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TELTAFEN.BELMEZAProtocol;
using TELTAFEN.BELMEZAProtocol.BleManage;
using TELTAFEN.ATKTCP;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace TELTAFEN.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A single command manager that the constructor gives, as the same instance, to both the
        /// BLE device manager and the TCP client.
        /// </summary>
        private DorleDor.BELMEZAProtocol.ManageCMD manageCMD;
        private ManageCMDBLEDev manageBleDevCmd;
        public ManageCMDBLEDev ManageBleDevCmd => manageBleDevCmd;

        public int SelectedMenuIndex
        {
            get => _selectedMenuIndex;
            set
            {
                if (_selectedMenuIndex != value)
                {
                    _selectedMenuIndex = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedMenuIndex)));
                }
            }
        }
        private int _selectedMenuIndex;


        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
     
        /// <summary>
        /// Rebuilt from Devices by LoadDevices, which also sets GridRows and GridColumns to fit the
        /// number of pages.
        /// </summary>
        public ObservableCollection<UserControl> DevicePages { get; } = new ObservableCollection<UserControl>();
        private int _gridRows = 1;
        private int _gridColumns = 1;

        public string CurrentVersion { get; set; } = "0.0.1";
        private string neturl = "http://downloads.example/BELMEZA-Prod/BELMEZA-XTOOL/PC/Version.txt";
        private string exeurl = "http://downloads.example/BELMEZA-Prod/BELMEZA-XTOOL/PC/teltafen.exe.";

        private bool isEnable = false;
        private ObservableCollection<ScanDevModel> devModels;

        private  ObservableCollection<DevModel> devices;
        //TCP
        private ManageTCPClient tcp;
     
        /// <summary>
        /// manageCMD must be created first because both other managers take it. The connection
        /// handler is attached before Start so that changes raised once the client runs reach
        /// IsEnable.
        /// </summary>
        public MainViewModel()
        {

            manageCMD = new DorleDor.BELMEZAProtocol.ManageCMD();
            manageBleDevCmd = new ManageCMDBLEDev(manageCMD,this);


            tcp = new ManageTCPClient(manageCMD);
            
            tcp.ConnectionChanged += OnTcpConnectionChanged;
            tcp.Start();
            manageCMD.TcpClient = tcp;
            devModels = new ObservableCollection<ScanDevModel>();
            devices = new ObservableCollection<DevModel>();
        }
        private void OnTcpConnectionChanged(bool connected)
        {
            IsEnable = connected; 
        }
        public bool IsEnable
        {
            get => isEnable;
            set
            {
                // Unlike the grid properties, this setter raises PropertyChanged on every
                // assignment, even when the value has not changed.
                isEnable = value;
                OnPropertyChanged(nameof(IsEnable));
            }
        }
        public int GridRows
        {
            get => _gridRows;
            set
            {
                if (_gridRows != value)
                {
                    _gridRows = value;
                    OnPropertyChanged(nameof(GridRows));
                }

            }
        }
        public int GridColumns
        {
            get => _gridColumns;
            set
            {
                if (_gridColumns != value)
                {
                    _gridColumns = value;
                    OnPropertyChanged(nameof(GridColumns));
                }
            }
        }
        /// <summary>
        /// A device whose type is not one of the four listed gets no page, so DevicePages can hold
        /// fewer entries than Devices.
        /// </summary>
        public void LoadDevices()
        {
            DevicePages.Clear();
            foreach (var devModel in this.devices)
            {
                if (devModel.DevType == DevType.DM40)
                {
                    DevicePages.Add(new DM40MainView(devModel, this.manageBleDevCmd));
                }
                else if (devModel.DevType == DevType.HP15)
                {
                    DevicePages.Add(new HP15MainView(devModel, this.manageBleDevCmd));
                }
                else if (devModel.DevType == DevType.EL15)
                {
                    DevicePages.Add(new EL15MainView(devModel, this.manageBleDevCmd));
                }
                else if (devModel.DevType == DevType.HP20)
                {
                    DevicePages.Add(new HP20MainView(devModel, this.manageBleDevCmd));
                }
            }
            // Two pages give 2 rows by 1 column, and three or four pages give 2 by 2. Zero pages,
            // or more than four, fall back to 1 by 1.
            switch (DevicePages.Count)
            {
                case 1:
                    GridRows = 1;
                    GridColumns = 1;
                    break;
                case 2:
                    GridRows = 2;
                    GridColumns = 1;
                    break;
                case 3:
                case 4:
                    GridRows = 2;
                    GridColumns = 2;
                    break;
                default:
                    GridRows = 1;
                    GridColumns = 1;
                    break;
            }
        }

        public ObservableCollection<ScanDevModel> DevModels
        {
            get => devModels;
            set 
            { 
                devModels = value;
                OnPropertyChanged(nameof(DevModels));
            }
        }
        public ObservableCollection<DevModel> Devices
        {
            get => devices;
            set
            {
                devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }
      
        /// <summary>
        /// Returns the lowest slot from 0 to 3 that no device's DevConnIndex uses, checking every
        /// device for each slot. For example, with devices on slots 0 and 2 the result is 1.
        /// </summary>
        public byte GetConnDevIndex()
        {
            for (byte i = 0; i < 4; i++)
            {
                bool bRet = false;
                for (int j = 0; j < devices.Count; j++)
                {
                    bRet = devices[j].DevConnIndex == i;
                    if (bRet)
                        break;
                }
                if (!bRet)
                {
                    return i;
                }
            }
            // All four slots are taken, which is signalled by 0xFF.
            return 0xFF;
        }

        public ManageTCPClient TCP
        {
            get => tcp;
            set => tcp = value;
        }
    

        /// <summary>
        /// These auto-properties raise no event on their own, so LoadUpdateInfoAsync announces them
        /// after parsing.
        /// </summary>
        public string LatestVersion { get; set; }
        public string LatestUpdateInfo { get; set; }
        public string UpdateHistory { get; set; }

        // 异步公共方法
        public async Task LoadUpdateInfoAsync()
        {
            string url = neturl;

            string netVer = string.Empty;

            // The response is read as raw bytes and decoded as GB2312, not by its declared
            // charset. A failed request throws out of this method before any property changes.
            using (HttpClient httpClient = new HttpClient())
            {

                var iso = await httpClient.GetByteArrayAsync(url);
                netVer = Encoding.GetEncoding("gb2312").GetString(iso);
            }

            ParseUpdateText(netVer);

            OnPropertyChanged(nameof(UpdateHistory));
            OnPropertyChanged(nameof(LatestVersion));
            OnPropertyChanged(nameof(LatestUpdateInfo));
        }
        /// <summary>
        /// 提取ver等版本信息
        /// </summary>
        /// <param name="text"></param>
        private void ParseUpdateText(string text)
        {
            // 匹配 NewFwVer 后面的数字，包括空格和分号
            var match = Regex.Match(text, @"NewFwVer\s*=\s*([^;]+);");
            // Takes the text between "NewFwVer =" and the next semicolon, trimmed, so "NewFwVer =
            // x;" gives "x". With no match the version becomes empty.
            LatestVersion = match.Success ? match.Groups[1].Value.Trim() : "";

            // Captures every UpdateInfo entry in file order. A captured value cannot contain a
            // semicolon because the capture stops at the first one.
            var matches = Regex.Matches(text, @"UpdateInfo\s*=\s*([^;]+);");
            List<string> nums = new List<string>();
            foreach (Match m in matches)
            {
                nums.Add(m.Groups[1].Value.Trim());
            }
            List<string> latest = new List<string>();
            List<string> his = new List<string>();
            // Only the first entry goes into latest, while every entry goes into his. For
            // "UpdateInfo=a; UpdateInfo=b;", LatestUpdateInfo is "a" and UpdateHistory is "a" and
            // "b" on separate lines.
            foreach (var num in nums)
            {
                if (latest.Count == 0) latest.Add(num);
                his.Add(num);

            }
            // The entries are joined with CRLF, so with no UpdateInfo matches both strings end up
            // empty.
            LatestUpdateInfo = string.Join("\r\n", latest);
            UpdateHistory = string.Join("\r\n", his);
        }
    }
}
