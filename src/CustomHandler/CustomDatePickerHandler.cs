/*
 * Removes the Android underline from date pickers by making the native view's background tint
 * transparent.
 */
using Microsoft.Maui.Handlers;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace LorbeTo.CustomHandler
{
    public class CustomDatePickerHandler : DatePickerHandler
    {
        public CustomDatePickerHandler()
        {
            // Customize the handler for Android
            DatePickerHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
            {
                if (handler.PlatformView != null)
                {
                    handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);//Set Underline Transparent
                }
            });
        }
    }
}
