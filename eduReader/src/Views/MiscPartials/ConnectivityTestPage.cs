/*
 * Runs four connection checks in turn when the start button is pressed and shows a Yes or No label
 * beside each one. The page is its own binding context, so setting TestStarted raises
 * PropertyChanged and shows the results area bound to it. Each check is awaited before the next
 * one starts.
 */
using System;
using eduReader.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views.MiscPartials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectivityTestPage : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        bool _testStarted { get; set; }

        public bool TestStarted
        {
            get { return _testStarted; }
            set
            {
                _testStarted = value;
                OnPropertyChanged("TestStarted");
            }
        }

        public ConnectivityTestPage(bool firstTime = false)
        {
            InitializeComponent();
            // Binding to the page itself lets the markup read TestStarted; without this the
            // results area stays hidden.
            BindingContext = this;


            btnStartTest.Clicked += btnStartTest_Clicked;
        }


        async void btnStartTest_Clicked(object sender, EventArgs e)
        {
            // Hiding the start area removes the button while the checks run, so it can't be
            // pressed again until the last check ends.
            stckStart.IsVisible = false;

            TestStarted = true;
            var isConnected = ConnectivityHelper.IsOnMobileNetwork();
            // Yes and No share one grid cell, and setting them as opposites shows exactly one of
            // them per step.
            lblYes1.IsVisible = isConnected;
            lblNo1.IsVisible = !isConnected;

            // Unlike the first check, this one and the two after it are awaited.
            var site = await ConnectivityHelper.CanConnectToWebsite();
            lblYes2.IsVisible = site;
            lblNo2.IsVisible = !site;

            var api = await ConnectivityHelper.CanConnectToApi();
            lblYes3.IsVisible = api;
            lblNo3.IsVisible = !api;

            var data = await ConnectivityHelper.TestDownloadCapability();
            lblYes4.IsVisible = data;
            lblNo4.IsVisible = !data;

            stckStart.IsVisible = true;
        }

        public void OnPropertyChanged (string propertyName)
        {
            PropertyChanged?.Invoke (this, new System.ComponentModel.PropertyChangedEventArgs (propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
