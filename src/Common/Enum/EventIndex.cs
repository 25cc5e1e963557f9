/*
 * Six event slots whose default values, 0 to 5, match their name suffixes.
 */
namespace TELTAFEN
{
    public enum EventIndex
    {
        EventIndex0,
        EventIndex1,
        EventIndex2,
        EventIndex3,
        EventIndex4,
        EventIndex5,
    }
}
