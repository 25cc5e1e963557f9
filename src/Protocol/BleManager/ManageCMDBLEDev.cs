using TELTAFEN.APPConstUtils;
using TELTAFEN.ViewModels;
using TELTAFEN.BELMEZAProtocol.ProtocolConst;
using DorleDor.BELMEZAProtocol;
using System.Text;

namespace TELTAFEN.BELMEZAProtocol.BleManage;

public class ManageCMDBLEDev(ManageCMD cmd, MainViewModel viewModel)
{
    private APPState state;

    public async Task<APPState> Pin()
    {
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.Pin, [], 1000);
        return ret;
    }

    public async Task<APPState> StartScan()
    {
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.StartScan, [], 2000);
        return ret;
    }

    public async Task<APPState> StopScan()
    {
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.StopScan, [], 2000);
        return ret;
    }
    public async Task<APPState> GetConnDev()
    {
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.GetConnBle, [], 2000);
        return ret;
    }
    private FrameEntity? RecEntity => cmd.GetLastReceivedFrame(0xFF);

    public async Task<APPState> ConnBle(byte index, string name, string uuid)
    {
        var uuidBytes = Encoding.UTF8.GetBytes(uuid); 
        var payload = new byte[1 + uuidBytes.Length];
        payload[0] = index; 
        Array.Copy(uuidBytes, 0, payload, 1, uuidBytes.Length);
        var (ret, re) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.ConnBle, payload, 30000);
        if (ret == APPState.APPState_OK)
        {
            DevModel concatDev = new DevModel()
            {
                Name = name,
                Uuid = uuid,
                DevConnIndex = index,
                DevType = (DevType)BitConverter.ToUInt16(re.Data),
                DevMode = re.Data[2],
                State = true,
            }; 
            concatDev.SetManageDevCmd(cmd);
            viewModel.Devices.Add(concatDev);
        }

        return ret;
    }

    public async Task<APPState> ResConnBle(byte index, string name, string uuid)
    {
        var uuidBytes = Encoding.UTF8.GetBytes(uuid); 
        var payload = new byte[1 + uuidBytes.Length];
        payload[0] = index; 
        Array.Copy(uuidBytes, 0, payload, 1, uuidBytes.Length);
        var (ret, re) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.ConnBle, payload, 30000);
        return ret;
    }

    public async Task<APPState> DisBle(byte index, string uuid)
    {
        var uuidBytes = Encoding.UTF8.GetBytes(uuid); 
        var payload = new byte[1 + uuidBytes.Length];
        payload[0] = index; 
        Array.Copy(uuidBytes, 0, payload, 1, uuidBytes.Length);
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.DisBle, payload, 2000);
        return ret;
    }

    public async Task<APPState> GetAllBle()
    {
        var (ret, recData) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.GetAllBle, [], 1000);
        if (ret != APPState.APPState_OK)
        {
            return ret;
        }

        if (recData is not { Data: not null } || recData.Data.Length == 0)
        {
            return APPState.APPState_ERROR;
        }

        var src = Encoding.UTF8.GetString(recData.Data);
        ParseDevList(src);
        return ret;
    }

    public async Task<APPState> GetConnBle()
    {
        var (ret, _) = await cmd.SendCMDWaitResultWithFrame(0xFF, BleCMD.GetConnBle, [], 1000);
        return ret;
    }

    public void ParseDevList(string src)
    {
        var devList = new List<ScanDevModel>();

        src = src.Trim();
        if (src.StartsWith("[") && src.EndsWith("]"))
            src = src.Substring(1, src.Length - 2);

        var blocks = src.Split(["],["], StringSplitOptions.RemoveEmptyEntries);

        foreach (var block in blocks)
        {
            var cleanBlock = block.Trim('[', ']');
            var parts = cleanBlock.Split(',');
            if (viewModel.DevModels.Count == 0)
            {
                viewModel.DevModels.Add(new ScanDevModel(parts[0], parts[1]));
            }

            if (parts.Length != 2)
                continue;
            if (viewModel.DevModels.Any(d => d.Uuid == parts[1]))
                continue;
            viewModel.DevModels.Add(new ScanDevModel(parts[0], parts[1]));
        }
    }
}
