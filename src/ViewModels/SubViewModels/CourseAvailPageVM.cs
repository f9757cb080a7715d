/*
 * Loads one course's details and the current student's subscription state, then opens the course's
 * web player. Shell navigation passes the course id to ApplyQueryAttributes, which fetches details
 * first and subscription state second; both set observable properties the page binds to.
 * GetCourseLastViewedDetailsAndRedirect relies on CourseDetails from the first call to build the
 * player URL.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.ViewModels;
using LorbeTo.Views;
using LorbeTo.Views.CustomControls;
using LorbeTo.Views.SubViews;
using System.Net.Http;
using System.Text.Json;
using System.Web;

namespace LorbeTo.ViewModels.SubViewModels;
[QueryProperty(nameof(CourseId), "CourseId")]
public partial class CourseAvailPageVM : ObservableObject, IQueryAttributable
{
    private readonly ICourseService _courseService;
    private readonly IStudentService _studentService;
    private readonly ILoadingService _loading;

    [ObservableProperty]
    private string _courseId;
    [ObservableProperty]
    private bool _isLoading;
    [ObservableProperty]
    private bool _isLoaded;
    [ObservableProperty]
    private bool _isSubscribed;
    [ObservableProperty]
    private bool _isNotSubscribed;
    [ObservableProperty]
    private string _sIconSrc;
    [ObservableProperty]
    private string _sText;
    [ObservableProperty]
    private bool _actyIndtrIsrunning;
    [ObservableProperty]
    private bool _isActionEnabled;
    [ObservableProperty]
    private CourseDetailsResponseDTO _courseDetails;

    public CourseAvailPageVM(ICourseService courseService, IStudentService studentService, ILoadingService loading)
    {
        _courseService = courseService;
        _studentService = studentService;
        _loading = loading;
    }

    /// <summary>
    /// Runs on each navigation to the page. A non-empty query supplies a URL-decoded CourseId
    /// entry; an empty query reuses the CourseId already set. The finally block marks the page
    /// loaded even after a failure, so the busy state always clears.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        try
        {
            IsLoading = true;
            IsLoaded = false;

            var id = query.Any() ? HttpUtility.UrlDecode(query["CourseId"]?.ToString()) : CourseId;

            if (!string.IsNullOrEmpty(id))
            {
                CourseId = id;
                await GetCourseDetails();
                // The subscription check still runs when the details call has failed and popped
                // the page.
                await CheckCourseSubscription();
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPageVM", "Please try after sometime");
        }
        finally
        {
            IsLoaded = true;
            IsLoading = false;
        }
    }

    /// <summary>
    /// Fetches the course by numeric id; a CourseId that isn't an integer makes Convert.ToInt32
    /// throw, which the catch reports. A failed response is reported and the page is popped off the
    /// navigation stack.
    /// </summary>
    public async Task GetCourseDetails()
    {
        try
        {
            var res = await _courseService.GetCourseDetails(Convert.ToInt32(CourseId));

            if (res != null)
            {
                if (res.IsSuccess && res.Result != null)
                {
                    CourseDetails = res.Result;

                    // SubscriptionType is a pipe-separated list matched case-insensitively, ranked
                    // grow, then learn, then free. For example "Learn|GROW" becomes
                    // ["learn","grow"] and shows Grow; an empty string splits to [""] and falls to
                    // the Free default, while a null type leaves the badge fields unset.
                    var subscriptionTypes = CourseDetails?.SubscriptionType?.Split('|').Select(s => s.ToLower()).ToArray();

                    if (subscriptionTypes != null && subscriptionTypes.Length != 0 && CourseDetails != null)
                    {
                        if (subscriptionTypes.Contains("grow"))
                        {
                            SIconSrc = "grow.png";
                            SText = "Grow";
                        }
                        else if (subscriptionTypes.Contains("learn"))
                        {
                            SIconSrc = "learn.png";
                            SText = "Learn";
                        }
                        else if (subscriptionTypes.Contains("free"))
                        {
                            SIconSrc = "free.png";
                            SText = "Free";
                        }
                        else
                        {
                            SIconSrc = "free.png";
                            SText = "Free";
                        }
                    }
                }
                else
                {
                    await CommonSettings.HandleStatusAndShow(res.ResponseCode, res.Message, "CourseAvailPageVM", "Please try after sometime");
                    await Shell.Current.Navigation.PopAsync();
                }
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPageVM", "Please try after sometime");
        }
    }

    /// <summary>
    /// Actions stay disabled while the check is pending. A failed or non-200 response, or an
    /// exception, counts as not subscribed, and the finally block re-enables actions in every case.
    /// A null response leaves both flags unchanged.
    /// </summary>
    public async Task CheckCourseSubscription()
    {
        try
        {
            IsActionEnabled = false;

            var res = await _studentService.CheckCourseSubscription(Convert.ToInt32(CourseId));
            if (res != null)
            {
                if (res.IsSuccess && res.ResponseCode == 200)
                {
                    this.IsSubscribed = res.Result;
                    // IsNotSubscribed is kept as the inverse of IsSubscribed in every branch.
                    this.IsNotSubscribed = !IsSubscribed;
                }
                else
                {
                    this.IsSubscribed = false;
                    this.IsNotSubscribed = true;
                }
            }
        }
        catch (Exception ex)
        {
            this.IsSubscribed = false;
            this.IsNotSubscribed = true;

            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPageVM", "Please try after sometime");
        }
        finally
        {
            IsActionEnabled = true;
        }
    }

    public async Task GetCourseLastViewedDetailsAndRedirect()
    {
        try
        {

            // Needs CourseDetails from GetCourseDetails; without it only a snackbar is shown.
            if (CourseDetails != null)
            {
                var webHost = CommonSettings.WebHostUrl;
                string cid = CourseId.ToString();
                string uid = CourseDetails.UserGuid ?? "";
                string pkv = CourseDetails.PassKey ?? "";
                string isMobile = "true";

                string lastChId = CourseDetails.LastCHId ?? "";
                string lastContId = CourseDetails.LastContDetailId ?? "";

                // WebHostUrl is joined to the page name with no separator, so it supplies any
                // trailing slash. Missing user or pass-key values become empty parameters rather
                // than being dropped.
                string watchHistoryUrl = $"{webHost}course-details-show.aspx?crs={cid}&wid={uid}&wpkv={pkv}&isMobile={isMobile}";

                // Chapter and content parameters are added only when present; LastCHId "12" with
                // no content id appends just &ch=12.
                if (!string.IsNullOrWhiteSpace(lastChId))
                {
                    watchHistoryUrl += $"&ch={lastChId}";
                }

                if (!string.IsNullOrWhiteSpace(lastContId))
                {
                    watchHistoryUrl += $"&cont={lastContId}";
                }

                await Shell.Current.Navigation.PushAsync(new TestVideoPlayer(watchHistoryUrl));

                return;
            }
            else
            {
                await CommonSettings.MakeSnackBarNotification("Unable to load course details.", "OK");
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPageVM", "Please try after sometime");
        }
    }
}
