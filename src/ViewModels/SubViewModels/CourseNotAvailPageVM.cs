/*
 * Loads a course's details when the page receives navigation query parameters, then turns the
 * course's subscription type into an icon and a label. Shell calls ApplyQueryAttributes, which
 * URL-decodes the CourseId, stores it and awaits GetCourseDetails, with IsLoading and IsLoaded
 * marking the work. An unsuccessful or empty service result is reported and the page is popped.
 * Thrown exceptions are shown through CommonSettings.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Services.IServices;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LorbeTo.ViewModels.SubViewModels;

[QueryProperty("CourseId", "CourseId")]
public partial class CourseNotAvailPageVM : ObservableObject, IQueryAttributable
{
    private readonly ICourseService _courseService;
    [ObservableProperty]
    private string _courseId;
    [ObservableProperty]
    private bool _isLoading;
    [ObservableProperty]
    private bool _isLoaded;

    [ObservableProperty]
    private string _sIconSrc;

    [ObservableProperty]
    private string _sText;

    [ObservableProperty]
    private CourseDetailsResponseDTO _courseDetails;
    public CourseNotAvailPageVM(ICourseService courseService)
    {
        _courseService = courseService;
    }
    /// <summary>
    /// Because this is async void, nothing can await it, so every exception has to be caught inside
    /// it.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        try
        {
            IsLoading = true;
            IsLoaded = false;
            // With an empty query the current CourseId is reused. A non-empty query without a
            // "CourseId" key makes the indexer throw, which the catch below reports.
            var incomingCourseId = query.Any() ? HttpUtility.UrlDecode(query["CourseId"]?.ToString()) : CourseId;
            if (!string.IsNullOrEmpty(incomingCourseId))
            {
                CourseId = incomingCourseId;
                await GetCourseDetails();
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, "CourseAvailPageVM", "Please try after sometime");
        }
        finally
        {
            // Runs after success and after failure, so IsLoaded ends up true even when no details
            // arrived.
            IsLoaded = true;
            IsLoading = false;
        }
    }

    public async Task GetCourseDetails()
    {
        // A non-numeric CourseId makes Convert.ToInt32 throw a FormatException, which reaches the
        // catch in ApplyQueryAttributes.
        var response = await _courseService.GetCourseDetails(Convert.ToInt32(CourseId));
        if (!response.IsSuccess || response.Result == null)
        {
            await CommonSettings.HandleStatusAndShow(response.ResponseCode, response.Message, "CourseAvailPageVM", "Please try after sometime");
            await Shell.Current.Navigation.PopAsync();
            return;
        }
        CourseDetails = response.Result;

        var subscriptionTypes = CourseDetails?.SubscriptionType?.Split("|");

        if (subscriptionTypes != null && subscriptionTypes.Length > 0 && CourseDetails != null)
        {
            // Only the last segment of the pipe-separated list counts: "free|Grow" gives "grow"
            // and grow.png. Any other value leaves SIconSrc and SText as they were.
            switch (subscriptionTypes[subscriptionTypes.Length - 1].ToLower().Trim())
            {
                case "free":
                    SIconSrc = "free.png";
                    SText = "Free";
                    break;
                case "learn":
                    SIconSrc = "learn.png";
                    SText = "Learn";
                    break;
                case "grow":
                    SIconSrc = "grow.png";
                    SText = "Grow";
                    break;
            }
        }
    }
}
