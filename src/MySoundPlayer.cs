/*
 * Wraps a SoundPlayer for the metronome click: the constructor sets up the sound path once,
 * logging any failure, and PlayOnce starts playback, which SoundPlayer.Play does without blocking
 * the caller.
 */
using System;
using System.Media;

namespace WPFMetronom
{
    class MySoundPlayer
    {
        SoundPlayer mspPlayer;
        public MySoundPlayer()
        {
            DoPlayer();
        }

        void DoPlayer()
        {
            try
            {
                // The sound is read from the executable's folder, whatever the current directory.
                mspPlayer = new SoundPlayer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metronome.wav"));
                
                
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }
        public void PlayOnce()
        {
            mspPlayer.Play();
        }
    }
}
