using System.Collections.ObjectModel;
using LorbeTo.Helpers;
using LorbeTo.Models.BindingModels;
using LorbeTo.Models.ResponseModels;
using Microsoft.Maui.Handlers;

namespace LorbeTo.Views.Popups;

public partial class FilterPopup : ContentPage
{
    private readonly ObservableCollection<CategoryResponseDTO> _categories;
    private readonly ObservableCollection<InstructorResponseDTO> _instructors;
    private readonly ObservableCollection<StaticFilter> _sortByFilters;

    public event Action ApplyFilter;

    public FilterPopup(ObservableCollection<CategoryResponseDTO> categories, ObservableCollection<InstructorResponseDTO> instructors, ObservableCollection<StaticFilter> sortByFilters)
    {
        InitializeComponent();

        // The collections are held by reference, so toggled IsSelected flags persist in the
        // caller's lists after the sheet closes, even without Apply.
        _categories = categories;
        _instructors = instructors;
        _sortByFilters = sortByFilters;

        BindableLayout.SetItemsSource(CategoryList, _categories);
        BindableLayout.SetItemsSource(InstructorList, _instructors);
        SortByPickr.ItemsSource = _sortByFilters; // Adding data to pickr
        // A picker item with IsSelected set is the initial choice; RestorePreviousSelections then
        // overrides it when App.SortByFilter matches a Value.
        SortByPickr.SelectedItem = _sortByFilters.FirstOrDefault(o => o.IsSelected); // Adding selection to pickr
        SortByPickr.ItemDisplayBinding = new Binding("Key"); // Set Model prop as Display Prop
        RestorePreviousSelections();
    }

    private void RestorePreviousSelections()
    {
        // Restore Sort By Filter
        if (!string.IsNullOrWhiteSpace(App.SortByFilter))
        {
            var selectedSortFilter = _sortByFilters.FirstOrDefault(x => x.Value == App.SortByFilter);
            if (selectedSortFilter != null)
            {
                SortByPickr.SelectedItem = selectedSortFilter;
            }
        }

        // Restore Categories
        if (!string.IsNullOrWhiteSpace(App.CategoryIds))
        {
            // The saved IDs must be comma-separated integers, the format ApplyFilter_Clicked
            // writes; int.Parse throws on any other token, and the constructor does not catch it.
            var categoryIds = App.CategoryIds.Split(',').Select(int.Parse).ToList();
            foreach (var category in _categories)
            {
                if (categoryIds.Contains(category.Id))
                {
                    category.IsSelected = true;
                }
            }
        }

        // Restore Instructors
        if (!string.IsNullOrWhiteSpace(App.InstructorIds))
        {
            var instructorIds = App.InstructorIds.Split(',').Select(int.Parse).ToList();
            foreach (var instructor in _instructors)
            {
                if (instructorIds.Contains(instructor.Id))
                {
                    instructor.IsSelected = true;
                }
            }
        }
    }

    private async Task Close()
    {
        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// A tap on the dimmed backdrop closes the sheet without saving.
    /// </summary>
    private async void TapGestureRecognizer_OnTapped(object? sender, TappedEventArgs e)
    {
        await Close();
    }

    private T? GetSelectedItem<T>(object sender) where T : class
    {
        if (sender is BindableObject bindableObject &&
            bindableObject.BindingContext is T selectedItem)
        {
            return selectedItem;
        }

        return null;
    }

    /// <summary>
    /// click on category radio element
    /// </summary>
    private async void CatFilters_Tapped(object? sender, TappedEventArgs e)
    {
        try
        {
            var selectedItem = GetSelectedItem<CategoryResponseDTO>(sender);
            if (selectedItem is not null)
            {
                // The checkbox, its label and the row grid all route here, so a tap anywhere on
                // the row toggles the same item through the IsSelected binding.
                selectedItem.IsSelected = !selectedItem.IsSelected;
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(FilterPopup), "Please try after sometime");
        }
    }

    private async void ApplyFilter_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // The button is disabled so repeated taps cannot apply twice while the sheet is
            // closing; finally re-enables it even when an exception is shown.
            BtnApply.IsEnabled = false;
            var sortingOption = SortByPickr.SelectedItem as StaticFilter;
            // With no picker choice, App.SortByFilter keeps its earlier value rather than being
            // cleared.
            if (sortingOption != null)
            {
                App.SortByFilter = sortingOption.Value;
            }

            if (BindableLayout.GetItemsSource(CategoryList) is IEnumerable<CategoryResponseDTO> categories)
            {
                var selectedCategories = categories.Where(x => x.IsSelected).ToList();
                // No ticked items gives an empty string, which RestorePreviousSelections treats as
                // no filter. Example: IDs 3 and 7 give "3,7".
                App.CategoryIds = string.Join(",", selectedCategories.Select(x => x.Id));
            }

            if (BindableLayout.GetItemsSource(InstructorList) is IEnumerable<InstructorResponseDTO> instructors)
            {
                var selectedInstructors = instructors.Where(x => x.IsSelected).ToList();
                App.InstructorIds = string.Join(",", selectedInstructors.Select(x => x.Id));
            }

            // Subscribers run after the App values are written, so they read the new choices.
            ApplyFilter?.Invoke();

            await Close();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(FilterPopup), "Please try after sometime");
        }
        finally
        {
            BtnApply.IsEnabled = true;
        }
    }

    /// <summary>
    /// Mimic a click on pickr element
    /// </summary>
    private void SortBy_Picker_Tapped(object? sender, TappedEventArgs e)
    {
        ClickSortByPicker();
    }

    /// <summary>
    /// Mimic a click on pickr element
    /// </summary>
    private void ClickSortByPicker()
    {
        // The handler exists only once the picker is attached to a platform view; before that the
        // tap does nothing.
        if (this.SortByPickr.Handler is IPickerHandler pickerHandler)
        {
#if ANDROID
            pickerHandler.PlatformView.PerformClick();
#endif
        }
    }

    /// <summary>
    /// click on instructors radio element
    /// </summary>
    private async void InstrsFilters_Tapped(object? sender, TappedEventArgs e)
    {
        try
        {
            var selectedItem = GetSelectedItem<InstructorResponseDTO>(sender);
            if (selectedItem is not null)
            {
                selectedItem.IsSelected = !selectedItem.IsSelected;
            }
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(FilterPopup), "Please try after sometime");
        }
    }

    private async void Cancel_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // Clear Sort By Filter
            SortByPickr.SelectedItem = null;
            // Clear writes empty values and notifies the caller at once, without waiting for
            // Apply.
            App.SortByFilter = "";

            // Clear Category Filters
            foreach (var category in _categories)
            {
                category.IsSelected = false;
            }
            App.CategoryIds = "";

            // Clear Instructor Filters
            foreach (var instructor in _instructors)
            {
                instructor.IsSelected = false;
            }
            App.InstructorIds = "";

            ApplyFilter?.Invoke();

            await Close();
        }
        catch (Exception ex)
        {
            await CommonSettings.HandleExceptionAndShow(ex, nameof(FilterPopup), "Please try after sometime");
        }
    }
}
