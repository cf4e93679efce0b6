/*
 * Fixed motion limits read by PhysicsConstants: speeds above MaximumSpeed are capped, motion ends
 * once speed falls to ParkingSpeed, and Friction is the fraction of speed left per unit of time.
 */
namespace CydeNo.OneWorld.Venue.Controls
{
    internal static class MotionParameters
    {
        public static double MaximumSpeed
        {
            get
            {
                return 4000.0;
            }
        }

        public static double ParkingSpeed
        {
            get
            {
                return 80.0;
            }
        }

        public static double Friction
        {
            get
            {
                return 0.2;
            }
        }
    }
}
