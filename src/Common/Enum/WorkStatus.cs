/*
 * Four states, Stop, Run, Pause and Recode, where Stop is 0 and so the default.
 */
namespace TELTAFEN.ObdeZo.Waveform
{
    public enum WorkStatus
    {
        Stop,

        Run,

        Pause,

        Recode,
    }
}
