/*
 * Failed-payment page whose retry button pops it off the Shell navigation stack, back to the
 * previous page.
 */
using LorbeTo.Helpers;

namespace LorbeTo.Views.SubViews;

public partial class PaymentFailedPage : ContentPage
{
    public PaymentFailedPage()
    {
        InitializeComponent();
    }

    private async void TryAgain_Clicked(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.Navigation.PopAsync(true);

        }
        catch (Exception ex)
        {
            // Catching here keeps navigation errors from escaping the async void handler.
            await CommonSettings.HandleExceptionAndShow(ex, nameof(PaymentSuccessPage), "Please try after sometime");
        }
    }
}
