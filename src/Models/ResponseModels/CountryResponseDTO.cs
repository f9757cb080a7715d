/*
 * Holds a single country name, empty rather than null by default.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class CountryResponseDTO
    {
        public string CountryName { get; set; } = string.Empty;
    }

}
