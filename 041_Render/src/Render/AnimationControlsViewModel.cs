using System;
using LORRAVIA;

namespace Render
{
    /// <summary>
    /// The state of the animation controls (play/pause, speed and the time slider) that a
    /// ViewportAnimationAction listens to (SetupAnimationListener). The action reports the frame
    /// shown, the number of frames and restarts back through the three handlers.
    /// </summary>
    public class AnimationControlsViewModel : PropertyChangedRaiser
    {
        /// <summary>
        /// Milliseconds between frames at speed 1.
        /// </summary>
        public const int BASE_FRAME_INTERVAL = 100;

        private bool _isPlaying;
        private double _speedValue = 1.0;
        private double _currentTimeValue;
        private int _maxFrameValue;

        /// <summary>
        /// True while the animation plays; false while it is paused.
        /// </summary>
        public bool isPlaying
        {
            get { return _isPlaying; }
            set { _set_field_and_notify_if_changed(ref _isPlaying, value); }
        }

        /// <summary>
        /// Playback speed as a multiple of the base frame rate (1 is BASE_FRAME_INTERVAL per frame).
        /// </summary>
        public double speedValue
        {
            get { return _speedValue; }
            set { _set_field_and_notify_if_changed(ref _speedValue, value); }
        }

        /// <summary>
        /// The position of the time slider, in frames.
        /// </summary>
        public double currentTimeValue
        {
            get { return _currentTimeValue; }
            set
            {
                if (_currentTimeValue != value)
                {
                    _currentTimeValue = value;
                    RaisePropertyChanged(nameof(currentTimeValue));
                    RaisePropertyChanged(nameof(currentFrameValue));
                }
            }
        }

        /// <summary>
        /// The frame at the slider's position.
        /// </summary>
        public int currentFrameValue => (int)Math.Round(_currentTimeValue);

        /// <summary>
        /// The last frame of the animation.
        /// </summary>
        public int maxFrameValue
        {
            get { return _maxFrameValue; }
            set { _set_field_and_notify_if_changed(ref _maxFrameValue, value); }
        }

        /// <summary>
        /// Milliseconds between frames at the current speed; never less than 1.
        /// </summary>
        public int getAnimationInvertal()
        {
            if (_speedValue <= 0)
                return BASE_FRAME_INTERVAL;
            return Math.Max(1, (int)Math.Round(BASE_FRAME_INTERVAL / _speedValue));
        }

        /// <summary>
        /// The animation has moved to the given frame: the slider follows it.
        /// </summary>
        public void CurrentAnimationFrameChanged(object sender, int value)
        {
            currentTimeValue = value;
        }

        public void MaxAnimationFrameChanged(object sender, int value)
        {
            maxFrameValue = value;
        }

        /// <summary>
        /// The animation was reset: the slider goes back to the given (first) frame.
        /// </summary>
        public void RestartAnimation(object sender, int value)
        {
            currentTimeValue = value;
        }
    }
}
