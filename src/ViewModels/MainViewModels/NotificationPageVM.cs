using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.MessagingServices;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.Messaging;
using LorbeTo.Services.IServices;
using LorbeTo.Views.SubViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Models.ResponseModels.CommonModels;
using Microsoft.Maui.ApplicationModel;

namespace LorbeTo.ViewModels.MainViewModels;

/// <summary>
/// ViewModel for the Notification Page. Handles loading, refreshing, and marking notifications as read.
/// </summary>
public partial class NotificationPageVM : ObservableObject, IRecipient<PushNotificationRecieved>, IRecipient<SessionMessagingService>
{
    private readonly INotificationService _notificationService;
    private readonly ILoadingService _loading;

    /// <summary>All loaded notifications.</summary>
    public ObservableCollection<NotificationDto> AllNotifications { get; private set; } = [];

    [ObservableProperty]
    private bool _isLoading;
    [ObservableProperty]
    private bool _isRefreshing;
    [ObservableProperty]
    private bool _isNoData;

    [ObservableProperty]
    private string _isRead;

    [ObservableProperty]
    private int _pageNumber;
    [ObservableProperty]
    private int _pageSize;

    [ObservableProperty] int _unreadNotificationCount;

    [ObservableProperty]
    private bool _isDatasPending;

    [ObservableProperty]
    private bool _nextPageLoading;

    public NotificationPageVM(INotificationService notificationService, ILoadingService loading)
    {
        _notificationService = notificationService;
        _loading = loading;
        // The messenger holds only weak references, so this registration does not keep the view
        // model alive.
        WeakReferenceMessenger.Default.Register<PushNotificationRecieved>(this);
        WeakReferenceMessenger.Default.Register<SessionMessagingService>(this);
    }

    /// <summary>
    /// Loads (or refreshes) the notification list from the server.
    /// </summary>
    [RelayCommand]
    public async Task Functions()
    {
        try
        {
            this.IsRefreshing = false;
            this.IsLoading = true;
            // Every full load or refresh starts again at page 1 with 10 items and the "false"
            // IsRead filter.
            this.PageNumber = 1;
            this.PageSize = 10;
            this.IsRead = "false";
            await this.GetDataFromAPI(true);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Fetches a page of notifications and adds them to <see cref="AllNotifications"/>.
    /// </summary>
    /// <param name="clear">Whether to clear the list before loading.</param>
    public async Task GetDataFromAPI(bool clear = false)
    {
        try
        {
            // Stays false while the fetch runs. It becomes true again only from a response total.
            IsDatasPending = false;
            if (clear)
            {
                // The collection is bound to the page, so changes to it are made on the main
                // thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    AllNotifications.Clear();
                });
                // A clearing load always restarts at the first page, whatever PageNumber held.
                PageNumber = 1;
            }
            var result = await _notificationService.GetNotificationInfoByFilters(PageSize, PageNumber, IsRead);
            if (!result.IsSuccess)
            {
                await CommonSettings.HandleStatusAndShow(result.ResponseCode, result.Message, "NotificationPageVM", "Please try after sometime");
            }
            if (result.Result == null)
            {
                IsNoData = true;
                IsDatasPending = false;
                return;
            }
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                foreach (var notification in result.Result)
                {
                    // A page counted from the listed items can repeat some of them (see NextPage).
                    if (AllNotifications.Any(n => n.NotificationId == notification.NotificationId)) continue;
                    // The label is fixed when the item is added. Items skipped as duplicates keep
                    // their old label until a clearing reload.
                    notification.DisplayTime = FormatNotificationTime(notification.AddedOn);
                    AllNotifications.Add(notification);
                }
            });
            if (AllNotifications.Any())
            {
                IsNoData = false;
                // The total of this response: marking items read lowers it on the server.
                var totalCount = result.Result.FirstOrDefault()?.TotalCount ?? 0;
                // With 20 listed and a total of 35, more pages remain. An empty page makes
                // totalCount 0, so this turns false even when the list still holds items.
                IsDatasPending = AllNotifications.Count < totalCount;
                var message = "IsUnRead";
                // Listeners get "IsUnRead" while any item is listed and "IsRead" once the list is
                // empty.
                WeakReferenceMessenger.Default.Send(new UnReadNoficationMessagingService(message));
            }
            else
            {
                IsNoData = true;
                IsDatasPending = false;
                var message = "IsRead";
                WeakReferenceMessenger.Default.Send(new UnReadNoficationMessagingService(message));
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
        }
    }
    /// <summary>
    /// Formats a UTC timestamp into a short relative label.
    /// </summary>
    /// <param name="addedOn">The notification's added-on timestamp (UTC).</param>
    /// <returns>A short relative label like "Just now", "2m", "5h", "2d", or "Apr 5".</returns>
    public static string FormatNotificationTime(DateTime addedOn)
    {
        // A DateTime of kind Unspecified is treated as local by ToUniversalTime. A Utc value is
        // left as is. A timestamp in the future gives a negative diff and shows "Just now".
        var diff = DateTime.UtcNow - addedOn.ToUniversalTime();

        // Each band truncates. 90 minutes shows "1h", and 2.9 days shows "2d". From 3 days on, the
        // month and day show without the year.
        if (diff.TotalSeconds < 60)
            return "Just now";
        else if (diff.TotalMinutes < 60)
            return $"{(int)diff.TotalMinutes}m";
        else if (diff.TotalHours < 24)
            return $"{(int)diff.TotalHours}h";
        else if (diff.TotalDays < 3)
            return $"{(int)diff.TotalDays}d";
        else
            return addedOn.ToLocalTime().ToString("MMM d");
    }

    /// <summary>
    /// Loads the next page of notifications.
    /// </summary>
    [RelayCommand]
    public async Task NextPage()
    {
        try
        {
            NextPageLoading = true;
            // Items marked read leave the server's unread list, which moves the later ones forward,
            // so the next page is counted from the items listed, not from the last page number.
            PageNumber = AllNotifications.Count / PageSize + 1;
            await GetDataFromAPI(false);
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
        }
        finally
        {
            NextPageLoading = false;
        }
    }

    /// <summary>
    /// Marks a single notification as read and removes it from the list.
    /// </summary>
    /// <param name="notificationDto">The notification to mark as read.</param>
    /// <returns>Always false.</returns>
    public async Task<bool> MarkAsRead(NotificationDto notificationDto)
    {
        bool res = false;
        try
        {
            var result = await _notificationService.MarkAsRead(notificationDto.NotificationId);
            if (result.IsSuccess)
            {
                var dataToRemove = this.AllNotifications.FirstOrDefault(o => o.NotificationId == notificationDto.NotificationId);
                if (dataToRemove != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        this.AllNotifications.Remove(dataToRemove);
                    });
                    // Removing the last item leads to the same empty state and message as an empty
                    // load.
                    if (!this.AllNotifications.Any())
                    {
                        IsNoData = true;
                        IsDatasPending = false;
                        var message = "IsRead";
                        WeakReferenceMessenger.Default.Send(new UnReadNoficationMessagingService(message));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
            return false;
        }
        return res;
    }

    /// <summary>
    /// Marks all notifications as read and reloads the list.
    /// </summary>
    /// <returns>Always false.</returns>
    public async Task<bool> MarkAllAsRead()
    {
        bool res = false;
        try
        {
            var result = await _notificationService.MarkAllAsRead();
            if (result.IsSuccess)
            {
                // After the server marks everything read, paging resets and the list reloads from
                // scratch.
                PageSize = 10;
                PageNumber = 1;
                await GetDataFromAPI(true);
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
            return false;
        }
        return res;
    }

    /// <summary>
    /// Opens the video player for a course notification after a subscription check.
    /// </summary>
    /// <param name="courseId">The course to play.</param>
    /// <param name="courseContentId">Optional content id appended to the page address.</param>
    /// <param name="courseContentHeadingId">Optional section id appended to the page address.</param>
    public async Task VideoNotificationNavigation(int courseId, string courseContentId, string courseContentHeadingId)
    {
        try
        {
            // Each overlay closes when its call returns or throws.
            ResponseDTO<bool> subscriptionResponse;
            using (await _loading.Show())
                subscriptionResponse = await CommonSettings.CheckCourseSubscription(courseId);

            if (!subscriptionResponse.IsSuccess)
            {
                await CommonSettings.HandleStatusAndShow(subscriptionResponse.ResponseCode, subscriptionResponse.Message, "NotificationPageVM", "Please try after sometime");
                return;
            }

            // A successful call can still report no subscription. That case gets its own alert
            // rather than the status handler.
            if (!subscriptionResponse.Result)
            {
                await CommonSettings.ShowAlert("You are not subscribed to this course. Please subscribe to view the content.", "Subscription Required", "Ok");
                return;
            }

            ResponseDTO<CourseDetailsResponseDTO> courseDetail;
            using (await _loading.Show())
                courseDetail = await CommonSettings.GetCourseDetails(courseId);

            if (!courseDetail.IsSuccess || courseDetail.Result == null)
            {
                await CommonSettings.HandleStatusAndShow(courseDetail.ResponseCode, courseDetail.Message, "NotificationPageVM", "Please try after sometime");
                return;
            }

            var course = courseDetail.Result;
            var webBase = CommonSettings.WebHostUrl;
            var courseDetailsId = course.CourseDetailsId.ToString();
            var userGuid = course.UserGuid ?? "";
            var passKey = course.PassKey ?? "";
            var isMobile = "true";
            var chId = courseContentHeadingId ?? "";
            var contId = courseContentId ?? "";
            // WebHostUrl is joined without a separator, so it has to end with "/" for the page
            // path to form.
            var url = $"{webBase}course-details-show.aspx?crs={courseDetailsId}&wid={userGuid}&wpkv={passKey}&isMobile={isMobile}";
            // Section and content ids are appended only when they are not blank. Otherwise the
            // player opens at the course level.
            if (!string.IsNullOrWhiteSpace(chId))
                url += $"&ch={chId}";
            if (!string.IsNullOrWhiteSpace(contId))
                url += $"&cont={contId}";
            await Shell.Current.Navigation.PushAsync(new TestVideoPlayer(url));
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "NotificationPageVM", "Please try after sometime");
        }
    }

    /// <summary>
    /// Reacts to a push notification by refreshing the notification list on "Recived".
    /// </summary>
    /// <param name="message">The push notification message.</param>
    public async void Receive(PushNotificationRecieved message)
    {
        try
        {

            // Only the exact, case-sensitive value "Recived" triggers a reload. Functions handles
            // its own exceptions.
            if (message.Value == "Recived")
            {
                await this.Functions();
            }
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Resets and reloads the notification list on a "ResetData" session message.
    /// </summary>
    /// <param name="message">The session messaging event.</param>
    public async void Receive(SessionMessagingService message)
    {
        // Any other session message value is ignored.
        if (message.Value == "ResetData")
        {
            await this.Functions();
        }
    }
}
