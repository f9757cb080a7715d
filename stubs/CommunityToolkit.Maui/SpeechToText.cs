// Stand-in for the CommunityToolkit.Maui package (not served here): only the members LorbeTo uses.
// This file: speech to text, whose listening the platform does (here the phone stand-in installs it).
using System.Globalization;

namespace CommunityToolkit.Maui.Media
{
    /// <summary>Turns what the user says into text.</summary>
    public interface ISpeechToText
    {
        /// <summary>Asks the user for the microphone; true when it is granted.</summary>
        Task<bool> RequestPermissions(CancellationToken cancellationToken = default);

        /// <summary>Listens to the user and returns what was recognised, or why nothing was.</summary>
        Task<SpeechToTextResult> ListenAsync(CultureInfo culture, IProgress<string>? recognitionResult, CancellationToken cancellationToken = default);
    }

    public static class SpeechToText
    {
        static ISpeechToText? s_default;

        /// <summary>The platform's speech to text, which the platform sets at start.</summary>
        public static ISpeechToText Default => s_default ?? throw new NotSupportedException("This platform has no speech to text.");

        internal static void SetDefault(ISpeechToText? implementation) => s_default = implementation;
    }

    /// <summary>What was recognised (<see cref="Text"/>), or the <see cref="Exception"/> that says why nothing was.</summary>
    public sealed record SpeechToTextResult(string? Text, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;
    }
}
