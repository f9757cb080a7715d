/*
 * Loads the current user's profile details while a loading indicator shows, and stores them in
 * CurrentData for the page to bind to. If the response fails or has no result, it shows the status
 * and pops the page, so the page is not left open without data.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace LorbeTo.ViewModels.SubViewModels;

public partial class ProfileDetailsPageVM : ObservableValidator
{
    private readonly IStudentService _studentService;
    private readonly ILoadingService _loadingService;

    [ObservableProperty]
    private ProfileDetailsResponseDTO _currentData;

    // Constructor
    public ProfileDetailsPageVM(IStudentService studentService, ILoadingService loadingService)
    {
        _studentService = studentService;
        _loadingService = loadingService;
    }
    // Async functionality
    public async Task Functions()
    {
        try
        {
            ResponseDTO<ProfileDetailsResponseDTO> apiResult;
            // Closes the loader before any error dialog or navigation, so it does not cover them,
            // and when the call throws.
            using (await _loadingService.Show())
                apiResult = await _studentService.GetUserProfileDetails();
            // Both a failed call and a success with a null result take this path.
            if (!apiResult.IsSuccess || apiResult.Result == null)
            {
                await CommonSettings.HandleStatusAndShow(apiResult.ResponseCode, apiResult.Message,
                    "EditProfileDetailsPageVM", "Please try after sometime");
                await Shell.Current.Navigation.PopAsync();
                return;
            }
            // Setting the generated property notifies the bindings.
            CurrentData = apiResult.Result;
        }
        catch (Exception e)
        {
            // This also catches exceptions thrown by PopAsync. CurrentData keeps its previous
            // value.
            await CommonSettings.HandleExceptionAndShow(e, "ProfileDetailsPageVM", "Please try after sometime");
        }
    }
}
