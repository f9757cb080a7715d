using LorbeTo.Helpers;
using LorbeTo.ViewModels.SubViewModels;
using Microsoft.Maui.Controls;

namespace LorbeTo.Views.SubViews;

public partial class EditProfileDetailsPage : ContentPage
{
	private readonly EditProfileDetailsPageVM _vM;
	public EditProfileDetailsPage(EditProfileDetailsPageVM vM)
	{
		InitializeComponent();

		BindingContext = _vM = vM;

        // The view model raises BindDescEvent once profile data is loaded, so the photo is set
        // only after ProfileImageUrl has a value.
        _vM.BindDescEvent += BindProfileImage;
    }
	    protected override void OnNavigatedTo(NavigatedToEventArgs args)
	    {
        // Functions runs on a thread-pool thread so page appearance is not held up; nothing awaits
        // it, so its faults never reach this page.
        _ = Task.Run(async () =>
        {
            await _vM.Functions();
        });
    }

   
    /// <summary>
    /// Returns without touching the image when the URL is empty, keeping whatever photo is already
    /// shown.
    /// </summary>
    private async void BindProfileImage()
    {
        try
        {
            if (_vM != null && !string.IsNullOrWhiteSpace(_vM.ProfileImageUrl))
            {
                ProfileImageSoruce.Source = _vM.ProfileImageUrl;
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(EditProfileDetailsPage), "Please try after sometime");
        }
    }
    private async void Save_Clicked(object sender, EventArgs e)
    {
        try
        {
            _vM.ValidationMedhod();
            // Scrolling to the top runs on the main thread and before the error check, so
            // validation messages at the top are visible whether or not saving proceeds.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await ContentScroll.ScrollToAsync(0, 0, true);

            });
            if (!_vM.HasError)
            {
                await _vM.UpadteProfileDetails();
                // After a successful update the photo is rebound from CurrentData, showing the
                // saved image rather than the local pick.
                if (_vM.CurrentData != null && !string.IsNullOrWhiteSpace(_vM.CurrentData.ProfileImage))
                {
                    ProfileImageSoruce.Source = _vM.CurrentData.ProfileImage;
                }

            }
            else
            {
                await CommonSettings.ShowAlert("Please fill all fields with correct data.", "Validation Error", "Ok");
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(EditProfileDetailsPage), "Please try after sometime");
        }
    }
    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//ProfilePage");
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(EditProfileDetailsPage), "Please try after sometime");
        }
    }

    private async void ThumbImage_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The action sheet returns "Cancel", or null when dismissed; neither matches Camera or
            // Gallery, so nothing changes.
            string option = await AskOption();
            if (!string.IsNullOrEmpty(option))
            {
                if (option == "Camera")
                {
                    // Launch camera
                    if (MediaPicker.IsCaptureSupported)
                    {
                        FileResult photo = await MediaPicker.CapturePhotoAsync();
                        if (photo != null)
                        {
                            string filePath = photo.FullPath;
                            ProfileImageSoruce.Source = ImageSource.FromFile(filePath);
                            // Keeping the FileResult lets the view model upload the new photo on
                            // save; the preview alone is not persisted.
                            _vM.ProfileImage = photo;
                            _vM.IsThumbVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Camera Unavailable", "Camera not supported on this device.", "OK");
                    }
                }
                else if (option == "Gallery")
                {
                    // Each platform filters by its own form of image type: a uniform type
                    // identifier on iOS, a MIME pattern on Android, and file extensions on
                    // Windows.
                    var customfiletype = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                                    { DevicePlatform.iOS,  new[] { "public.image" } },
                                    { DevicePlatform.Android,  new[] { "image/*" } },
                                    { DevicePlatform.WinUI,  new[] { ".jpg", ".jpeg", ".png" } }
                });

                    FileResult result = await FilePicker.PickAsync(new PickOptions
                    {
                        PickerTitle = "Select Image",
                        FileTypes = customfiletype

                    });
                    if (result != null)
                    {
                        ProfileImageSoruce.Source = result.FullPath;
                        _vM.ProfileImage = result;
                        _vM.IsThumbVisible = true;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(EditProfileDetailsPage), "Please try after sometime");
        }
    }

    private async Task<string> AskOption()
    {
        return await DisplayActionSheet("Choose an option", "Cancel", null, "Camera", "Gallery");
    }

    private async void Country_Picker_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            ClickCountryPicker();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(EditProfileDetailsPage), "Please try after sometime");
        }
    }

    private void ClickCountryPicker()
    {
        var handler = PckrCountry.Handler as Microsoft.Maui.Handlers.IPickerHandler;
        if (handler != null)
        {
            // PerformClick on the native Android view opens the country list as if the picker
            // itself were tapped; when the handler is not yet attached the tap does nothing.
#if ANDROID
            handler.PlatformView.PerformClick();
#endif
        }
    }

    private void Subscribe_Clicked(object sender, EventArgs e)
    {

    }
}
