/*
 * Plays a sound file on a BackgroundWorker thread so the caller is not blocked. One sound plays at
 * a time, and any playback error is kept in PlayException instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Media;

namespace Core.Setting.Tools
{
    internal class  BackgroundPlayer : BackgroundWorker
    {
        bool isPlaying = false;
        SoundPlayer player = new SoundPlayer();
        public Exception PlayException;
        public BackgroundPlayer()
            : base()
        {
            WorkerSupportsCancellation = true;
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                // PlaySync blocks this worker thread while the sound plays; afterwards isPlaying
                // is cleared so the next Play can start.
                player.PlaySync();
            }
            catch (Exception ex)
            {
                PlayException = ex;
            }
            isPlaying = false;
        }
        public bool Play(string soundLocation)
        {
            // A call while a sound is playing returns true without changing the sound.
            if (isPlaying)
                return true;
            PlayException = null;
            try
            {
                player.SoundLocation = soundLocation;
                isPlaying = true;
                RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                // Failure to set the location or start the worker is reported as false, with the
                // exception kept.
                isPlaying = false;
                PlayException = ex;
                return false;
            }
        }
        public void Stop()
        {
            player.Stop();
            CancelAsync();
            isPlaying = false;
        }
    }
}
