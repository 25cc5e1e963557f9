/*
 * Serves as the base for per-device command handlers. It stores the shared ManageCMD and a
 * back-reference to the DevModel. It also holds two optional async heartbeat callbacks, which
 * OnConHeart and OnDisHeart await only when they are set. Destroy does nothing unless a subclass
 * overrides it.
 */
using TELTAFEN.BELMEZAProtocol.DM40;
using TELTAFEN.BELMEZAProtocol.EL15;
using TELTAFEN.BELMEZAProtocol.HP15;
using TELTAFEN.BELMEZAProtocol.HP20;
using DorleDor.BELMEZAProtocol;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TELTAFEN.BELMEZAProtocol;

public class ManageDevCMD
{
    public Func<Task>? DisHeart;
    public Func<Task>? ConHeart;
    protected ManageCMD cmd;

    public async Task OnConHeart()
    {
        if (ConHeart != null)
        {
            await ConHeart();
        }
    }

    public async Task OnDisHeart()
    {
        if (DisHeart != null)
        {
            await DisHeart();
        }
    }


    public DevModel? _devModel { get; set; }

    public ManageDevCMD(ManageCMD cmd)
    {
        this.cmd = cmd;
    }
    

    public virtual void Destroy()
    {
    }
}
