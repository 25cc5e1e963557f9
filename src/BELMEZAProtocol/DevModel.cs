/*
 * Describes one device for data binding. It holds the device type, a model byte, a connection
 * index, a name, a connection state and a uuid. Text, brush and image properties are derived from
 * these values. Changes to Name and State raise PropertyChanged for the properties that depend on
 * them. SetManageDevCmd creates the command handler that matches the type, links it back to this
 * model and starts that handler's heartbeat in the background.
 */
using System.ComponentModel;
using TELTAFEN.APPConstUtils;
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.BELMEZAProtocol.EL15;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAProtocol.HP20;
using TELTAFEN.BELMEZAProtocol.ProtocolConst;
using TELTAFEN.BELMEZAUtils;
using DorleDor.BELMEZAProtocol;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace TELTAFEN.BELMEZAProtocol;

public class DevModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    
    private DevType devType = DevType.DM40;
    public DevType DevType { get => devType;  set=> devType =value; }
    
    /// <summary>
    /// The default of 67 shows as DM40C in DevTypeModeStr.
    /// </summary>
    private byte devMode = 67;
    public byte DevMode { get => devMode;  set=> devMode =value; }
    
    private byte devConnIndex;
    public byte DevConnIndex { get=>devConnIndex; set=> devConnIndex =value; }

    private string name = "BELMEZA";
    public string Name
    {
        get => name;
        set
        {
            // Raises NameStr and Name only when the value actually changes.
            if (value != name)
            {
                name = value;
                OnPropertyChanged("NameStr");
                OnPropertyChanged("Name");
            }

            name = value;
        }
    }

    private bool state = false;
    public bool State {
        get => state;
        set
        {
            // Raises the two properties derived from state, ConnStateStr and FontColor, so bound
            // text and colour refresh.
            if (value != state)
            {
                state = value;
                OnPropertyChanged("ConnStateStr");
                OnPropertyChanged("FontColor");
            }

            state = value;
        }
    }

    private string uuid = "0000-000000";
    public string Uuid {get => uuid;  set=>uuid = value;}

    private ManageDevCMD? manageDevCMD;
    /// <summary>
    /// Returns null until SetManageDevCmd runs or a value is assigned, despite the non-null type.
    /// </summary>
    public ManageDevCMD ManageDevCMD {get => manageDevCMD!;  set=>manageDevCMD = value;}
    
    public string ConnStateStr { get => "状态：" + (state ? "已连接":"已断开");}

    /// <summary>
    /// For DM40 the mode byte picks the variant: 65 gives DM40A, 66 gives DM40B, 67 gives DM40C,
    /// and any other value gives plain DM40. Other known types use their own name, and unknown
    /// types fall back to BELMEZA. The setter ignores its value.
    /// </summary>
    public string DevTypeModeStr
    {
        get
        {
            var str = "型号：";
            if (devType == DevType.DM40)
            {
                if (devMode == 65)
                {
                    str += "DM40A";
                }
                else if (devMode == 66)
                {
                    str += "DM40B";
                }
                else if (devMode == 67)
                {
                    str += "DM40C";
                }else
                {
                    str += "DM40";
                }
            }else if (devType == DevType.HP15)
            {
                str += "HP15";
            }else if (devType == DevType.EL15)
            {
                str +="EL15";
            }else if (devType == DevType.HP20)
            {
                str += "HP20";
            }else
            {
                str += "BELMEZA";
            }

            return str;
        }
        set { }
    }

    /// <summary>
    /// The setter discards its value so that two-way bindings do not fail.
    /// </summary>
    public string NameStr { get => "名称：" + name; set { } }

    /// <summary>
    /// Picks the handler from the current DevType, so set DevType first. For a type outside the
    /// four handled here, any earlier handler is kept.
    /// </summary>
    public void SetManageDevCmd(ManageCMD cmd)
    {
        if (devType == DevType.DM40)
        {
            manageDevCMD = new ManageCMD_DM40(cmd);
        }else if (devType == DevType.HP15)
        {
            manageDevCMD = new ManageCMD_HP15(cmd);
        }
        else if (devType == DevType.EL15)
        {
            manageDevCMD = new ManageCMD_EL15(cmd);
        }else if (devType == DevType.HP20)
        {
            manageDevCMD = new ManageCMD_HP20(cmd);
        }

        manageDevCMD!._devModel = this;
        
        

        if (manageDevCMD is ManageCMD_DM40 dm40)
        {
            dm40.devModel = this;
            // The model byte is copied into Parameters before Init is called.
            dm40.Parameters!.DevModel = devMode;
            dm40.Parameters.Init();
            // The heartbeat runs on the thread pool without being awaited, so this method returns
            // at once and heartbeat exceptions are not seen here.
            Task.Run(async () =>
            {
                await dm40.StartHeartbeat();
            });
            
        }

        if (manageDevCMD is ManageCMD_HP15 hp15)
        {
            hp15.devModel = this;
            Task.Run(async () =>
            {
                await hp15.StartHeartbeat();
            });
        }

        if (manageDevCMD is ManageCMD_EL15 el15)
        {
            el15.devModel = this;
            Task.Run(async () =>
            {
                await el15.StartHeartbeat();
            });
        }

        if (manageDevCMD is ManageCMD_HP20 hp20)
        {
            hp20.devModel = this;
            Task.Run(async () =>
            {
                await hp20.StartHeartbeat();
            });
        }
    }

    /// <summary>
    /// Connected uses BgSelBrush and disconnected uses RedBrush.
    /// </summary>
    public IBrush FontColor { get => state? ColorHelper.BgSelBrush : ColorHelper.RedBrush; }

    /// <summary>
    /// Loads a new bitmap on every read. Unknown types fall back to the DM40 image, and the result
    /// is null if loading fails.
    /// </summary>
    public Bitmap? DevImg
    {
        get
        {
            if (devType == DevType.DM40)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DevDM40.png");
            }else if (devType == DevType.EL15)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DevEL15.png");
                
            }else if (devType == DevType.HP20)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DevHP20.png");
            }else if (devType == DevType.HP15)
            {
                return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DevHP15.png");
            }

            return ResUtils.GetResImg("avares://TELTAFEN/Assets/Img/DevDM40.png");
        }
    }
}
