/*
 * Shows a book in a CustomWebView with a page slider, a page-number box and previous/next arrows.
 * It keeps those controls in sync with the web view's current page. Android reports each page
 * change through the view's Navigated URL, and iOS sends it as an "Update" message. Both are
 * parsed by ParseNavigationUrl, which moves the slider and entry, shows or hides the Media and
 * Assessments toolbar items, and caches the position. Page jumps go back the other way: as a
 * MessagingCenter message on iOS, or as a JavaScript call through view.Eval elsewhere. A flag
 * stops teardown in OnDisappearing while a child page is pushed.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Newtonsoft.Json;

using eduReader.Helpers;
using eduReader.Models;
using eduReader;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Slider = Xamarin.Forms.Slider;
using Entry = Xamarin.Forms.Entry;
using NavigationPage = Xamarin.Forms.NavigationPage;
using eduReader.Views.ReaderPartials;

namespace eduReader.Views
{
    public class WebViewPageCS : ContentPage
    {
        /// <summary>
        /// Filled from the four '&amp;'-separated fields after '#' in a navigation URL, in this
        /// order: PageNumber, PDFPosition, Offset, PDFTotal.
        /// </summary>
        int PageNumber, PDFPosition, PDFTotal, Offset; 
        /// <summary>
        /// Set while the code itself assigns slide.Value, so that assignment does not show the
        /// scrub label or trigger a page jump.
        /// </summary>
        bool IgnoreValueChangeEvent = false;
        /// <summary>
        /// Each slider value change sets this to 300 ms ahead; a delayed ValueChanged handler jumps
        /// only once the current time has passed it.
        /// </summary>
        DateTime LastDragUpdate;
        /// <summary>
        /// True while a child page is being pushed, so OnDisappearing does not tear down the
        /// reader.
        /// </summary>
        bool IgnoreDissapearing;

        CustomWebView view;

        Slider slide;
        Label pageLabel;
        Entry numEntry;

        Label scrobbingLabel;

        string StockCode { get; set; }
        string BookTitle { get; set; }

        /// <summary>
        /// Page numbers checked by ParseNavigationUrl to decide whether the matching toolbar item
        /// is shown.
        /// </summary>
        List<int> ListOfBookMediaPages { get; set; }
        List<int> ListOfBookAssessmentPages { get; set; }

        ToolbarItem MediaToolbarItem { get; set; }
        ToolbarItem AssessmentToolbarItem { get; set; }

        Image PreviousImage { get; set; }
        Image NextImage { get; set; }

        public WebViewPageCS(string FileURL, string Password, string StockCodeValue, string Offset, string Title)
        {

            StockCode = StockCodeValue;
            BookTitle = Title;
            NavigationPage.SetTitleIcon(this, "");

            // The cached position is used as the starting page handed to the web view, or page 1
            // if nothing is cached for this stock code.
            var bookPagePosition = Database.GetCachedBookPosition(StockCode);
            int pageNum = bookPagePosition != null ? bookPagePosition.PageNumber : 1;

            ListOfBookMediaPages = new List<int>();


            slide = new Slider { VerticalOptions = LayoutOptions.Center };

            slide.ValueChanged += Slide_ValueChanged;

            // PropertyChanging fires before ValueChanged, so the deadline is already set when the
            // delayed handler checks it.
            slide.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == "Value" && !IgnoreValueChangeEvent)
                {
                    scrobbingLabel.IsVisible = true;
                    LastDragUpdate = DateTime.Now.AddMilliseconds(300);
                }
                    

            };

            var Numstacklayout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };

            numEntry = new Entry { Keyboard = Keyboard.Numeric, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Only text that parses as an int is sent as a jump; anything else is ignored.
            numEntry.Completed += (s, e) =>
            {
                int PageValue = 0;
                if (int.TryParse(numEntry.Text, out PageValue) == true)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send<string>(Convert.ToString(PageValue), "UpdatePageNumber");
                    }
                    else
                    {
                        view.Eval($"jumpingpage('{PageValue}')");
                    }

                }
            };

            numEntry.TextChanged += (s, e) =>
            {
                // Removes any decimal point, so the numeric keyboard still leaves a whole page
                // number.
                if (numEntry.Text.Contains("."))
                {
                    numEntry.Text = numEntry.Text.Replace(".", "");
                }
            };

            numEntry.Focused += (s, e) =>
            {
                // Clears the box on focus so a new page number can be typed without deleting the
                // old one.
                numEntry.Text = "";
            };

            pageLabel = new Label { Text = "/0", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };

            Numstacklayout.Children.Add(numEntry);
            Numstacklayout.Children.Add(pageLabel);


            var PageBarGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand};
            // Star widths of 1, 2 and 1 give the centre page-number column half of the bar and
            // each arrow a quarter.
            PageBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            PageBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            PageBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            PreviousImage = new Image
            {
                Source = "chev_left.png",
                WidthRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            NextImage = new Image
            {
                Source = "chev_right.png",
                WidthRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            PageBarGrid.Children.Add(PreviousImage, 0, 0);
            PageBarGrid.Children.Add(Numstacklayout, 1, 0);
            PageBarGrid.Children.Add(NextImage ,2, 0);

            view = new CustomWebView
            {
                Uri = FileURL,
                Password = Password,
                Offset = Offset,
                Title = Title,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                PageNumber = pageNum.ToString()
            };


            // Overlay shown in the middle of the page while the slider is dragged, showing the
            // page that would be opened.
            scrobbingLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                Text = "",
                FontSize = 32,
                MinimumHeightRequest = 100,
                MinimumWidthRequest = 100,
                HeightRequest = 100,
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };


            var MainGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // Both children are in the default cell, so the scrub label sits on top of the web
            // view.
            MainGrid.Children.Add(view);
            MainGrid.Children.Add(scrobbingLabel);

            var NewStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            NewStack.Children.Add(MainGrid);
            NewStack.Children.Add(slide);
            NewStack.Children.Add(PageBarGrid);

            Content = NewStack;

           


            // On Android the page state comes from the URL of each navigation, so every Navigated
            // event is parsed.
            if(Device.RuntimePlatform == "Android")
                view.Navigated += UrlChangeEvent;

            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Subscribe<string>(this, "Update", (val) =>
                {

                    ParseNavigationUrl(val);

                });
            }
            // The lists filled here are what ParseNavigationUrl checks when it decides which
            // toolbar items to show.
            SetupToolbarItems();
            GetMediaItemsForProduct();
            GetAssessmentPagesOfProduct();
            SetupNextPrev();

        }

        public void SetupNextPrev()
        {
            var NextGestureRecognizer = new TapGestureRecognizer();
            NextGestureRecognizer.Tapped += (s, e) =>
            {
                // On iOS, paging is requested by message; elsewhere a JavaScript function in the
                // loaded page is called.
                if (Device.RuntimePlatform == "iOS")
                {
                    MessagingCenter.Send<string>("", "NextPage");
                }
                else
                {
                    view.Eval("onNextPage()");
                }
            };
            NextImage.GestureRecognizers.Add(NextGestureRecognizer);

            var PreviousGestureRecognizer = new TapGestureRecognizer();
            PreviousGestureRecognizer.Tapped += (s, e) =>
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    MessagingCenter.Send<string>("", "PreviousPage");
                }
                else
                {
                    view.Eval("onPrevPage()");
                }
            };
            PreviousImage.GestureRecognizers.Add(PreviousGestureRecognizer);
        }

        public void GetMediaItemsForProduct()
        {
            List<MediaItemPageDisplayType> AllMediaItemsForProduct = Database.GetMediaItemLinksOfProduct(StockCode);

            ListOfBookMediaPages = AllMediaItemsForProduct.Select(X => X.PageNumber).ToList();

        }

        public void GetAssessmentPagesOfProduct()
        {

            // Distinct keeps each page once even if several stored splits are on the same page.
            ListOfBookAssessmentPages = Database.GetStoredAssessmentSplitsOfProduct(StockCode).Select(x => x.PageNumber).Distinct().ToList();

        }

        void ShowMenu(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Pushing a page makes this one disappear; the flag keeps OnDisappearing from
                // clearing Content meanwhile.
                IgnoreDissapearing = true;
                await Navigation.PushAsync(new AddNotePage(StockCode, PageNumber, BookTitle) { Title = "Add Note" });
                IgnoreDissapearing = false;
            });
        }

        void ParseNavigationUrl(string NavURL)
        {
            // URLs with no '#' are ignored; when there is one, the fragment needs at least four
            // integer fields.
            if (NavURL != null && NavURL.IndexOf('#') != -1)
            {
                var items = NavURL.Substring(NavURL.IndexOf('#') + 1).Split('&');

                PageNumber = Convert.ToInt32(items[0]);
                PDFPosition = Convert.ToInt32(items[1]);
                Offset = Convert.ToInt32(items[2]);
                PDFTotal = Convert.ToInt32(items[3]);

                // Example: PDFTotal 120 and Offset 4 give a slider range of 0 to 116 and a label
                // of "/116".
                slide.Maximum = PDFTotal - Offset;
                slide.Minimum = 0;

                // The flag wraps the assignment so this update does not loop back into a page
                // jump.
                IgnoreValueChangeEvent = true;
                slide.Value = PageNumber;
                IgnoreValueChangeEvent = false;

                pageLabel.Text = "/" + (PDFTotal - Offset);
                // Page 0 or less leaves the entry and toolbar items as they were; the slider shows
                // that range as "Pre".
                if (PageNumber > 0)
                {
                    numEntry.Text = PageNumber.ToString();

                    if (ListOfBookMediaPages.Contains(PageNumber))
                    {
                        ShowPageHasMedia();
                    }
                    else
                    {
                        HidePageHasMedia();
                    }

                    if (ListOfBookAssessmentPages.Contains(PageNumber))
                    {

                        ShowPageHasAssessment();

                    }
                    else
                    {
                        HidePageHasAssessment();
                    }
                }


                try
                {
                    // Saves PDFPosition, not PageNumber, and the constructor reads it back as the
                    // starting page; a storage failure is ignored so navigation goes on.
                    Database.StoreBookLocation(new BookPagePositionCache { PageNumber = PDFPosition, StockCode = StockCode });
                }
                catch (Exception)
                {
                    // do nothing here. 
                }
            }
        }

        void SetupToolbarItems()
        {
            ToolbarItems.Add(new ToolbarItem(
                "Add Note", "pencil.png", () =>
                {
                    ShowMenu(null);
                }, 0, 0));


            ToolbarItems.Add(new ToolbarItem(
                "Options", "ellipsis_v.png" , () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IgnoreDissapearing = true;
                        await Navigation.PushAsync(new ReaderOptionsView(StockCode, PageNumber));
                        IgnoreDissapearing = false;
                    });
                }, 0, 0));
            // The Media and Assessments items are created here but not added; the Show and Hide
            // methods add or remove them per page.
            MediaToolbarItem = new ToolbarItem(
                "Media", "play_circle_o.png", () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IgnoreDissapearing = true;
                        await Navigation.PushAsync(new BookMediaCollectionPage(StockCode, PageNumber, true));
                        IgnoreDissapearing = false;
                    });
                }, 0, 0);

            AssessmentToolbarItem = new ToolbarItem(
                "Assessments", "ass.png", () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IgnoreDissapearing = true;
                        await Navigation.PushAsync(new BookAssessmentCollectionPage(StockCode, PageNumber), true);
                        IgnoreDissapearing = false;
                    });
                }, 0, 0);


        }

        void ShowPageHasMedia()
        {
            // Removing first keeps the item from being added twice; Remove does nothing if the
            // item is absent.
            ToolbarItems.Remove(MediaToolbarItem);
            ToolbarItems.Add(MediaToolbarItem);
        }

        void HidePageHasMedia()
        {
            ToolbarItems.Remove(MediaToolbarItem);
        }


        void ShowPageHasAssessment()
        {
            ToolbarItems.Remove(AssessmentToolbarItem);
            ToolbarItems.Add(AssessmentToolbarItem);
        }

        void HidePageHasAssessment()
        {
            ToolbarItems.Remove(AssessmentToolbarItem);
        }
            
        void UrlChangeEvent(object sender, WebNavigatedEventArgs e)
        {
            
            ParseNavigationUrl(e.Url);
        }

        private async void Slide_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Example of the debounce: with value changes at 0 ms and 100 ms, the deadline becomes
            // 400 ms. The first handler wakes at 320 ms and skips. The second wakes at 420 ms and
            // jumps once.
            if (!IgnoreValueChangeEvent)
            {
                // The slider is continuous, so the value is rounded to a whole page before it is
                // shown or sent.
                double NewPageValueFromScrob = Math.Round(e.NewValue);

                if (NewPageValueFromScrob > 0)
                {
                    scrobbingLabel.Text = "" + NewPageValueFromScrob;
                    
                }
                else
                {
                    // A value that rounds to 0 shows "Pre" and clears the entry, but the jump is
                    // still sent with 0.
                    scrobbingLabel.Text = "Pre";
                }

                // Waits a bit longer than the 300 ms deadline, so only a handler with no later
                // drag movement passes the check.
                await Task.Delay(320);

                if (DateTime.Now > LastDragUpdate)
                {
                    if (NewPageValueFromScrob > 0)
                    {
                        numEntry.Text = Convert.ToString(NewPageValueFromScrob);
                    }
                    else
                    {
                        numEntry.Text = "";
                    }

                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send<string>(Convert.ToString(NewPageValueFromScrob), "UpdatePageNumber");
                    }
                    else
                    {
                        view.Eval($"jumpingpage('{NewPageValueFromScrob}')");
                    }

                    scrobbingLabel.IsVisible = false;
                }

            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Skipped while a child page is pushed, so returning from it finds the reader still
            // intact.
            if (!IgnoreDissapearing)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS, the viewer is told to close and the "Update" subscription is
                    // removed, so the page no longer gets page messages.
                    MessagingCenter.Send<string>("", "ViewerClose");
                    MessagingCenter.Unsubscribe<string>(this, "Update");

                }
                // Drops the web view and controls; the page is not rebuilt afterwards.
                Content = null;
                GC.Collect();
            }
            
        }
    }
}
