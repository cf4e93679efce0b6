using System;
using System.Collections.Generic;
using System.Linq;
using CydeNo.OneWorld.AugmentedReality.Services;
using System.Device.Location;
using Windows.Foundation;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    /// <summary>
    /// Animations used for transitioning between map and AR view
    /// </summary>
    internal class TransitionAnimations
    {
        #region Constants

        /// <summary>
        /// Map position.
        /// </summary>
        public const float MapPitchDegMin = 0f;
        /// <summary>
        /// Map position.
        /// </summary>
        public const float MapPitchDegMax = 75f;
        /// <summary>
        /// Span between MapPitchDegMin and MapPitchDegMax.
        /// </summary>
        public const float MapPitchDegSpan = MapPitchDegMax - MapPitchDegMin;
        /// <summary>
        /// Number of steps to use for animating fading map in or out
        /// </summary>
        public const int MapFadeStepCount = 7;
        /// <summary>
        /// Number of steps to use for animating the first part of the map transition between ENTER and EXIT.
        /// </summary>
        public const int MapEnterPartOneStepCount = 8 + 4;
        /// <summary>
        /// Number of steps to use for animating the second part of the map transition between ENTER and EXIT.
        /// </summary>
        public const int MapEnterPartTwoStepCount = 18;
        /// <summary>
        /// Position of viewpoint on the screen.
        /// </summary>
        public const float ScreenCenterX = 0.5f;
        /// <summary>
        /// Position of viewpoint on the screen.
        /// </summary>
        public const float ScreenCenterY = 0.5f;
        /// <summary>
        /// Radius of mask in map view
        /// </summary>
        public const float MaskRadiusMapAR = 0.8333333f;
        /// <summary>
        /// Radius of mask in AR view
        /// </summary>
        public const float MaskRadiusAR = 0.625f;

        #endregion

        #region Enums

        public enum AnimationType
        {
            /// <summary>
            /// Used for MapEnterAnimation() and MapExitAnimation()
            /// </summary>
            MapEnterExit,
            /// <summary>
            /// Used for MapFadeInAnimation() and MapFadeOutAnimation()
            /// </summary>
            MapFadeInOut,
        }

        #endregion

        #region State class

        internal class State
        {
            public State()
            {
                MapHeadingDeg = 0;
                MapPitchDeg = 0;
                // The defaults are heading 0, pitch 0 and zoom 19, with zero mask radius and
                // opacity.
                MapZoom = 19;
                MapCenter = new GeoCoordinate();
                MaskCenter = new Point();
                MaskRadius = 0;
                MaskOpacity = 0;
                HaloStrokeOpacity = 0;
            }

            public float MapHeadingDeg { get; set; }
            public float MapPitchDeg { get; set; }
            public float MapZoom { get; set; }
            public GeoCoordinate MapCenter { get; set; }
            public Point MaskCenter { get; set; }
            public float MaskRadius { get; set; }
            public float MaskOpacity { get; set; }
            public double HaloStrokeOpacity { get; set; }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Creates and starts an animation that fades the AR video out and the main screen halo in.
        /// </summary>
        /// <returns>Animation</returns>
        public static AnimationGroup MapFadeInAnimation()
        {
            return MapFadeAnimation(AnimationGroup.PlaybackDirection.Forward);
        }

        /// <summary>
        /// Creates and starts an animation that fades the AR video in and the main screen halo out.
        /// </summary>
        /// <returns>Animation</returns>
        public static AnimationGroup MapFadeOutAnimation()
        {
            return MapFadeAnimation(AnimationGroup.PlaybackDirection.Backward);
        }

        /// <summary>
        /// Creates an animation for entering the map view from augmented reality view.
        /// The animation is started when the method returns.
        /// Don't forget to save the returned value to the variable that handles the animation in
        /// the caller otherwise the animation could crash.
        /// </summary>
        /// <param name="mapStartHeadingDeg">The map view heading when animation starts in degrees</param>
        /// <param name="mapEndHeadingDeg">The map view heading when animation stops in degrees</param>
        /// <param name="mapStartPitchDeg">The map view pitch when animation starts in degrees</param>
        /// <param name="mapEndPitchDeg">The map view pitch when animation stops in degrees.</param>
        /// <param name="mapStartZoom">The map view zoom level when animation starts</param>
        /// <param name="mapEndZoom">The map view zoom level when animation stops</param>
        /// <param name="maskStartRadius">The radius of the circle used to hide the map view background images when animation starts</param>
        /// <param name="maskEndRadius">The radius of the circle used to hide the map view background images when animation stops</param>
        /// <returns>The animation group used to animate the transitioning between augmented reality view and map view</returns>
        public static AnimationGroup MapEnterAnimation(float mapStartHeadingDeg,
                                                       float mapEndHeadingDeg,
                                                       float mapStartPitchDeg,
                                                       float mapEndPitchDeg,
                                                       float mapStartZoom,
                                                       float mapEndZoom,
                                                       float maskStartRadius,
                                                       float maskEndRadius)
        {
            AnimationGroup ag = MapEnterExitAnimation(mapStartHeadingDeg, mapEndHeadingDeg, mapStartPitchDeg, mapEndPitchDeg, mapStartZoom, mapEndZoom, maskStartRadius, maskEndRadius);
            // Playback starts before returning, so callers receive a running group.
            ag.StartAnimation(AnimationGroup.PlaybackDirection.Forward);
            return ag;
        }

        /// <summary>
        /// Creates an animation for exiting the map view.
        /// It is the enter animation with start and end values swapped, played backwards.
        /// The animation is started when the method returns.
        /// Don't forget to save the returned value to the variable that handles the animation in
        /// the caller otherwise the animation could crash.
        /// </summary>
        /// <param name="mapStartHeadingDeg">The map view heading when animation starts in degrees</param>
        /// <param name="mapEndHeadingDeg">The map view heading when animation stops in degrees</param>
        /// <param name="mapStartPitchDeg">The map view pitch when animation starts in degrees</param>
        /// <param name="mapEndPitchDeg">The map view pitch when animation stops in degrees.</param>
        /// <param name="mapStartZoom">The map view zoom level when animation starts</param>
        /// <param name="mapEndZoom">The map view zoom level when animation stops</param>
        /// <param name="maskStartRadius">The radius of the circle used to hide the map view background images when animation starts</param>
        /// <param name="maskEndRadius">The radius of the circle used to hide the map view background images when animation stops</param>
        /// <returns>The animation group used to animate the transitioning from augmented reality view to map view</returns>
        public static AnimationGroup MapExitAnimation(float mapStartHeadingDeg,
                                                      float mapEndHeadingDeg,
                                                      float mapStartPitchDeg,
                                                      float mapEndPitchDeg,
                                                      float mapStartZoom,
                                                      float mapEndZoom,
                                                      float maskStartRadius,
                                                      float maskEndRadius)
        {
            // Start and end are swapped and playback runs backward, so the visible motion still
            // goes from the given start values to the end values. The phases run in reverse: pitch
            // and mask center move first, then heading, zoom and radius. ShortestRotation is
            // computed from the swapped start.
            AnimationGroup ag = MapEnterExitAnimation(mapEndHeadingDeg, mapStartHeadingDeg, mapEndPitchDeg, mapStartPitchDeg, mapEndZoom, mapStartZoom, maskEndRadius, maskStartRadius);
            ag.StartAnimation(AnimationGroup.PlaybackDirection.Backward);
            return ag;
        }

        /// <summary>
        /// Gets the progress of the enter/exit animation at given map view pitch.
        /// </summary>
        /// <param name="pitchDeg">The map view pitch degrees</param>
        public static float MapEnterExitProgressAtPitch(float pitchDeg)
        {
            // Dividing by the span gives a 0-to-1 progress only because MapPitchDegMin is 0; 37.5°
            // gives 0.5.
            return Utils.ClampMapPitch(pitchDeg) / MapPitchDegSpan;
        }

        /// <summary>
        /// Gets Y axis position of the circle center at given map view pitch.
        /// </summary>
        /// <param name="pitchDeg">The map view pitch degrees</param>
        /// <returns>Normalized value between 0.5 and 1</returns>
        public static float MaskCenterYAtPitch(float pitchDeg)
        {
            // Progress 0 keeps the mask at the screen center (0.5). A pitch of 37.5° gives 0.75,
            // and full pitch gives 1.
            return 0.5f * (1.0f + MapEnterExitProgressAtPitch(pitchDeg));
        }

        #endregion

        #region Private helper methods

        private static AnimationGroup MapFadeAnimation(AnimationGroup.PlaybackDirection direction)
        {
            //Animation for fading the AR view to the map view, or vice versa
            AnimationGroup tileFadeAnimationGroup = new AnimationGroup() { AnimationStepsCount = MapFadeStepCount, Uid = (int)AnimationType.MapFadeInOut };

            //Do the AR video fading
            tileFadeAnimationGroup.TryAdd("OpacityVideo").AddKeyFrame(0, 255);
            // The video track runs from 255 to 0 and the halo from 0 to 1, both over key frames 0
            // to 6. Forward fades the video out and the halo in; Backward plays the same frames in
            // reverse.
            tileFadeAnimationGroup.TryAdd("OpacityVideo").AddKeyFrame(MapFadeStepCount - 1, 0);

            //Do the main screen halo fading
            tileFadeAnimationGroup.TryAdd("StrokeOpacityHalo").AddKeyFrame(0, 0);
            tileFadeAnimationGroup.TryAdd("StrokeOpacityHalo").AddKeyFrame(MapFadeStepCount - 1, 1);

            tileFadeAnimationGroup.StartAnimation(direction);
            return tileFadeAnimationGroup;
        }

        private static AnimationGroup MapEnterExitAnimation(float mapStartHeadingDeg, float mapEndHeadingDeg, float mapStartPitchDeg, float mapEndPitchDeg, float mapStartZoom, float mapEndZoom, float maskStartRadius, float maskEndRadius)
        {
            float maskEndCenterY = MaskCenterYAtPitch(mapEndPitchDeg);
            // This is the pitch change as a fraction of the 75° span, and it sets the length of
            // part two. Start 0 and end 75 give 1, so 18 extra steps and 31 in total. Start 0 and
            // end 30 give 0.4, so 7 extra steps (truncated) and 20 in total.
            float maskEndCenterYNorm = MapEnterExitProgressAtPitch(mapEndPitchDeg - mapStartPitchDeg);

            //Determine how long the second part of the animation lasts in addition to the first part
            int part2StepCountExtra = (int)(MapEnterPartTwoStepCount * maskEndCenterYNorm);

            //Determine how many animation steps are needed in total.
            int animationStepsCount = MapEnterPartOneStepCount + part2StepCountExtra + 1;

            //Animation for entering or exiting the Map view from AR view
            AnimationGroup mapEnterAnimationGroup = new AnimationGroup() { AnimationStepsCount = animationStepsCount, Uid = (int)AnimationType.MapEnterExit };

            //Do the map rotation
            mapEndHeadingDeg = Utils.ShortestRotation(mapStartHeadingDeg, mapEndHeadingDeg);
            // Heading, zoom and mask radius reach their end values by the end of part one and then
            // hold. Pitch and mask center Y hold their start values through part one and only then
            // move, so the map turns and zooms before it tilts.
            mapEnterAnimationGroup.TryAdd("HeadingMap").AddKeyFrame(0, mapStartHeadingDeg);
            mapEnterAnimationGroup.TryAdd("HeadingMap").AddKeyFrame(MapEnterPartOneStepCount - 1, mapEndHeadingDeg);
            mapEnterAnimationGroup.TryAdd("HeadingMap").AddKeyFrame(animationStepsCount - 1, mapEndHeadingDeg);

            //Do the map zoom at the same rate with the map rotation
            mapEnterAnimationGroup.TryAdd("ZoomMap").AddKeyFrame(0, mapStartZoom);
            mapEnterAnimationGroup.TryAdd("ZoomMap").AddKeyFrame(MapEnterPartOneStepCount - 1, mapEndZoom);
            mapEnterAnimationGroup.TryAdd("ZoomMap").AddKeyFrame(animationStepsCount - 1, mapEndZoom);

            //Do the mask circle radius at the same rate with the map rotation
            mapEnterAnimationGroup.TryAdd("RadiusMask").AddKeyFrame(0, maskStartRadius);
            mapEnterAnimationGroup.TryAdd("RadiusMask").AddKeyFrame(MapEnterPartOneStepCount - 1, maskEndRadius);
            mapEnterAnimationGroup.TryAdd("RadiusMask").AddKeyFrame(animationStepsCount - 1, maskEndRadius);

            //Do the map pitching
            mapEnterAnimationGroup.TryAdd("PitchMap").AddKeyFrame(0, mapStartPitchDeg);
            mapEnterAnimationGroup.TryAdd("PitchMap").AddKeyFrame(MapEnterPartOneStepCount - 1, mapStartPitchDeg);
            mapEnterAnimationGroup.TryAdd("PitchMap").AddKeyFrame(animationStepsCount - 1, mapEndPitchDeg);

            //Position the mask circle vertically at the same rate with pitch animation
            mapEnterAnimationGroup.TryAdd("CenterYMask").AddKeyFrame(0, ScreenCenterY);
            mapEnterAnimationGroup.TryAdd("CenterYMask").AddKeyFrame(MapEnterPartOneStepCount - 1, ScreenCenterY);
            // The end center uses the absolute end pitch, while the part-two length uses the pitch
            // change.
            mapEnterAnimationGroup.TryAdd("CenterYMask").AddKeyFrame(animationStepsCount - 1, maskEndCenterY);

            //Do the AR video fading
            mapEnterAnimationGroup.TryAdd("OpacityVideo").AddKeyFrame(0, 0);
            // Video opacity and halo are held constant throughout; only the fade animation changes
            // them.
            mapEnterAnimationGroup.TryAdd("OpacityVideo").AddKeyFrame(animationStepsCount - 1, 0);

            //Show the main screen halo
            mapEnterAnimationGroup.TryAdd("StrokeOpacityHalo").AddKeyFrame(0, 1);
            mapEnterAnimationGroup.TryAdd("StrokeOpacityHalo").AddKeyFrame(animationStepsCount - 1, 1);

            return mapEnterAnimationGroup;
        }

        #endregion
    }
}
