namespace TELTAFEN.ObdeZo.Waveform
{
    /// <summary>
    /// Internal choice of axis, X or Y, where X is 0 and so the default.
    /// </summary>
    internal enum ZoomAxis
    {
        X,
        Y
    }
}
