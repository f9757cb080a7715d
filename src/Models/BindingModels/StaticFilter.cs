/*
 * A sort option whose Key holds readable text and Value a short code, with a selection flag; the
 * static factory supplies the fixed set of sort choices.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.BindingModels
{
    /// <summary>
    /// Class to get the static sort filters with key value pair
    /// </summary>
    public partial class StaticFilter : ObservableObject
    {

        /// <summary>
        /// IsSelected is generated with change notification and excluded from JSON, so selection is
        /// never read from or written to payloads.
        /// </summary>
        [JsonIgnore]
        [ObservableProperty]
        private bool _isSelected;
        public string? Key { get; set; }
        public string? Value { get; set; }

        /// <summary>
        /// Builds a new list of five options on every call, so toggling IsSelected in one list
        /// never affects another; every option starts unselected.
        /// </summary>
        public static List<StaticFilter> GetSortByFilters()
        {
            return new List<StaticFilter>
            {
                new() { Key = "Default", Value = "all", IsSelected = false },
                new() { Key = "A to Z", Value = "AtoZ",IsSelected = false },
                new() { Key = "Z to A", Value = "ZtoA",IsSelected = false },
                new() { Key = "Newest First", Value = "NewestFirst",IsSelected = false },
                new() { Key = "Oldest First", Value = "OldestFirst",IsSelected = false },
            };
        }
    }
}
