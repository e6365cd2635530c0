/*
 * Wraps one DirectX AudioVideoPlayback Audio player as a track that its owner polls once per frame
 * through Process. A track starts paused. Play and Pause pass through to the player and also keep
 * a local flag. Process returns false when a non-looping track has reached its end or the player
 * has been released, and the owner then stops and drops the track. The delayed constructor holds
 * playback back until Process calls have counted the given number of seconds down to zero.
 */
using Microsoft.DirectX;

namespace SOTSF
{
    public class AudioTrack
    {
        /// <summary>
        /// Stop disposes the player and sets this to null. After that every method leaves it alone
        /// and Process returns false.
        /// </summary>
        private Microsoft.DirectX.AudioVideoPlayback.Audio audio;

        private float _Delay = 0.0f;
        /// <summary>
        /// Only the delayed constructor sets this, so Process starts playback on its own only for
        /// delayed tracks.
        /// </summary>
        private bool DelayedAudio = false;

        /// <summary>
        /// Stays true until Play is called, so Process skips the end-of-track check for a track
        /// that has never been started.
        /// </summary>
        private bool _Pause = true;
        private bool _Loop = false;
        private string _FileName = "";

        public AudioTrack(string FileName, bool IsLoop, float Delay)
        {
            _Delay = Delay;
            
            audio = new Microsoft.DirectX.AudioVideoPlayback.Audio(FileName, false);
            _Loop = IsLoop;
            _FileName = FileName;

            DelayedAudio = true;
        }

        public AudioTrack(string FileName, bool IsLoop)
        {
            audio = new Microsoft.DirectX.AudioVideoPlayback.Audio(FileName, false);
            _Loop = IsLoop;
            _FileName = FileName;
        }

        public bool Process(float ElapsedTime)
        {
            if (audio == null)
                return false;

            if (DelayedAudio)
            {
                // Counts down in seconds, one call per frame. For example, a Delay of 1.5 with
                // 0.5-second frames makes three calls return true without playing, and the fourth
                // call finds 0 and starts playback.
                if (_Delay > 0.0f)
                {
                    _Delay -= ElapsedTime;
                    return true;
                }
                else
                {
                    // Runs on every call after the countdown, so playback begins on the first call
                    // that finds the delay no longer positive.
                    if (!audio.Playing)
                        Play();
                }
            }

            // A track counts as ended within 0.05 seconds of Duration. A looping track is rewound
            // to the start, and any other track makes Process return false.
            if (!_Pause && audio.CurrentPosition >= audio.Duration - 0.05)
            {
                if (_Loop)
                {
                    if (audio != null)
                        audio.CurrentPosition = 0;
                    else
                        return false;
                }
                else
                    return false;
            }

            return true;
        }

        public void Stop()
        {
            if (audio != null)
            {
                audio.Stop();
                audio.Dispose();
                audio = null;
            }
        }

        public void Pause()
        {
            if (audio != null)
                audio.Pause();

            _Pause = true;
        }

        public void Play()
        {
            if (audio != null)
                audio.Play();

            _Pause = false;
        }

        public bool Loop
        {
            get
            {
                return _Loop;
            }
            set
            {
                _Loop = value;
            }
        }

        public string Name
        {
            get
            {
                return _FileName;
            }
        }
    }
}
