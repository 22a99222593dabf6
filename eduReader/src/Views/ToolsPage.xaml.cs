/*
 * A menu page that attaches a tap recognizer to each of four elements, and each tap pushes a new
 * tool page with animation. The back button is intercepted so Android asks before closing the app
 * through a platform service. A garbage collection is forced whenever the page disappears.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using eduReader.Helpers;

namespace eduReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolsPage : ContentPage
    {

        private bool IgnoreDissapearing { get; set; }

        public ToolsPage()
        {
            InitializeComponent();
            IgnoreDissapearing = false;

			//***Open Calculator***
			var CalculatorSettings = new TapGestureRecognizer ();
			CalculatorSettings.Tapped += async (object sender,EventArgs e ) => {
				// Only iOS gets its own calculator page, and every other platform uses the shared
				// one.
				if (Device.RuntimePlatform == Device.iOS) {
					IgnoreDissapearing = true;
					await Navigation.PushAsync (new OptionPartials.CalculatorPage_iOS (), true);
					IgnoreDissapearing = false;
				} else {
					IgnoreDissapearing = true;
					await Navigation.PushAsync (new OptionPartials.CalculatorPage (), true);
					IgnoreDissapearing = false;
				}
			};

			btnOpenCalculator.GestureRecognizers.Add (CalculatorSettings);

			//***Open Dictionary***
			var DictionarySettings = new TapGestureRecognizer ();
			DictionarySettings.Tapped += async (object sender,EventArgs e ) => {
					IgnoreDissapearing = true;
					await Navigation.PushAsync (new OptionPartials.DictionaryPage (), true);
					IgnoreDissapearing = false;
			};

			btnOpenDictionary.GestureRecognizers.Add (DictionarySettings);

			//***Open Tasks***
			var TasksSettings = new TapGestureRecognizer ();
			TasksSettings.Tapped += async (object sender,EventArgs e ) => {
				IgnoreDissapearing = true;
				await Navigation.PushAsync (new OptionPartials.TasksPage (), true);
				IgnoreDissapearing = false;
			};

			btnOpenTasks.GestureRecognizers.Add (TasksSettings);

			//***Open Periodic Table***
			var PeriodicTableSettings = new TapGestureRecognizer ();
			PeriodicTableSettings.Tapped += async (object sender,EventArgs e ) => {
				IgnoreDissapearing = true;
				await Navigation.PushAsync (new OptionPartials.PeriodicTablePage (), true);
				IgnoreDissapearing = false;
			};

			btnOpenPeriodicTable.GestureRecognizers.Add (PeriodicTableSettings);
        }

		protected override void OnDisappearing () {
			base.OnDisappearing ();
			// Forces a collection each time this page leaves view, which includes when a tool page
			// is pushed over it.
			GC.Collect ();
		}

		protected override bool OnBackButtonPressed(){
			if (Device.RuntimePlatform == Device.Android) {
				// The override must return synchronously, so the alert is queued on the UI thread
				// and its answer arrives after true has already been returned.
				Device.BeginInvokeOnMainThread (async () => {
					if (await DisplayAlert ("Warning", "Do You Really Want To Exit?", "Yes", "No")) {
						// Answering "No" leaves the app open on this page.
						DependencyService.Get<ICloseAndroid>().CloseApp();
					}
				});
			}
			// Returning true consumes the back press on every platform, so the default back
			// navigation never runs and outside Android the press does nothing.
			return true;
		}
    }
}
