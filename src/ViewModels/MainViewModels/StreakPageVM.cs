/*
 * Backs the streak page by loading the week's streak days, the continuous streak count and the
 * student's ongoing courses from the student and course services, and exposes them as bindable
 * collections and flags. Each loader sets its busy flags, awaits a service and updates collections
 * and properties on the main thread so bound views can react. The weekly and course loaders also
 * reset their flags in finally, so the page leaves its loading state after a failure. The instance
 * listens on the default weak-reference messenger and reloads all three data sets when a ResetData
 * session message arrives. Tapping a course goes through CheckCourseSubscriptionAndRedirect, which
 * opens either the course player or the subscription page.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.MessagingServices;
using LorbeTo.Views.MainViews;
using LorbeTo.Views.SubViews;
using LorbeTo.Services.IServices;

namespace LorbeTo.ViewModels.MainViewModels
{
    public partial class StreakPageVM : ObservableObject, IRecipient<SessionMessagingService>
    {
        #region Services
        private readonly IStudentService _studentService;
        #endregion

        private readonly ICourseService _courseService;

        #region Data
        /// <summary>
        /// Cleared and refilled on each successful Functions call. Items keep the order in which
        /// the service returns them.
        /// </summary>
        public ObservableCollection<WeeklyStreakDTO> WeekDays { get; set; } = new ObservableCollection<WeeklyStreakDTO>();

        /// <summary>
        /// The setter is private so views bind to one instance that is cleared and refilled rather
        /// than replaced.
        /// </summary>
        public ObservableCollection<OngoingCoursesResponseDTO> OngoingCourses { get; private set; } = new ObservableCollection<OngoingCoursesResponseDTO>();

        #endregion

        #region Properties

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private string _loadedMonth;

        [ObservableProperty]
        private string _streakMessage;

        /// <summary>
        /// IsLoaded is set opposite to IsLoading for the weekly strip. It becomes true in finally
        /// even when the fetch failed.
        /// </summary>
        [ObservableProperty]
        private bool _isLoaded;

        [ObservableProperty]
        private int _streakCount;

        [ObservableProperty]
        private bool _isCoursesLoading;

        [ObservableProperty]
        private bool _isCoursesLoaded;

        /// <summary>
        /// IsNoData and IsData are set together as opposites, and only after a successful course
        /// fetch.
        /// </summary>
        [ObservableProperty]
        private bool _isNoData;

        [ObservableProperty]
        private bool _isData;

        #endregion

        #region Constructor
        public StreakPageVM(IStudentService studentService, ICourseService courseService)
        {
            _studentService = studentService;
            _courseService = courseService;
            // Registers for SessionMessagingService messages. The weak-reference messenger does
            // not keep this view model alive by itself.
            WeakReferenceMessenger.Default.Register(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads one week of streak days. startDate and pressedText are passed straight to the
        /// student service, which decides which week they select.
        /// </summary>
        public async Task Functions(DateTime? startDate = null, string pressedText = null)
        {
            try
            {
                IsLoading = true;
                IsLoaded = false;
                var aPIResponse = await _studentService.GetWeeklyStreakDataAsync(startDate, pressedText);
                if (aPIResponse.IsSuccess && aPIResponse.Result != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (WeekDays.Any()) { WeekDays.Clear(); }
                        //get dates of the first and last day of the list
                        List<DateTime> dates = aPIResponse.Result.Select(r => r.Date).OrderBy(d => d).ToList();

                         // Month names come from the earliest and latest sorted dates in the
                         // current culture. A week running from the 29th of one month into the
                         // next shows both names joined by a dash, and a week inside one month
                         // shows a single name. An empty result makes First throw, and the catch
                         // reports that.
                         string firstMonth = dates.First().ToString("MMMM");
                        string lastMonth = dates.Last().ToString("MMMM");

                        LoadedMonth = firstMonth == lastMonth
                            ? firstMonth
                            : $"{firstMonth} - {lastMonth}";

                        // Only an entry whose Date equals DateTime.Today exactly, meaning a
                        // midnight time part, gets the darker colour; every other entry gets the
                        // grey.
                        foreach (var item in aPIResponse.Result)
                        {
                            // Highlight today's date
                            item.TextColour = (item.Date == DateTime.Today) ? "#000000" : "#404040";

                            WeekDays.Add(item);
                        }

                        // Takes LastLoggedIn from the last entry in service order, not from the
                        // latest date. When that value is missing, the message falls back to the
                        // no-activity text.
                        var lastActivity = WeekDays.LastOrDefault()?.LastLoggedIn?.ToString("dd MMM yyyy") ?? "";

                        StreakMessage = string.IsNullOrEmpty(lastActivity)
                            ? "No activity yet. Let’s go! 💪"
                            : $"Last logged in {lastActivity}";
                    });
                }
                else
                {
                    // A failed or empty response shows an alert and leaves WeekDays and
                    // LoadedMonth as they were.
                    await CommonSettings.ShowAlert("Error while fetching weekly streaks", "Error", "Ok");
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(StreakPageVM), "Please try after sometime");
            }
            finally
            {
                // Runs after success, failure or an exception, so the weekly loading indicator is
                // switched off in every case.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    IsLoading = false;
                    IsLoaded = true;
                });
            }
        }

        public async Task GetStreakCount(DateTime? startDate = null, string pressedText = null)
        {
            try
            {
                // Reset before the call, so a failed fetch shows zero rather than a stale count.
                StreakCount = 0;
                var aPIResponse = await _studentService.GetContinuosStreakCount();
                if (aPIResponse.IsSuccess && aPIResponse.Result != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        StreakCount = aPIResponse.Result.StreakLength;
                    });
                }
                else
                {
                    await CommonSettings.ShowAlert("Error while fetching streak count", "Error", "Ok");
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(StreakPageVM), "Please try after sometime");
            }
        }

        public async Task BindOngoingCourses()
        {
            try
            {
                IsCoursesLoaded = false;
                IsCoursesLoading = true;

                // Requests ongoing courses with an argument of 15; the course service decides what
                // that value limits or selects.
                var aPIResponse = await _courseService.GetOngoingCourses(15);

                if (aPIResponse.IsSuccess && aPIResponse.Result != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (OngoingCourses.Any())
                        {
                            OngoingCourses.Clear();
                        }

                        foreach (var item in aPIResponse.Result)
                        {
                            // SubscriptionType is a pipe-separated list matched without regard to
                            // case. For Learn|Grow the array is learn, grow and the grow branch
                            // wins, because grow is checked before learn and learn before free.
                            var types = item?.SubscriptionType?.Split('|').Select(s => s.ToLower()).ToArray();

                            // A null item or a null SubscriptionType is skipped and never shown.
                            // An empty string splits into one empty entry, so it is not skipped
                            // and ends in the Free fallback.
                            if (types == null || types.Length == 0) continue;
                            if  (item == null) continue;

                            if (types.Contains("grow"))
                            {
                                item.SIconSrc = "grow.png";
                                item.SText = "Grow";
                            }
                            else if (types.Contains("learn"))
                            {
                                item.SIconSrc = "learn.png";
                                item.SText = "Learn";
                            }
                            else if (types.Contains("free"))
                            {
                                item.SIconSrc = "free.png";
                                item.SText = "Free";
                            }
                            else
                            {
                                // fallback if no recognized type
                                item.SIconSrc = "free.png";
                                item.SText = "Free";
                            }

                            OngoingCourses.Add(item);
                        }
                    });

                    // Runs after the main-thread update has finished, so the flags reflect the
                    // refilled list. A successful response in which every item was skipped sets
                    // IsNoData.
                    IsData = OngoingCourses.Any();
                    IsNoData = !IsData;
                }
                else
                {
                    // On failure the previous course list and the IsData and IsNoData flags stay
                    // as they were.
                    await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(StreakPageVM), "Please try after sometime");
            }
            finally
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    IsCoursesLoading = false;
                    IsCoursesLoaded = true;
                });
            }
        }

        /// <summary>
        /// Decides where a tapped course leads by asking the student service whether the student is
        /// already subscribed to it.
        /// </summary>
        public async Task CheckCourseSubscriptionAndRedirect(OngoingCoursesResponseDTO courseDetails)
        {
            try
            {
                var aPIResponse = await _studentService.CheckCourseSubscription(courseDetails.CourseId);
                // A null response does nothing. A reply counts as an answer only when it has the
                // success flag and response code 200.
                if (aPIResponse != null)
                {
                    if (aPIResponse.IsSuccess && aPIResponse.ResponseCode == 200)
                    {
                        if (aPIResponse.Result)
                        {
                            // User is already subscribed — redirect to course page
                            if (courseDetails != null)
                            {
                                var webHost = CommonSettings.WebHostUrl;
                                var courseId = courseDetails.CourseId.ToString();
                                var wid = courseDetails.UserGuid ?? "";       // UUID or GUID
                                var wpkv = courseDetails.PassKey ?? "";
                                var isMobile = "true";         // Always true for mobile
                                var chapterGuid = courseDetails.LastCHId ?? "";
                                var contentDetailId = courseDetails.LastContDetailId ?? "";

                                // Builds the course player address by adding query parameters
                                // directly after CommonSettings.WebHostUrl, so that value must end
                                // where a page name can follow. For course 42 with no saved
                                // chapter or content, the query ends at isMobile=true.
                                var targetUrl = $"{webHost}course-details-show.aspx?" +
                                                $"crs={courseId}" +
                                                $"&wid={wid}" +
                                                $"&wpkv={wpkv}" +
                                                $"&isMobile={isMobile}";

                                // The chapter and content parameters are added only when present,
                                // so an empty saved position adds neither ch nor cont to the
                                // query.
                                if (!string.IsNullOrWhiteSpace(chapterGuid))
                                {
                                    targetUrl += $"&ch={chapterGuid}";
                                }

                                if (!string.IsNullOrWhiteSpace(contentDetailId))
                                {
                                    targetUrl += $"&cont={contentDetailId}";
                                }

                                // Pushes onto the current Shell navigation stack, so going back
                                // returns to this page.
                                await Shell.Current.Navigation.PushAsync(new Views.SubViews.TestVideoPlayer(targetUrl));
                            }
                            else
                            {
                                await CommonSettings.MakeSnackBarNotification("Unable to load course details.", "OK");
                            }
                        }
                        else
                        {
                            //set the plan type for subscription page to display
                            App.ClickedSubscriptionPlan = courseDetails.SText;
                            // Both App values are set before GoToAsync, so they are already in
                            // place when the SubscriptionPage route is created.
                            App.SubscriptionClickedCourseId = courseDetails.CourseId;
                            await Shell.Current.GoToAsync(nameof(SubscriptionPage), true);
                        }
                    }
                    else
                    {
                        await CommonSettings.MakeSnackBarNotification("Please try after sometime", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, nameof(StreakPageVM), "Please try after sometime");
            }
        }
        #endregion
        #region Messaging Services
        /// <summary>
        /// Handles session messages, and only ResetData triggers a reload. The reload runs the
        /// streak count, the weekly strip and the courses one after another, and each step handles
        /// its own errors.
        /// </summary>
        public async void Receive(SessionMessagingService message)
        {
            if (message.Value == "ResetData")
            {
                await GetStreakCount();
                await Functions();
                await BindOngoingCourses();
            }
        }
        #endregion
    }
}
