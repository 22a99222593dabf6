/*
 * Plays one media item's audio through the platform IAudio service and mirrors its progress on a
 * slider. The constructor fills in the title and description and starts loading the file. It also
 * starts a one-second timer that copies the duration and position into the slider, and it wires
 * the buttons and slider to the service. When the page disappears the timer ends, and the service
 * is cleaned up unless background play is on.
 */
using eduReader.Helpers;
using eduReader.Models;
using System;
using Xamarin.Forms;

namespace eduReader.Views.ReaderPartials
{
    public partial class AudioPlayerPage : ContentPage
    {
        IAudio audioDependency;
        /// <summary>
        /// A value of -1 means not read yet. The duration is queried on each tick until it differs
        /// from -1, then kept.
        /// </summary>
        double audioDuration = -1;
        double audioPosition = -1;

        /// <summary>
        /// Set while the timer writes to the slider, so those writes are not sent back to the
        /// service as seeks.
        /// </summary>
        bool ignoreSliderChanges = false;
        bool playInBackground = false;
        bool runTimer = true;

        public AudioPlayerPage(MediaItemPageDisplayType mediaItem)
        {
            InitializeComponent();

            txtTitle.Text = mediaItem.Title;
            txtDescription.Text = mediaItem.Description;

            audioDependency = DependencyService.Get<IAudio>();

            // BootstrapPlayer is async and not awaited, so the timer can tick before the file
            // starts; the -1 checks cover that.
            BootstrapPlayer(mediaItem.FileName);
            GetPlayerPositionAndTime();

            btnPause.Clicked += (s, e) =>
            {
                audioDependency.PauseAudioFile();
            };

            btnPlay.Clicked += (s, e) =>
            {
                audioDependency.PlayAudioFile();
            };

            btnStop.Clicked += (s, e) =>
            {
                audioDependency.StopAudioFile();
            };

            sldSongPosition.ValueChanged += (s, e) =>
            {
                if (!ignoreSliderChanges)
                {
                    // The slider value is rounded before seeking, e.g. 41.6 becomes 42.
                    int newPosition = Convert.ToInt32(Math.Round(e.NewValue));
                    audioDependency.SetSongPosition(newPosition);
                }
            };

            tglBackgroundAudio.Toggled += (s, e) =>
            {
                playInBackground = e.Value;
            };
        }

        public async void BootstrapPlayer(string file)
        {
            try
            {
                string playerFilePath = await StorageHelper.GetMediaItemFileLocation(file);

                // Bootstrap player
                audioDependency.StartAudioFile(playerFilePath);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "An error has occured while trying to play the sound file, please try again", "OK");
            }
        }

        public void GetPlayerPositionAndTime()
        {
            Device.StartTimer(new TimeSpan(0, 0, 0, 1), () =>
            {
                ignoreSliderChanges = true;

                if (audioDuration == -1)
                {
                    audioDuration = audioDependency.GetSongDuration();

                    if (audioDuration != -1)
                    {
                        sldSongPosition.Maximum = audioDuration;
                    }
                }

                audioPosition = audioDependency.GetSongPosition();

                if (audioPosition != -1)
                {
                    sldSongPosition.Value = audioPosition;
                }
                else
                {
                    sldSongPosition.Value = 0;
                }

                ignoreSliderChanges = false;

                // Device.StartTimer repeats while this returns true, so OnDisappearing ends
                // polling.
                return runTimer;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            runTimer = false;

            // Skipping Cleanup here lets the audio keep playing after the page closes.
            if (!playInBackground)
            {
                audioDependency.Cleanup();
            }
        }
    }
}
