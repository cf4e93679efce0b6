/*
 * Contract for a type that can show and hide a progress bar.
 */
namespace Drive.Presenters
{
    public interface IProgressBarOwner
    {
        void ShowProgressBar();
        void HideProgressBar();
    }
}
