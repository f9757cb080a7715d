/*
 * Describes one application release: display and build version strings, the .NET version, a
 * mandatory flag, descriptive title and message, release date, download link and status. String
 * members start as empty strings, so fields absent from the data stay empty rather than null.
 */
namespace LorbeTo.Models.ResponseModels.CommonModels
{
    public class VersionUpdates
    {
        public int Id { get; set; }
        public string ApplicationDisplayVersion { get; set; } = string.Empty;
        public string ApplicationVersion { get; set; } = string.Empty;
        public string DotNetVersion { get; set; } = string.Empty;
        public bool IsMandatory { get; set; }
        public string DescTittle { get; set; } = string.Empty;
        public string DescMessage { get; set; } = string.Empty;
        public DateTime ReleaseDate { get; set; }
        public string ApkLink { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
    }
}
