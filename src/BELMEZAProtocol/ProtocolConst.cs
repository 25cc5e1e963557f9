/*
 * Defines byte command codes, grouped by target: Bluetooth control and the DM40 and EL15 devices.
 * The same number means different things in different groups; for example, 0xA5 is REL for DM40
 * but Mode_Set for EL15. A code must therefore always be read together with the device it is sent
 * to.
 */
namespace TELTAFEN.BELMEZAProtocol.ProtocolConst;

public class BleCMD
{
    public const byte Pin = 0;
    public const byte StartScan = 1;
    public const byte StopScan = 2;
    public const byte ConnBle = 3;
    public const byte DisBle = 4;
    public const byte GetAllBle = 5;
    public const byte GetConnBle = 6;
}

public class DM40CMD
{
	public const byte Function_Register     = 0;
	public const byte Function_Conn         = 1;
	public const byte Function_Ver          = 2;
	public const byte Function_Auto         = 0xA3;
	public const byte Function_HOLD         = 0xA4;
	public const byte Function_REL          = 0xA5;
	public const byte Function_Gear         = 0xA6;
	public const byte Function_BleName_Set  = 0xA7;
	public const byte Function_BleName_Get  = 0xA8;
	public const byte Function_Real_Get		= 0xA9;
}

public class EL15CMD
{
	public const byte Function_BleName_Set 				= 0xA0;
	public const byte Function_BleName_Get 				= 0xA1;
	public const byte Function_Mode_Set 				= 0xA5;
	public const byte Function_MeasurementPar_Set	 	= 0xA6;
	public const byte Function_BatteryDischarge_Set	 	= 0xA7;
	public const byte Function_Real_Get  				= 0xA8;
	public const byte Function_LockClear_Set   			= 0xA9;
	public const byte Function_DischargeCurrent_Get   	= 0xAA;
}
