using LorbeTo.ViewModels.SubViewModels;
using Microsoft.Maui.Controls;

namespace LorbeTo.Views.SubViews
{
    public partial class EditProfileDetailsPage : ContentPage
    {
        public EditProfileDetailsPage()
        {
            // Must run before the binding context is set so the XAML bindings exist to receive it.
            InitializeComponent();
            // The page creates its own view model, so each new page instance starts with fresh
            // state.
            BindingContext = new EditProfileDetailsPageVM();
        }
    }
}
