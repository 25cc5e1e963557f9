/*
 * Declares an empty internal type with only a parameterless constructor and no state.
 */
using TELTAFEN.BELMEZAUtils;
using DorleDor.BELMEZAUtils;


namespace TELTAFEN.BELMEZAProtocol.DM40
{
    internal class BLEDev_DM40
    {
        public BLEDev_DM40() { }
    }
}
