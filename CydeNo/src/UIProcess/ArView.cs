/*
 * Views of LiveSight, where None is the zero default. The members have no explicit numbers, so
 * reordering them changes their values.
 */
namespace CydeNo.UIProcess
{
    public enum ArView
    {
      None,
      PrePositioningCheckView,
      CenterPositionView,
      LiveSightPlacesView,
      NoResultsView,
      ResumingLiveSightView,
      CompassCalibrationView,
      PositioningCheckView,
      CameraCheckView,
      LiveSightView,
      PlayBackView,
      StoppingLiveSightView
    }
}
