/*
 * Three button choices, None, OK and OKCancle, take the default values 0 to 2.
 */
namespace TELTAFEN
{
    public enum ButtonDia
    {
        None,
        OK,
        OKCancle
    }
}
