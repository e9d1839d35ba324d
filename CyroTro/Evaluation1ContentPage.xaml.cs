/*
 * Runs the first evaluation step, where the user attaches photos to three slots: front, back and
 * signature. The constructor puts a fresh EvaluationViewModel on the shared global user, binds the
 * page to it and wires tap gestures. Upload taps go through PhotoDialog to PhotoPicker, and delete
 * taps clear the matching photo property. StyleInterface recomputes the placeholder and delete
 * icon visibility and the continue button's state from the view model. It runs when the page
 * appears, after every pick or delete, and as the gate before pushing Evaluation2ContentPage.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Plugin.Media.CrossMedia;
using static Plugin.Media.Abstractions.PhotoSize;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;

namespace CyroTro
{
    public partial class Evaluation1ContentPage : ContentPage
    {

        public MediaFile file1;
        public MediaFile file2;
        public MediaFile file3;
        /// <summary>
        /// Kept as a field because StyleInterface changes this recognizer's NumberOfTapsRequired
        /// after construction.
        /// </summary>
        TapGestureRecognizer grContinua;

        public Evaluation1ContentPage()
        {
            InitializeComponent();

            // Each new page replaces the request on the global user, so anything stored there by
            // an earlier run is dropped. The binding context and
            // Global.Instance.currentUser.request then refer to the same object.
            Global.Instance.currentUser.request = new EvaluationViewModel();
            BindingContext = Global.Instance.currentUser.request;

            // The system bar is hidden, and RightBarButton acts as the close control by popping
            // the modal stack.
            NavigationPage.SetHasNavigationBar(this, false);
            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        Navigation.PopModalAsync();
                    }),
                NumberOfTapsRequired = 1
            });

            grContinua = new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        // StyleInterface both refreshes the page and reports whether any photo is
                        // present, so this tap does nothing until at least one slot is filled,
                        // whatever NumberOfTapsRequired is.
                        if (!StyleInterface())
                            return;

                        Navigation.PushAsync(new Evaluation2ContentPage());
                    }),
                NumberOfTapsRequired = 1
            };

            ContinuaButton.GestureRecognizers.Add(grContinua);



            // Indexes 0, 1 and 2 select the front, back and signature branches of the switch in
            // PhotoPicker.
            Upload1.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        PhotoDialog(0);
                    }),
                NumberOfTapsRequired = 1
            });

            Upload2.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        PhotoDialog(1);
                    }),
                NumberOfTapsRequired = 1
            });

            Upload3.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        PhotoDialog(2);
                    }),
                NumberOfTapsRequired = 1
            });

            Upload1Delete.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        // After the property is cleared, the restyle shows this slot's placeholder
                        // again and turns the continue button grey if all three are now null.
                        Global.Instance.currentUser.request.Photo_Front = null;
                        StyleInterface();
                    }),
                NumberOfTapsRequired = 1
            });

            Upload2Delete.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        Global.Instance.currentUser.request.Photo_Back = null;
                        StyleInterface();
                    }),
                NumberOfTapsRequired = 1
            });

            Upload3Delete.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    () =>
                    {
                        Global.Instance.currentUser.request.Photo_Signature = null;
                        StyleInterface();
                    }),
                NumberOfTapsRequired = 1
            });
        }

        /// <summary>
        /// Async void, so the command does not wait for it. The action sheet returns the chosen
        /// label. Cancel or dismissal matches neither option, so nothing happens.
        /// </summary>
        async void PhotoDialog(int number)
        {
            var selection = await DisplayActionSheet("Foto", "Annulla", null, "Foto da rullino", "Scatta nuova foto");

            if (selection == "Foto da rullino")
            {
                PhotoPicker(number, false);
            }
            else if (selection == "Scatta nuova foto")
            {
                PhotoPicker(number, true);
            }
        }

        bool StyleInterface()
        {
            // Each slot shows its placeholder when its photo property is null and its delete icon
            // otherwise, so exactly one of the two is visible.
            Upload1Placeholder.IsVisible = (Global.Instance.currentUser.request.Photo_Front == null);
            Upload1Delete.IsVisible = Global.Instance.currentUser.request.Photo_Front != null;
            Upload2Placeholder.IsVisible = (Global.Instance.currentUser.request.Photo_Back == null);
            Upload2Delete.IsVisible = Global.Instance.currentUser.request.Photo_Back != null;
            Upload3Placeholder.IsVisible = (Global.Instance.currentUser.request.Photo_Signature == null);
            Upload3Delete.IsVisible = Global.Instance.currentUser.request.Photo_Signature != null;

            // Any single photo is enough. For example, with only Photo_Back set, the button turns
            // red, needs one tap and the method returns true.
            if (Global.Instance.currentUser.request.Photo_Front != null || Global.Instance.currentUser.request.Photo_Back != null || Global.Instance.currentUser.request.Photo_Signature != null)
            {
                grContinua.NumberOfTapsRequired = 1;
                ContinuaButton.BackgroundColor = Color.FromHex("#D9534F");
                return true;
            }

            // With no photos, the button is greyed and the recognizer's tap count is set to 0. The
            // continue handler still checks the return value.
            grContinua.NumberOfTapsRequired = 0;
            ContinuaButton.BackgroundColor = Color.FromHex("#95989a");
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-applies the styling whenever the page becomes visible, including when the user
            // comes back from a page pushed on top of it.
            StyleInterface();
        }

        /// <summary>
        /// Gets a photo from the camera when take is true, otherwise from the gallery. It stores
        /// the photo's path and preview in the slot chosen by number, then restyles.
        /// </summary>
        async void PhotoPicker(int number, bool take)
        {
            MediaFile file;
            try
            {
                // The media plugin must be initialized before its support flags or capture methods
                // are used.
                await Plugin.Media.CrossMedia.Current.Initialize();

                PermissionStatus status;
                if (take)
                {
                    status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                }
                else
                {
                    status = await Permissions.CheckStatusAsync<Permissions.Media>();
                }

                // Permission is only requested when the current check does not already report
                // Granted.
                if (status != PermissionStatus.Granted)
                {
                    if (take)
                    {
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                    }
                    else
                    {
                        status = await Permissions.RequestAsync<Permissions.Media>();
                    }
                }

                // Unknown is let through. Any other non-granted status shows an alert and stops
                // before capture.
                if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Attenzione", string.Format("Abilita i permessi della fotocamera."), "OK");
                    return;
                }

                // Storage read and then write are checked in the same check, request and gate
                // pattern, whatever the value of take.
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Attenzione", string.Format("Abilita i permessi di archiviazione."), "OK");
                    return;
                }

                status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }

                if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Attenzione", string.Format("Abilita i permessi di archiviazione."), "OK");
                    return;
                }

                if (take)
                {
                    // Devices without a camera capture path get an error alert instead of an
                    // exception.
                    if (!Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("Errore", "Non supportato dal tuo telefono", "OK");

                        return;
                    }

                    // Medium asks the plugin to downscale the photo rather than keep it at full
                    // resolution.
                    file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                    });
                }
                else
                {
                    if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("Errore", "Non supportato dal tuo telefono", "OK");

                        return;
                    }
                    file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                    });
                }

                // The constructor set BindingContext to the EvaluationViewModel, so this cast
                // gives the same object held by Global.
                var viewModel = (EvaluationViewModel)BindingContext;

                // File is null when the user cancels the camera or picker. Only the restyle below
                // runs in that case.
                if (file != null)
                {
                    var imagepath = file.Path;

                    // The factory opens a new stream from the captured file each time the image
                    // source loads it. The closure keeps the file reachable.
                    var image = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });

                    // Values outside 0 to 2 store nothing, so the page stays as it was.
                    switch (number)
                    {
                        case 0:
                            Upload1Source.Source = image;
                            viewModel.Photo_Front_Name = imagepath;

                            break;
                        case 1:
                            Upload2Source.Source = image;
                            viewModel.Photo_Back_Name = imagepath;
                            break;
                        case 2:
                            Upload3Source.Source = image;
                            viewModel.Photo_Signature_Name = imagepath;
                            break;
                    }
                }
                StyleInterface();
            }
            catch (Exception)
            {
                // Any exception from initialization, permission calls or capture ends in this
                // generic alert, and nothing is stored for the slot.
                await DisplayAlert("Attenzione", "Errore", "OK");
            }
        }
    }
}
