namespace Drive.Presenters.Controls.Interfaces
{
    /// <summary>
    /// Presenter of the map's compass button.
    /// </summary>
    public interface ICompassButtonPresenter : ISimpleImageButtonPresenter
    {
    }
}
