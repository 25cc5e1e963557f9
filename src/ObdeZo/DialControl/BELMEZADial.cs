/*
 * An Avalonia control with only an empty constructor and no state or drawing of its own.
 */
using Avalonia;
using Avalonia.Controls;

namespace TELTAFEN.ObdeZo.DialControl
{
    internal class BELMEZADial : Control
    {
        public BELMEZADial() { }
    }
}
