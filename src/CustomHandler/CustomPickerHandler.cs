/*
 * Hides the Android underline of pickers by making the native background tint transparent.
 */
using Android.Content.Res;
using Android.Graphics;
using Microsoft.Maui.Handlers;

namespace LorbeTo.CustomHandler
{
    public class CustomPickerHandler : PickerHandler
    {
        public CustomPickerHandler()
        {
            // Customize the handler for Android
            PickerHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
            {
                if (handler.PlatformView != null)
                {
                    handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);//Set Underline Transparent
                }
            });
        }
    }
}
