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
                // The relative path is resolved against the current directory when the sound is
                // loaded, not against the executable's folder.
                string _resource = "metronome.wav"; 
                mspPlayer = new SoundPlayer(_resource);
                
                
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }
        public void PlayOnce()
        {
            // Play is asynchronous and restarts the sound on each call. If construction failed,
            // mspPlayer is null and this throws.
            mspPlayer.Play();
        }
    }
}
