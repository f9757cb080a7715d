/*
 * Shell page built from its markup; App makes it the window's root.
 */
using LorbeTo.Views.MainViews;
using LorbeTo.Views.StartViews;


namespace LorbeTo
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
