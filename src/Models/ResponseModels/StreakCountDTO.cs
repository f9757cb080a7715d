/*
 * Streak summary for a user: GUID, end value as text, and integer length.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class StreakCountDTO
    {
        public string? UserGuid { get; set; }
        public string? StreakEnd { get; set; }
        public int StreakLength { get; set; }
    }
}
