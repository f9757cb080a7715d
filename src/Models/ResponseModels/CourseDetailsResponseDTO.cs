/*
 * Holds one course's details (names, descriptions, embed video URL, thumbnail, subscription type,
 * content count) plus the session and last-position fields grouped in the region below.
 */
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{

		public class CourseDetailsResponseDTO
		{
			public int CourseDetailsId { get; set; }
			public string? CategoryName { get; set; }
			public string? InstructorName { get; set; }
			public string? CourseName { get; set; }
			public string? Featured { get; set; }
			public string? ShortDesc { get; set; }
			public string? EmbedVideoUrl { get; set; }
            public string? ThumbImage { get; set; }
			public string? LanguageName { get; set; }
			public string? SubscriptionType { get; set; }
			public int ContentDetailsCount { get; set; }

			#region View Item session details
			/// <summary>
			/// Nullable like every string here, so a response without session data leaves these
			/// null.
			/// </summary>
			public string? UserGuid { get; set; }
			public string? PassKey { get; set; }

			/// <summary>
			/// Both last-position identifiers are kept as strings, unlike the int CourseDetailsId.
			/// </summary>
			public string? LastCHId { get; set; }
			public string? LastContDetailId { get; set; }
			#endregion End  View Item session details
		}
}
