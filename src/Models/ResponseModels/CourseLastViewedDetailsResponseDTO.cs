/*
 * Holds a course's name and int id with the same session and last-position string fields as
 * CourseDetailsResponseDTO, plus LoginId.
 */
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{

		public class CourseLastViewedDetailsResponseDTO
		{
			public string? CourseName { get; set; }
			#region View Item session details
			public string? UserGuid { get; set; }
			public string? PassKey { get; set; }
			public string? LoginId { get; set; }

			public int CourseId { get; set; }

			public string? LastCHId { get; set; }
			public string? LastContDetailId { get; set; }
			#endregion End  View Item session details
		}
}
