/*
 * Three display choices, None, Show_T and Show_S, take the default values 0 to 2.
 */
namespace TELTAFEN.ObdeZo.Waveform
{
    public enum ShowMultiplier
    {
        None,
        Show_T,
        Show_S,
    }
}
