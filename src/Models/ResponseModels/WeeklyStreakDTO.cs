using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the Weekly streaks data from api
    /// </summary>
    public partial class WeeklyStreakDTO:ObservableObject
    {
        /// <summary>
        /// One day of the week strip; IsStreak and TextColour update the bound day cell when
        /// changed.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime? LastLoggedIn { get; set; }
        [ObservableProperty]
        public bool _isStreak;
        [JsonIgnore] [ObservableProperty] private string _textColour;

    }
}
