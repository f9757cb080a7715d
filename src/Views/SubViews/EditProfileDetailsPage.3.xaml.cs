using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Services;
using LorbeTo.Services.CIServices;
using LorbeTo.Services.IServices;
using LorbeTo.ViewModels.SubViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LorbeTo.Views.SubViews;

public partial class EditProfileDetailsPage : ContentPage
{
}
