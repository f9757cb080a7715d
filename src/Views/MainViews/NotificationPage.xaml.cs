using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.Models.BindingModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.MainViewModels;
using LorbeTo.Views.SubViews;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace LorbeTo.Views.MainViews;

public partial class NotificationPage : ContentPage
{
    private readonly NotificationPageVM _vMl;
    public NotificationPage(NotificationPageVM vM)
    {
        InitializeComponent();
        BindingContext = _vMl = vM;
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // Loads the list off the UI thread so navigation is not blocked; the task is not awaited,
        // so failures inside Functions are not observed here.
        Task.Run(async () =>
        {
            await _vMl.Functions();
        });
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
#if ANDROID
        await CheckAndRequestNotificationPermissionAsync();
#endif
    }
    private async Task CheckAndRequestNotificationPermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<PostNotifications>();

        if (status != PermissionStatus.Granted)
        {
            // DisplayAlert must run on the main thread; the status check above may resume
            // elsewhere.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    var userConfirmed = await Application.Current.MainPage.DisplayAlert("Enable Notifications", "This app requires notifications for important updates. Would you like to enable notifications?", "Enable", "No,Thanks");
                    if (userConfirmed)
                    {
                        // Opens the app's system settings instead of requesting directly, so the
                        // user turns the permission on there.
                        AppInfo.Current.ShowSettingsUI();
                    }
                }
                catch (Exception ex)
                {
                    await CommonSettings.HandleExceptionAndShow(ex, nameof(NotificationPage), "Please try after sometime");
                }
            });
        }
    }
    private async Task DefaultAction(NotificationDto notificationDto)
    {
        try
        {
            // Skips the server call for notifications that are already read.
            if (!notificationDto.IsRead)
            {
                await _vMl.MarkAsRead(notificationDto);
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(NotificationPage), "Please try after sometime");
        }
    }
    /// <summary>
    /// Gesture senders carry the tapped NotificationDto as their BindingContext; returns null for
    /// any other sender.
    /// </summary>
    private NotificationDto? GetSelectedItem(object sender)
    {
        if (sender is BindableObject bindableObj && bindableObj.BindingContext is NotificationDto selectedItem)
        {
            return selectedItem;
        }
        else
            return null;
    }
    private async void NotificationTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Disables the tapped item until navigation and marking finish, so a double tap cannot
            // start a second navigation; the finally block always re-enables it.
            if (sender is Border border)
            {
                border.IsEnabled = false;
            }
            var selectedItem = GetSelectedItem(sender);
            int courseId = 0;
            string? contentId = string.Empty;
            string? headingId = string.Empty;
            if (selectedItem != null)
            {
                // KeyValuePairs holds JSON with the course, content and heading ids; if it
                // deserializes to null, nothing is navigated to or marked read.
                var courseNotification = Newtonsoft.Json.JsonConvert.DeserializeObject<CourseNotification>(selectedItem.KeyValuePairs);
                if (courseNotification != null)
                {
                    // Convert.ToInt32 throws on a non-numeric id, which lands in the catch and
                    // skips marking as read.
                    courseId = Convert.ToInt32(courseNotification.CourseId);
                    contentId = courseNotification.ContentId ?? string.Empty;
                    headingId = courseNotification.ContentHeadingId ?? string.Empty;
                    // NotificationType is matched against the enum by name; unknown or unparsable
                    // types are only marked read.
                    if (Enum.TryParse(typeof(Enums.NotificationTypes), selectedItem.NotificationType, out object? enumValue) && enumValue is Enums.NotificationTypes NotType)
                    {
                        switch (NotType)
                        {
                            case Enums.NotificationTypes.NewCourseAdded:
                                // Navigation comes before marking read, so a failed navigation
                                // leaves the notification unread.
                                await Shell.Current.GoToAsync($"{nameof(CourseAvailPage)}?CourseId={courseId}", true);
                                await DefaultAction(selectedItem);
                                break;
                            case Enums.NotificationTypes.NewVideoAdded:
                                await _vMl.VideoNotificationNavigation(courseId, contentId, headingId);
                                await DefaultAction(selectedItem);
                                break;
                            default:
                                await DefaultAction(selectedItem);
                                break;
                        }
                    }
                    else
                        await DefaultAction(selectedItem);
                }
            }
            else
                await DefaultAction(selectedItem);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(NotificationPage), "Please try after sometime");
        }
        finally
        {
            if (sender is Border border)
            {
                border.IsEnabled = true;
            }
        }
    }
    private async void MarkAsReadTapped(object sender, TappedEventArgs e)
    {
        try
        {
            if (sender is Label bl)
            {
                bl.IsEnabled = false;
            }
            var selectedItem = GetSelectedItem(sender);
            if (selectedItem != null)
            {
                await DefaultAction(selectedItem);
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(NotificationPage), "Please try after sometime");
        }
        finally
        {
            if (sender is Label bl)
            {
                bl.IsEnabled = true;
            }
        }
    }
    private async void MarkAllAsReadTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Disabled during the call so repeated taps cannot send overlapping mark-all requests.
            markallasreadlbl.IsEnabled = false;
            await _vMl.MarkAllAsRead();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(NotificationPage), "Please try after sometime");
        }
        finally
        {
            markallasreadlbl.IsEnabled = true;
        }
    }

}
