using DorleDor.BELMEZAProtocol;

namespace TELTAFEN.BELMEZAProtocol.BleManage;

public class ManageBLEDev
{
    private ManageDevCMD[] cmd;
}
