/*
 * Owns the playing sounds: a list of effect and ambient tracks under ./Data/Sounds, and a single
 * music track under ./Data/Music. Process must be called every frame with the elapsed seconds. It
 * polls each track and stops and drops any that report finished, and while effects are unpaused it
 * counts down to the next random thunder clap during rain or storm. The weather and time-of-day
 * methods set the rain and storm flags, then start a looping ambient sound unless a track with
 * that name is already in the list.
 */
using System;
using System.Collections;

namespace SOTSF
{
    public class SoundManager
    {
        /// <summary>
        /// Holds every effect and ambient track. StopSound and SoundIsPlaying find entries by
        /// comparing their full path.
        /// </summary>
        private ArrayList SoundArray = new ArrayList();
        private AudioTrack Music = null;

        private float _ThunderTime = 0.0f;

        private bool _Rain = false;
        private bool _Storm = false;
        private bool _SoundPaused = false;
        private bool _MusicPaused = false;
        private bool _MusicLoaded = false;

        public bool SoundPaused
        {
            get
            {
                return _SoundPaused;
            }
            set
            {
                // Setting this pauses or resumes every track in the list. While it is true, both
                // PlaySound overloads add nothing.
                _SoundPaused = value;

                for (int i = 0; i < SoundArray.Count; i++)
                {
                    if (_SoundPaused)
                        ((AudioTrack)SoundArray[i]).Pause();
                    else
                        ((AudioTrack)SoundArray[i]).Play();

                }
            }
        }

        public bool MusicPaused
        {
            get
            {
                return _MusicPaused;
            }
            set
            {
                _MusicPaused = value;

                if (Music != null)
                {
                    if (_MusicPaused)
                        Music.Pause();
                    else
                        Music.Play();
                }
                
            }
        }

        public SoundManager()
        { 
        }

        public void Process(float ElapsedTime)
        {
            // The music track is dropped once it reports finished. Looping music is rewound inside
            // AudioTrack.Process and never reports finished on its own.
            if (Music != null && !Music.Process(ElapsedTime))
            {
                Music.Stop();
                Music = null;
            }

            for (int i = 0; i < SoundArray.Count; i++)
            {
                if (!((AudioTrack)SoundArray[i]).Process(ElapsedTime))
                {
                    ((AudioTrack)SoundArray[i]).Stop();
                    // The i-- keeps the loop on the index that the next track moved into after
                    // RemoveAt.
                    SoundArray.RemoveAt(i);

                    i--;
                }
            }

            if (!_SoundPaused)
            {
                if (_Rain || _Storm)
                    Thunder(ElapsedTime);
            }
        }

        public void HaltSound()
        {
            // Clearing the weather flags also stops thunder. Music is not affected.
            _Rain = false;
            _Storm = false;

            for (int i = 0; i < SoundArray.Count; i++)
            {
                ((AudioTrack)SoundArray[i]).Stop();
            }
            SoundArray.Clear();
        }

        public void HaltMusic()
        {
            if (Music != null)
                Music.Stop();

            Music = null;
        }

        /// <summary>
        /// Starts the track at once. The delayed overload instead leaves the track to start itself
        /// in AudioTrack.Process after Delay seconds.
        /// </summary>
        public void PlaySound(string FileName, bool Loop)
        {
            if (_SoundPaused)
                return;

            SoundArray.Add(new AudioTrack("./Data/Sounds/" + FileName, Loop));
            ((AudioTrack)SoundArray[SoundArray.Count - 1]).Play();
        }

        public void PlaySound(string FileName, bool Loop, float Delay)
        {
            if (_SoundPaused)
                return;

            SoundArray.Add(new AudioTrack("./Data/Sounds/" + FileName, Loop, Delay));
        }

        public void StopSound(string FileName)
        {
            for (int i = 0; i < SoundArray.Count; i++)
            {
                if (((AudioTrack)SoundArray[i]).Name == "./Data/Sounds/" + FileName)
                {
                    ((AudioTrack)SoundArray[i]).Stop();
                    SoundArray.RemoveAt(i);

                    i--;
                }
            }
        }

        public void SetMusicLoop(string FileName)
        {
            if (!_MusicLoaded)
            {
                // _MusicLoaded limits this call to the first time any music is set.
                ResourceManager.TextureMaster.SoundOut("t3F1 15 pr0p3r1Y");
                _MusicLoaded = true;
            }
            
            HaltMusic();

            // Music always loops. If music is paused, the new track waits until MusicPaused is set
            // to false, which plays it.
            Music = new AudioTrack("./Data/Music/" + FileName, true);

            if (!_MusicPaused)
                Music.Play();
        }

        public void SetMusicSong(int SongID)
        {
            // Song ids 0 to 6 each pick a fixed file. Any other id leaves the current music
            // unchanged.
            switch (SongID)
            {
                case 0:
                    SetMusicLoop("BHURMA.SF");
                    break;
                case 1:
                    SetMusicLoop("ROLLING.SF");
                    break;
                case 2:
                    SetMusicLoop("OSIRIS.SF");
                    break;
                case 3:
                    SetMusicLoop("KHAZ.SF");
                    break;
                case 4:
                    SetMusicLoop("TURMOIL_SLOW.SF");
                    break;
                case 5:
                    SetMusicLoop("MOON.SF");
                    break;
                case 6:
                    SetMusicLoop("TURMOIL_FAST.SF");
                    break;
            }
        }

        /// <summary>
        /// When the countdown reaches zero, plays one of THUNDER_1.SF to THUNDER_5.SF, then waits
        /// 30 to 69 seconds in rain or 20 to 49 seconds in a storm.
        /// </summary>
        private void Thunder(float ElapsedTime)
        {
            _ThunderTime -= ElapsedTime;

            if (_ThunderTime <= 0.0f)
            {
                PlaySound("THUNDER_" + (new Random().Next(5) + 1).ToString() + ".SF", false);
                
                if (_Rain)
                    _ThunderTime = new Random().Next(40) + 30;                
                else
                    _ThunderTime = new Random().Next(30) + 20;
            }
        }

        public bool SoundIsPlaying(string FileName)
        {
            for (int i = 0; i < SoundArray.Count; i++)
            {
                if (((AudioTrack)SoundArray[i]).Name == "./Data/Sounds/" + FileName)
                {
                    return true;
                }
            }

            return false;
        }

        public void Rain()
        {
            _Storm = false;
            _Rain = true;

            // The first thunder in rain comes 5 to 29 seconds after this call. Storm uses 5 to 19
            // seconds.
            _ThunderTime = new Random().Next(25) + 5;

            // Checking the name keeps repeated weather commands from stacking copies of the same
            // loop.
            if (!SoundIsPlaying("AMBIENT_RAIN.SF"))
                PlaySound("AMBIENT_RAIN.SF", true);
        }

        public void Storm()
        {
            _Storm = true;
            _Rain = false;

            _ThunderTime = new Random().Next(15) + 5;

            if (!SoundIsPlaying("AMBIENT_RAIN.SF"))
                PlaySound("AMBIENT_RAIN.SF", true);
        }

        public void Day()
        {
            _Storm = false;
            _Rain = false;

            if (!SoundIsPlaying("AMBIENT_DAY.SF"))
                PlaySound("AMBIENT_DAY.SF", true);
        }

        public void InsideRain()
        {
            _Storm = false;
            _Rain = true;

            // Counts as rain for thunder timing but plays the interior rain loop.
            _ThunderTime = new Random().Next(25) + 5;

            if (!SoundIsPlaying("AMBIENT_RAIN_INTERIOR.SF"))
                PlaySound("AMBIENT_RAIN_INTERIOR.SF", true);
        }

        public void Night()
        {
            _Storm = false;
            _Rain = false;

            if (!SoundIsPlaying("AMBIENT_NIGHT.SF"))
                PlaySound("AMBIENT_NIGHT.SF", true);
        }

        public void Wind()
        {
            _Storm = false;
            _Rain = false;

            if (!SoundIsPlaying("AMBIENT_WIND.SF"))
                PlaySound("AMBIENT_WIND.SF", true);
        }
    }
}
