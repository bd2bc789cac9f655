/*
 * Two layout values; serialized data carries them as 0 and 1.
 */
namespace Data.Json
{
    public enum FacilityLayout
    {
        Hangar = 0,
        Ramp = 1
    }
}
