/*
 * Loads the current user's basic profile details from the student service and exposes them as
 * bindable properties for a profile page. Functions does the fetch under a loading overlay, then
 * copies the result onto the main thread, and hands any exception to a shared handler that shows a
 * message. The constructor subscribes the instance to two messenger channels. Each handler reruns
 * Functions when its message carries one specific value, so a profile edit or a session reset
 * elsewhere refreshes the page.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DevExpress.Maui.Mvvm;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.Services.Messaging;

namespace LorbeTo.ViewModels.MainViewModels;
#nullable disable

public partial class ProfilePageVM : ObservableObject, IRecipient<ProfileUpdateMessagingService>, IRecipient<LorbeTo.MessagingServices.SessionMessagingService>
{
    private readonly IStudentService _studentService;
    private readonly ILoadingService _loading;
    [ObservableProperty]
    private string _userName;
    [ObservableProperty]
    private string _userEmail;
    [ObservableProperty]
    private string _userMobile;
    [ObservableProperty]
    private string _userProfile;
    [ObservableProperty]
    private string _adminWhatsApp;
    [ObservableProperty]
    private string _referalCode;
    [ObservableProperty]
    bool _actyIndtrIsrunning;

    public ProfilePageVM(IStudentService studentService, ILoadingService loading)
    {
        _studentService = studentService;
        _loading = loading;

        // Registration goes through the weak-reference messenger, so subscribing does not by
        // itself keep this view model alive.
        WeakReferenceMessenger.Default.Register<ProfileUpdateMessagingService>(this);
        WeakReferenceMessenger.Default.Register<LorbeTo.MessagingServices.SessionMessagingService>(this);
    }

    public async Task Functions()
    {
        try
        {
            ResponseDTO<UserBasicDetailsResponseDTO> response;
            // The overlay closes as soon as the call returns or throws, before the result is
            // checked, so it is gone on a failed response too.
            using (await _loading.Show())
                response = await _studentService.GetUserBasicDetails();

            if (response.IsSuccess)
            {
                if (response.Result != null)
                {
                    UserBasicDetailsResponseDTO details = response.Result;
                    // The property setters raise change notifications that the bound UI consumes,
                    // so the assignments are marshalled to the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // String concatenation treats a null part as empty, so a missing last name
                        // gives the first name plus a trailing space.
                        UserName = details.FirstName + " " + details.LastName;
                        UserEmail = details.EmailAddress;
                        UserMobile = details.PhoneNumber;
                        // A null, empty or whitespace-only image path falls back to the
                        // placeholder image.
                        UserProfile = !string.IsNullOrWhiteSpace(details.ProfileImage) ? details.ProfileImage : "image_empty.png";
                        ReferalCode = details.RefCode;
                        AdminWhatsApp = details.AdminWhatsAppNumber;
                    });
                }
            }
        }
        catch (System.Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "ProfilePageVM", "Please try after sometime");
        }
        finally
        {
            // This runs on success, failure and exception alike, and nothing in this class sets
            // the flag to true.
            ActyIndtrIsrunning = false;
        }
    }

    public async void Receive(ProfileUpdateMessagingService message)
    {
        try
        {
            // Any other value is ignored and causes no refresh.
            if (message.Value == "Updated")
            {
                await Functions();
            }
        }
        catch (System.Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Like the update handler, this runs as async void, so the sender does not wait for the
    /// refresh to finish.
    /// </summary>
    public async void Receive(LorbeTo.MessagingServices.SessionMessagingService message)
    {
        if (message.Value == "ResetData")
        {
            await Functions();
        }
    }
}
