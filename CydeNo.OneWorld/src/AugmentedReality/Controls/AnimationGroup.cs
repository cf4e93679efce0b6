/*
 * Animates a set of named numeric values over a fixed number of integer steps, interpolating each
 * value between its keyframes. Callers register values with TryAdd, add keyframes, set
 * AnimationStepsCount, then call StartAnimation and keep calling AdvanceBy. Each advance moves
 * every value to the new step and raises AnimationStepChanged, or AnimationCompleted once the end
 * is reached. In backward playback the stored step counts down from the last step, while
 * CurrentStep still reports progress counting up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    class AnimationGroup
    {
        /// <summary>
        /// Each name maps to exactly one AnimatedValue.
        /// </summary>
        private readonly Dictionary<string, AnimatedValue> animatedValues
            = new Dictionary<string, AnimatedValue>();

        private int animationStepsCount = 0;

        /// <summary>
        /// Raw step handed to MoveToStep; in backward playback it is the mirror of CurrentStep.
        /// </summary>
        private int currentStep = -1;

        private PlaybackDirection playbackDirection;

        internal class AnimatedValue
        {
            /// <summary>
            /// A single static instance returned by TryGet when no value has the name, so keyframes
            /// added to it are seen by every such caller.
            /// </summary>
            public static AnimatedValue Empty
            {
                get { return EmptyValue; }
            }

            public double CurrentValue { get; private set; }

            private readonly List<KeyValuePair<int, double>> keys = new List<KeyValuePair<int, double>>();

            private static readonly AnimatedValue EmptyValue = new AnimatedValue();

            /// <summary>
            /// Keys must be added in ascending step order, because MoveToStep interpolates between
            /// neighbours in list order. CurrentValue resets to the first key's value, so a value
            /// sits at its first keyframe before any stepping.
            /// </summary>
            public void AddKeyFrame(int step, double value)
            {
                keys.Add(new KeyValuePair<int, double>(step, value));

                CurrentValue = keys.First().Value;
            }


            public void AddKeyFrame(float step, double value)
            {
                this.AddKeyFrame((int)Math.Floor(step), value);
            }

            public void AddKeyFrame(double step, double value)
            {
                this.AddKeyFrame((uint)Math.Floor(step), value);
            }

            /// <summary>
            /// Only the first key with this step is replaced; an unknown step is ignored rather
            /// than added.
            /// </summary>
            public void UpdateKeyFrame(int step, double value)
            {
                int keyIndex = keys.FindIndex(k => k.Key == step);

                if (keyIndex >= 0)
                {
                    keys[keyIndex] = new KeyValuePair<int, double>(step, value);
                }
            }

            public void UpdateKeyFrame(float step, double value)
            {
                this.UpdateKeyFrame((int)Math.Floor(step), value);
            }

            public void UpdateKeyFrame(double step, double value)
            {
                this.UpdateKeyFrame((uint)Math.Floor(step), value);
            }
            public double GetKeyFrame(uint step)
            {
                int keyIndex = keys.FindIndex(k => k.Key == step);
                // A step with no key yields NaN instead of a number.
                if (keyIndex < 0)
                {
                    return double.NaN;
                }

                return keys[keyIndex].Value;
            }

            public double MoveToStep(int step)
            {

                // With fewer than two keys, CurrentValue stays as AddKeyFrame left it.
                if (keys.Count >= 2)
                {

                    // Steps outside the key range clamp to the first or last key's value.
                    if (step <= keys.First().Key)
                    {
                        CurrentValue = keys.First().Value;
                    }
                    else if (keys.Last().Key <= step)
                    {
                        CurrentValue = keys.Last().Value;
                    }
                    else
                    {
                        for (int i = 1; i < keys.Count; ++i)
                        {
                            var nextKey = keys.ElementAt(i);

                            if (step < nextKey.Key)
                            {
                                var lastKey = keys.ElementAt(i - 1);

                                // Example: with keys (0, 0) and (10, 100), step 4 gives t = 4 / 10
                                // = 0.4, which is passed to Utils.Lerp along with 0 and 100.
                                double t = (double)(step - lastKey.Key) / (double)(nextKey.Key - lastKey.Key);

                                CurrentValue = Utils.Lerp(lastKey.Value, nextKey.Value, t);

                                break;
                            }
                        }
                    }
                }

                return CurrentValue;
            }
        }


        public AnimatedValue TryAdd(string animatedValueName)
        {
            AnimatedValue result;

            if (!this.animatedValues.TryGetValue(animatedValueName, out result))
            {
                this.animatedValues.Add(animatedValueName, result = new AnimatedValue());
            }

            return result;
        }


        public AnimatedValue Get(string animatedValueName)
        {
            AnimatedValue result;

            if (!this.animatedValues.TryGetValue(animatedValueName, out result))
            {
                return null;
            }

            return result;
        }

        public AnimatedValue TryGet(string animatedValueName)
        {
            AnimatedValue result;

            this.animatedValues.TryGetValue(animatedValueName, out result);

            return result ?? AnimatedValue.Empty;
        }

        public bool Exists(string animatedValueName)
        {
            return animatedValues.ContainsKey(animatedValueName);
        }

        public void StartAnimation(PlaybackDirection direction = PlaybackDirection.Forward)
        {
            this.playbackDirection = direction;
            // Setting step 0 through the property stores AnimationStepsCount - 1 when playing
            // backward, so values start at their last position.
            this.CurrentStep = 0;

            foreach (var value in this.animatedValues)
            {
                value.Value.MoveToStep(this.currentStep);
            }
        }

        public void AdvanceBy(int steps)
        {
            if (IsActive)
            {
                // Clamped to AnimationStepsCount so an overshoot ends exactly on the last step and
                // IsOver becomes true. Backward example with 10 steps: advancing 3 from the start
                // gives CurrentStep 3 and a stored step of 6. At the end the stored step is -1,
                // which MoveToStep clamps to the first keyframe.
                this.CurrentStep = Math.Min(this.AnimationStepsCount, this.CurrentStep + steps);

                foreach (var value in this.animatedValues)
                {
                    value.Value.MoveToStep(this.currentStep);
                }

                if (IsOver)
                {
                    // The handler is copied to a local so an unsubscribe between the null check
                    // and the call cannot lead to invoking null.
                    var animationCompleted = this.AnimationCompleted;
                    if (animationCompleted != null)
                    {
                        animationCompleted();
                    }
                }
                else
                {
                    var animationStepChanged = this.AnimationStepChanged;
                    if (animationStepChanged != null)
                    {
                        animationStepChanged();
                    }
                }
            }
        }

        public void SkipToEnd()
        {
            if (IsActive)
            {
                // Advancing by the full count always hits the clamp in AdvanceBy, so
                // AnimationCompleted is raised.
                this.AdvanceBy(AnimationStepsCount);
            }
        }

        public delegate void AnimationCompletedHandler();

        public event AnimationCompletedHandler AnimationCompleted;

        public delegate void AnimationStepChangedHandler();

        public event AnimationStepChangedHandler AnimationStepChanged;

        public int AnimationStepsCount
        {
            get
            {
                return this.animationStepsCount;
            }

            set
            {
                this.animationStepsCount = value;
            }
        }

        public bool IsOver
        {
            get
            {
                // Equality is enough here because AdvanceBy clamps the step to
                // AnimationStepsCount.
                return this.CurrentStep == this.AnimationStepsCount;
            }
        }

        public bool IsActive
        {
            get
            {
                return this.CurrentStep < this.AnimationStepsCount;
            }
        }

        public int CurrentStep
        {
            get
            {
                if (this.playbackDirection == PlaybackDirection.Backward)
                {
                    // Maps the stored countdown step back to forward progress; for example, a
                    // stored 6 of 10 reads as 3.
                    return this.AnimationStepsCount - this.currentStep - 1;
                }

                return this.currentStep;
            }

            private set
            {
                if (this.playbackDirection == PlaybackDirection.Backward)
                {
                    this.currentStep = this.AnimationStepsCount - value - 1;
                }
                else
                {
                    this.currentStep = value;
                }
            }
        }

        public int Uid { get; set; }

        public enum PlaybackDirection
        {
            Forward,
            Backward
        }
    }
}
