/*
 * Battery levels ordered from Critical (0) to Full (4), so a higher value means more charge.
 */
namespace Drive.Services.Interfaces
{
    public enum BatteryStatus
    {
        Critical = 0,
        Low = 1,
        Normal = 2,
        Plenty = 3,
        Full = 4
    }
}
