/*
 * Fetches the student's subscriptions, splits them into active and expired lists for two tabs, and
 * sets the flags the page uses to choose between lists and empty states. Functions does the fetch
 * and can be bound as a command. It runs again whenever a session message with the value
 * "ResetData" arrives. The lists are cleared and refilled on the main thread because the page
 * binds to them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Helpers;
using LorbeTo.MessagingServices;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using System.Collections.ObjectModel;

namespace LorbeTo.ViewModels.SubViewModels;

public partial class MySubscriptionPageVM : ObservableObject, IRecipient<SessionMessagingService>
{
    #region Properties
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasSubScriptions;

    [ObservableProperty]
    private bool _hasNoActiveSubScriptions;

    [ObservableProperty]
    private bool _hasNoExpiredSubScriptions;

    [ObservableProperty]
    private bool _hasNoSubScriptions;

    [ObservableProperty]
    private bool _isActiveTab;

    [ObservableProperty]
    private bool _isExpiredTab;

    public ObservableCollection<StudentSubscriptionResponseDTO> AllActiveSubscriptions { get; private set; } = [];
    public ObservableCollection<StudentSubscriptionResponseDTO> AllExpiredSubscriptions { get; private set; } = [];

    private readonly IStudentService _studentService;
    private readonly ILoadingService _loadingService;
    #endregion

    // Constructor
    public MySubscriptionPageVM(ISubscriptionService subscriptionService, ILoadingService loadingService, IStudentService studentService)
    {
        _studentService = studentService;
        _loadingService = loadingService;
        // The weak registration does not keep this view model alive, and Receive is called for
        // each SessionMessagingService message.
        WeakReferenceMessenger.Default.Register<SessionMessagingService>(this);
    }

    /// <summary>
    /// The toolkit generates a FunctionsCommand property that wraps this method.
    /// </summary>
    [RelayCommand]
    public async Task Functions()
    {
        try
        {
            // Both list flags are cleared before the fetch, so neither the lists nor the empty
            // state shows while loading, and the view returns to the active tab on every reload.
            IsLoading = true;
            HasSubScriptions = false;
            HasNoSubScriptions = false;
            IsActiveTab = true;
            IsExpiredTab = false;

            var subscriptionsResponse = await _studentService.GetStudentSubscriptionPlan();
            if (subscriptionsResponse.IsSuccess)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (subscriptionsResponse.Result is not null)
                    {
                        CategorizeSubscriptions(subscriptionsResponse.Result);
                        // For example, one active and no expired subscriptions gives
                        // HasSubScriptions true and HasNoSubScriptions false.
                        HasSubScriptions = AllActiveSubscriptions.Any() || AllExpiredSubscriptions.Any();
                        HasNoSubScriptions = !HasSubScriptions;
                    }
                    else
                    {
                        HasSubScriptions = false;
                        HasNoSubScriptions = true;
                    }
                }); // Background thread so needs to switch to main thread.
            }
            else
            {
                // Error
                HasSubScriptions = false;
                HasNoSubScriptions = true;
                // A failed response shows the empty state together with a snackbar.
                await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
            }
        }
        catch (Exception e)
        {
            // After an exception, the flags keep the values set before the fetch.
            await CommonSettings.HandleExceptionAndShow(e, "MySubscriptionPageVM", "Please try after sometime");
        }
        finally
        {
            // Runs on success, failure and exception, so the loading indicator always clears.
            IsLoading = false;
        }
    }


    /// <summary>
    /// Matching ignores case and surrounding spaces. For example, " Learn " becomes "learn" and
    /// sets learn.png, "Learn" and "Learn With Us". Null, blank or unknown types leave the display
    /// fields unchanged.
    /// </summary>
    private void SetSubscriptionDetails(StudentSubscriptionResponseDTO subscription)
    {
        if (string.IsNullOrWhiteSpace(subscription?.SubscriptionType))
            return;
        var type = subscription.SubscriptionType.ToLower().Trim();
        switch (type)
        {
            case "free":
                subscription.SIconSrc = "free.png";
                subscription.SText = "Free";
                subscription.SubscriptionDesc = "Free";
                break;

            case "learn":
                subscription.SIconSrc = "learn.png";
                subscription.SText = "Learn";
                subscription.SubscriptionDesc = "Learn With Us";
                break;

            case "grow":
                subscription.SIconSrc = "grow.png";
                subscription.SText = "Grow";
                subscription.SubscriptionDesc = "Grow With Us";
                break;
        }
    }
    private void CategorizeSubscriptions(IEnumerable<StudentSubscriptionResponseDTO> subscriptions)
    {
        // Clearing first stops a reload from adding duplicates.
        AllActiveSubscriptions.Clear();
        AllExpiredSubscriptions.Clear();

        HasNoExpiredSubScriptions = false;
        HasNoActiveSubScriptions = false;

        // A null input leaves both lists empty and both "no" flags false.
        if (subscriptions == null)
            return;

        foreach (var sub in subscriptions)
        {
            SetSubscriptionDetails(sub);
            // Active or renewable is checked before expired, so an expired but renewable plan goes
            // in the active list. A plan with none of the three flags goes in neither list.
            if (sub.IsActive || sub.IsRenewable)
                AllActiveSubscriptions.Add(sub);
            else if (sub.IsExpired)
                AllExpiredSubscriptions.Add(sub);

        }
        HasNoActiveSubScriptions = !AllActiveSubscriptions.Any();
        HasNoExpiredSubScriptions = !AllExpiredSubscriptions.Any();
    }


    /// <summary>
    /// Uses async void because the messenger's Receive returns void. Functions catches its own
    /// exceptions, and any other message value is ignored.
    /// </summary>
    public async void Receive(SessionMessagingService message)
    {
        if (message.Value == "ResetData")
        {
            await Functions();
        }
    }

}
