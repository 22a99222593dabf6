/*
 * Plays a stored course video. The constructor shows a loading label and starts SetPlayer, which
 * resolves the file's path. On Android, SetPlayer hands that path to a native activity and pops
 * this page. Elsewhere it adds a VideoPlayer to the grid, and a playback failure asks whether to
 * delete the file.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using eduReader.Helpers;
using Octane.Xam.VideoPlayer;
using Octane.Xam.VideoPlayer.Events;
using Xamarin.Forms;

namespace eduReader.Views.ReaderPartials
{
    public partial class VideoViewPage : ContentPage
    {
        public ContentPage ReturnPage;
        private string FileLocation { get; set; }
        private bool _isLoading { get; set; }
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public VideoViewPage(string FileName)
        {
            IsLoading = true;
            InitializeComponent();
            // SetPlayer is not awaited, so the label below is added and the constructor returns
            // before the path lookup finishes.
            SetPlayer(FileName);
            // The label sits at row 0, column 0; the player added later has no row or column, so
            // it lands in that same cell.
            grdVideoPlayer.Children.Add(
                new Label {
                    Text = "Loading video. Please wait...",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center }, 0, 0);
        }

        public async void SetPlayer(string FileName)
        {
            FileLocation = await StorageHelper.GetMediaItemFileLocation(FileName);
            if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    var videoUri = FileLocation;
                    var intentType = "VideoViewPage";
                    DependencyService.Register<INativePages>();
                    DependencyService.Get<INativePages>().StartActivityInAndroid(videoUri, intentType);
                    // Removes this page once the native activity starts; any exception here is
                    // caught and discarded, so IsLoading then stays true.
                    await Navigation.PopAsync();
                    IsLoading = false;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                var Video = new VideoPlayer(FileLocation, true)
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Video.Failed += Video_Failed;
                IsLoading = false;
                grdVideoPlayer.Children.Add(Video);
            }
            
        }

        private async void Video_Failed(object sender, VideoPlayerErrorEventArgs e)
        {
            if (await DisplayAlert("Error", "Something Went Wrong While Trying To Display The Video, Would You Like To Remove It?", "Yes", "No"))
            {
                // Deletes the path that SetPlayer resolved, passing "VIDEO" as the media type.
                StorageHelper.DeleteMediaFile(FileLocation, "VIDEO");
            }
        }

        /// <summary>
        /// This hides the inherited event, so subscribers reached through the base type or its
        /// interface get no IsLoading notifications.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public new void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
