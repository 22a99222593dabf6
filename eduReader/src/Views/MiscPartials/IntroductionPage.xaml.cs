/*
 * Builds a six-slide introduction carousel and handles the taps that move through it or close it.
 * The constructor records whether this is the first run and sets a list of PageContent items as
 * the carousel's items. A tap on a slide either moves the carousel forward one position or, on the
 * last slide, ends the walkthrough. On a first run, ending sets the introduction-done flag and
 * replaces the app's main page with a login page inside a NavigationPage. Otherwise the page pops
 * itself off the modal stack, so it must have been pushed modally.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace eduReader.Views.MiscPartials
{
    /// <summary>
    /// Introduction walkthrough, shown on first start or when the user asks for it
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroductionPage : ContentPage
    {
        /// <summary>
        /// Decides how the walkthrough exits: true replaces the app's root page, false pops this
        /// modal page.
        /// </summary>
        public bool IsFirstTime { get; set; }

        public IntroductionPage(bool firstTime = false)
        {
            InitializeComponent();

            this.IsFirstTime = firstTime;

            // Each item's NextText is the label text that TestTapped compares with "Next". Only
            // the last item uses "Finish" and sets EndButton, so its slide is the only one whose
            // tap ends the walkthrough.
            var content = new List<PageContent>
            {
                new PageContent()
                {
                    PageImageSource = "intro1.png",
                    Heading = "Welcome to eduReader Mobile",
                    Description = "Swipe left or tap on `next` to continue.",
                    NextText = "Next",
                    EndButton = false
                },
                new PageContent()
                {
                    PageImageSource = "intro2.png",
                    Heading = "Online or Offline",
                    Description = "Once downloaded, you will have access to your content without an internet or wifi connection.",
                    NextText = "Next",
                    EndButton = false
                },
                new PageContent()
                {
                    PageImageSource = "intro3.png",
                    Heading = "Media Enriched",
                    Description = "Conveniently access audio, images, animations, interactions, videos and assessments without having to open your ebooks.",
                    NextText = "Next",
                    EndButton = false
                },
                new PageContent()
                {
                    PageImageSource = "intro4.png",
                    Heading = "Tools & Notes",
                    Description = "Scientific calculator, dictionaries, notes and a handy task list to assist you with your education.",
                    NextText = "Next",
                    EndButton = false
                },
                new PageContent()
                {
                    PageImageSource = "intro5.png",
                    Heading = "Assessments",
                    Description = "Prepare for your subjects by doing review questions.",
                    NextText = "Next",
                    EndButton = false
                },
                new PageContent()
                {
                    PageImageSource = "intro6.png",
                    Heading = "Support",
                    Description = "Our support team is always willing to help, feel free to contact us. \n\n email : support@readerapp.example \n tel : 000 000 0000",
                    NextText = "Finish",
                    EndButton = true
                }
            };

            // The carousel field is only usable after InitializeComponent has run, so this
            // assignment has to follow that call.
            carousel.ItemsSource = content;
        }

        // public class to handle the content
        public class PageContent
        {
            public string PageImageSource { get; set; }
            public string Heading { get; set; }
            public string Description { get; set; }
            public string NextText { get; set; }
            public bool EndButton { get; set; }
        }

        /// <summary>
        /// Moves forward on non-final slides and exits on the final one, judging only by the label
        /// text of the tapped layout.
        /// </summary>
        public async void TestTapped(object sender, EventArgs e)
        {
            // Expects the sender to be a StackLayout whose first child is a Label. Any text other
            // than exactly "Next", such as "Finish", takes the exit branch.
            if ((((sender as StackLayout).Children[0] as Label).Text) != "Next")
            {
                // clicked end button, hide it to give user the app back
                if (!this.IsFirstTime)
                {
                    // hide this content
                    await Navigation.PopModalAsync();
                }
                else
                {
                    // navigate to login page now
                    Helpers.Keys.IsIntroductionDone = true;
                    // Replacing MainPage removes this page and its navigation stack, so the login
                    // page becomes the new root with a fresh stack.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
            }
            else
            {
                // Only non-final slides show "Next", so in normal use this step stays within the
                // six items.
                this.carousel.Position += 1;
            }
        }

        /// <summary>
        /// Repeats the exit logic of TestTapped's end branch for a handler that receives no label
        /// text to check.
        /// </summary>
        private async void EndButton_Clicked(object sender, EventArgs e)
        {
            if (!this.IsFirstTime)
            {
                // hide this content
                await Navigation.PopModalAsync();
            }
            else
            {
                // navigate to login page now
                Helpers.Keys.IsIntroductionDone = true;
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
