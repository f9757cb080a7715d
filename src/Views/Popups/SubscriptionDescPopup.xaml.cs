/*
 * Shows a subscription's title and description on a page, which closes by popping the modal
 * navigation stack when its tap gesture fires.
 */
using LorbeTo.Models.ResponseModels;

namespace LorbeTo.Views.Popups;

public partial class SubscriptionDescPopup : ContentPage
{
    public SubscriptionDescPopup(HomeSubscriptionResponseDTO homeSubscriptionResponseDTO)
    {
        InitializeComponent();
      
        // The labels are set once here, so later changes to the DTO don't reach the page.
        SubscriptionTitle.Text = homeSubscriptionResponseDTO.SubscriptionTitle;
        SubscriptionDescription.Text = homeSubscriptionResponseDTO.Description;
    }

    async Task Close()
    {
        await Navigation.PopModalAsync();
    }

    private async void TapGestureRecognizer_OnTapped(object sender, TappedEventArgs e)
    {
        await Close();
    }
}
