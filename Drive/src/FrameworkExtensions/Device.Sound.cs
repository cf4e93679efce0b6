using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Drive.FrameworkExtensions
{
    public static partial class Device
    {
        /// <summary>
        /// Plays a short wave file from the app package.
        /// </summary>
        public static void PlaySound(string path)
        {
            using (var stream = TitleContainer.OpenStream(path))
            {
                SoundEffect.FromStream(stream).Play();
            }
        }
    }
}
