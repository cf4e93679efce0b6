/*
 * Contract exposing the car icon's size as a Windows.Foundation.Size, plus Terminate.
 */
namespace Drive.Presenters.Controls.Interfaces
{
    public interface IMyCarLocationIconPresenter
    {
        Windows.Foundation.Size IconSize { get; }

        void Terminate();
    }
}
