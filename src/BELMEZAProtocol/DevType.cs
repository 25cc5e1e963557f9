/*
 * Gives each supported device model a 16-bit code, with BLE03 set to zero and BLE set to 0xFFFF.
 */
namespace TELTAFEN.BELMEZAProtocol
{
    /// <summary>
    /// 有效设备
    /// </summary>
    public enum DevType : ushort
    {
        BLE03 = 0,

        HP15 = 0x0207,

        HP20 = 0x0209,

        DM40 = 0x0305,

        ND1 = 0x0306,

        EL15 = 0x0307,

        BLE = 0xFFFF
    }
}
