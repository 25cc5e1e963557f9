/*
 * Mouse states Up, PressDown and Move, plus PressDown and Move variants tagged MeasurTime T1 or
 * T2.
 */
namespace TELTAFEN.ObdeZo.Waveform
{
    public enum MouseStatus
    {

        Up,
        PressDown,

        Move,

        PressDown_MeasurTime_T1,
        PressDown_MeasurTime_T2,

        Move_MeasurTime_T1,
        Move_MeasurTime_T2
    }
}
