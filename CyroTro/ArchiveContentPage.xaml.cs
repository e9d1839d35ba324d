/*
 * Shows a paged list of Evaluation items under one of two filters, loaded from
 * NetworkManager.Instance. Tapping a filter control sets the toEvaluate/evaluated pair and calls
 * StyleFilter(false), which restyles the two tabs and reloads the first page into the shared
 * elements collection. When the last row scrolls into view and a next-page URL is known,
 * StyleFilter(true) appends the following page instead. The first load is made in OnAppearing, and
 * tapping a row pushes a detail page for that item's pk.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class ArchiveContentPage : ContentPage
    {
        /// <summary>
        /// The constructor and the two filter handlers always set these as an opposite pair.
        /// StyleFilter tests toEvaluate first, so that flag decides which list is fetched.
        /// </summary>
        private bool toEvaluate = true, evaluated;
        /// <summary>
        /// Lets OnAppearing load data only on the first show, so coming back from the detail page
        /// keeps the rows already loaded instead of fetching them again.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// Bound once as the ListView's ItemsSource, so adds and clears show up in the list without
        /// rebinding.
        /// </summary>
        private ObservableCollection<Evaluation> elements = new ObservableCollection<Evaluation>();
        /// <summary>
        /// URL of the next page from the last response; while it is null, reaching the last row
        /// loads nothing more.
        /// </summary>
        private string next = null;

        /// <summary>
        /// The argument only picks the starting filter; no data is fetched until OnAppearing.
        /// </summary>
        public ArchiveContentPage(bool startToEvaluate)
        {
            InitializeComponent();
            if (startToEvaluate)
            {
                this.toEvaluate = true;
                this.evaluated = false;
            }
            else
            {
                this.toEvaluate = false;
                this.evaluated = true;
            }
            NavigationPage.SetHasNavigationBar(this, false);
            MainListView.ItemsSource = elements;

            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PopModalAsync();
                }),
                NumberOfTapsRequired = 1
            });

            // Switching filter passes scrolling = false, so the rows of the previous filter are
            // replaced rather than appended to.
            ButtonFilterInCorso.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.toEvaluate = true;
                    this.evaluated = false;
                    StyleFilter(false);
                }),
                NumberOfTapsRequired = 1
            });

            ButtonFilterValutate.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.toEvaluate = false;
                    this.evaluated = true;
                    StyleFilter(false);
                }),
                NumberOfTapsRequired = 1
            });

            MainListView.ItemTapped += MainListView_ItemTapped;
            // Clearing the selection at once removes the row highlight, while navigation is left
            // to ItemTapped.
            MainListView.ItemSelected += (sender, e) => {
                ((ListView)sender).SelectedItem = null;
            };

            // Infinite scrolling: a further page is requested when the last loaded row becomes
            // visible.
            MainListView.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
            {
                // The indicator is visible while a fetch is running, so this stops overlapping
                // requests for the same next URL.
                if (ActivityIndicator.IsVisible)
                {
                    return;
                }
               
                if (elements.Count == 0)
                {
                    return;
                }

                Evaluation current = (e.Item) as Evaluation;
                Evaluation lastrow = elements[elements.Count - 1];

                // Reference comparison, so only the last row triggers: with 20 rows, elements[19]
                // appearing while next is set loads page two and appends it.
                if (current == lastrow)
                {
                    if (next != null)
                    {
                        StyleFilter(true);
                    }
                }


            };
        }

        /// <summary>
        /// scrolling = true appends the page at next; false reloads the active filter from its
        /// first page.
        /// </summary>
        private void StyleFilter(bool scrolling)
        {
            if (toEvaluate)
            {
                LabelInCorso.TextColor = Xamarin.Forms.Color.FromHex("#6bc1d5");
                UnderlineInCorso.IsVisible = true;
                LabelValutate.TextColor = Xamarin.Forms.Color.FromHex("#95989a");
                UnderlineValutate.IsVisible = false;
                EvaluationQueued(scrolling);
            }
            else if (evaluated)
            {
                LabelInCorso.TextColor = Xamarin.Forms.Color.FromHex("#95989a");
                UnderlineInCorso.IsVisible = false;
                LabelValutate.TextColor = Xamarin.Forms.Color.FromHex("#6bc1d5");
                UnderlineValutate.IsVisible = true;
                EvaluationValidated(scrolling);
            }
        }


        /// <summary>
        /// Opens the detail page for the tapped item's pk on the navigation stack.
        /// </summary>
        private void MainListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ArchiveDetailContentPage archiveDetailContentPage = new ArchiveDetailContentPage((e.Item as Evaluation).pk);
            Navigation.PushAsync(archiveDetailContentPage);
        }

        async void EvaluationQueued(bool scrolling)
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;
            string nextUrl = null;
            // Only a scroll passes the stored next URL; a fresh load passes null.
            if (scrolling)
            {
                nextUrl = next;
            }
            EvaluationList res = await NetworkManager.Instance.EvaluationQueued(nextUrl);
            // On success the new next is stored and rows are appended, after a clear for a fresh
            // load. A null result empties the list even when scrolling.
            if (res != null)
            {
                next = res.next;
                if (!scrolling)
                {
                    elements.Clear();
                }
                foreach (Evaluation e in res.results)
                {
                    elements.Add(e);
                }
            }
            else
            {
                elements.Clear();
            }
            // Hiding the indicator lets ItemAppearing request further pages again.
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }


        async void EvaluationValidated(bool scrolling)
        {
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;
            string nextUrl = null;

            // A fresh load drops the old page URL, so if the fetch returns null, next stays null
            // and no paging follows.
            if (!scrolling)
            {
                next = null;
            }
            if (scrolling)
            {
                nextUrl = next;
            }
            EvaluationList res = await NetworkManager.Instance.EvaluationValidated(nextUrl);
            if (res != null)
            {
                next = res.next;
                if (!scrolling)
                {
                    elements.Clear();
                }
                foreach (Evaluation e in res.results)
                {
                    elements.Add(e);
                }
            }
            else
            {
                elements.Clear();
            }
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstTime)
            {
                firstTime = false;
                StyleFilter(false);
            }
        }
    }
}
