/*
 * Shows one dictionary entry. The word's font size is fitted to the page width each time the page
 * is sized. A web search button for the word is wired up only after a connectivity check succeeds.
 */
using eduReader.Helpers;
using eduReader.Models;
using System;
using Xamarin.Forms;

namespace eduReader.Views.OptionPartials
{
	public partial class DictionaryWordPage : ContentPage
	{
        DictionaryDefinition Definition { get; set; }

        public DictionaryWordPage (DictionaryDefinition def)
		{
			InitializeComponent ();

            Definition = def;

            SetupSearchButton();
        }

        /// <summary>
        /// This is async void, so the constructor does not wait for it and the page can show before
        /// the check ends. If there is no connection, nothing changes.
        /// </summary>
        private async void SetupSearchButton()
        {
            if (await ConnectivityHelper.IsConnected())
            {
                btnSearchWeb.Clicked += (sender, e) =>
                {
                    var word = Definition.Word.Trim().ToLower().Replace(' ', '+');

                    Device.OpenUri(new Uri(string.Format("https://www.google.com/search?q={0}", word)));
                };

                btnSearchWeb.IsVisible = true;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Three quarters of the width is split across the characters. A width of 400 and a
            // 5-letter word give 300 / 5 = 60, which is then capped to 40.
            var fontWidthPct = (width - (width / 4)) / Definition.Word.Length;

            fontWidthPct = fontWidthPct < 40 ? fontWidthPct : 40;

            txtWord.Text = Definition.Word;
            txtWord.FontSize = fontWidthPct;
            txtWord.IsVisible = true;

            txtDefinition.Text = Definition.Description;
            txtDefinition.IsVisible = true;

        }
    }
}
