/*
 * Hides the Android underline of time pickers by making the native background tint transparent.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler;

public class CustomTimePickerHandler : TimePickerHandler
{
    public CustomTimePickerHandler()
    {
        // Added to the shared static mapper, so every time picker handler gets it.
        TimePickerHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
        {
            if (handler.PlatformView != null)
            {
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);//Set Background Underline Transparent
            }
        });
    }
}
