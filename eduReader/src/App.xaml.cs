/*
 * Chooses the first screen at start-up: the login page inside a green-barred navigation page once
 * the introduction is marked done, otherwise the introduction page, then initialises the flow list
 * control.
 */
using Xamarin.Forms;
using eduReader.Helpers;
using eduReader.Views;
using eduReader.Views.MiscPartials;
using DLToolkit.Forms.Controls;

namespace eduReader
{
	public class App : Application
	{
		public App()
		{

			//Load default pages
			if (Keys.IsIntroductionDone)
			{
				MainPage = new NavigationPage(new Views.LoginPage())
				{
					BarTextColor = Color.White,
					BarBackgroundColor = Color.FromHex("#4CAF50")
				};
			}
			else
			{
				MainPage = new IntroductionPage(true);
			}
			FlowListView.Init();
        }

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
	}
}
