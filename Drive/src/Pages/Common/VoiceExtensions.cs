using Drive.Controls;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Pages.Common
{
    /// <summary>
    /// List items made from voices, for the voice pages.
    /// </summary>
    public static class VoiceExtensions
    {
        /// <summary>
        /// The list item of a voice that is not installed yet.
        /// </summary>
        public static NotInstalledVoiceItem CreateVoiceItem(this IVoice voice)
        {
            return VoiceHelper.CreateVoiceItem(voice);
        }
    }
}
