/*
 * Plays audio through one lazily created Android MediaPlayer, exposed to shared code through the
 * Xamarin.Forms dependency service. StartAudioFile must run first: it creates the player, or
 * resets the existing one, then loads the URI and prepares it. The other methods act on that same
 * player.
 */
using Android.OS;
using Android.Util;
using Android.Support.V4.Media;
using Android.Media;
using Android.Media.Session;
using eduReader.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(eduReader.Droid.AudioService))]
namespace eduReader.Droid
{
	public class AudioService : IAudio
	{
		protected MediaPlayer player;

        public AudioService()
        {
		}

        public void StartAudioFile(string uri)
		{
			if (player == null)
			{
				this.player = new MediaPlayer();
				// The handler is attached only once, when the player is created, but it fires
				// after every later Prepare, so each StartAudioFile call begins playing
				// automatically.
				this.player.Prepared += (s, e) =>
				{
					this.player.Start();
				};
				this.player.Error += (s, e) => {
				};
			}
			else
			{
				// Reset puts the player back in the idle state so that SetDataSource is accepted
				// again.
				this.player.Reset();
			}
			this.player.SetDataSource(uri);
			this.player.Prepare();
		}

		public void PauseAudioFile()
		{
			this.player.Pause();
		}
		public void StopAudioFile()
		{
			this.player.Pause();
			// Stop is done as a pause plus a seek to zero, so the player stays prepared and
			// PlayAudioFile plays again from the start.
			this.player.SeekTo(0);
		}

		public void PlayAudioFile()
		{
			this.player.Start();
		}

		public double GetSongDuration()
		{
			// Returns -1 when no player exists and also while playback is paused.
			if (this.player != null)
			{
                if (this.player.IsPlaying == true)
                {
					return this.player.Duration;
				}
				return -1;
			}
			else
			{
				return -1;
			}
		}

		public double GetSongPosition()
		{
			if(this.player != null)
			{
				if (this.player.IsPlaying == true) {
					return this.player.CurrentPosition;
				}
				return -1;
			}
			else
			{
				{
					return -1;
				}
			}
		}

		public void SetSongPosition(int newPosition)
		{
			this.player.SeekTo(newPosition);
		}

		public void Cleanup()
		{
			this.player.Stop();
			this.player.Reset();
		}
	}
}
