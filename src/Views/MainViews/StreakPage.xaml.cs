using LorbeTo.Models.ResponseModels;
using LorbeTo.ViewModels.MainViewModels;

namespace LorbeTo.Views.MainViews;

public partial class StreakPage : ContentPage
{
    private readonly StreakPageVM _vm;

    public StreakPage(StreakPageVM vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Loads off the UI thread, as NotificationPage does; the VM marshals list changes itself.
        Task.Run(async () =>
        {
            await _vm.GetStreakCount();
            await _vm.Functions();
            await _vm.BindOngoingCourses();
        });
    }

    private void PreviousWeek_Clicked(object sender, EventArgs e) => LoadWeek("previous");

    private void NextWeek_Clicked(object sender, EventArgs e) => LoadWeek("next");

    /// <summary>
    /// The server moves the week of startDate by seven days for "previous"/"next".
    /// </summary>
    private void LoadWeek(string pressedText)
    {
        var firstDay = _vm.WeekDays.FirstOrDefault();
        if (firstDay == null || _vm.IsLoading) return;
        Task.Run(() => _vm.Functions(firstDay.Date, pressedText));
    }

    private async void OngoingCourse_Tapped(object sender, TappedEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is OngoingCoursesResponseDTO course)
        {
            await _vm.CheckCourseSubscriptionAndRedirect(course);
        }
    }
}
