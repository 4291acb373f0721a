namespace WelnoNix.Core.OpenApi.ValueObject.Errors
{
    /// <summary>
    /// Represents the root object of an error response containing error details.
    /// </summary>
    public class ErrorRoot
    {
        /// <summary>
        /// A URI identifying the error type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// A brief, human-readable summary of the error.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The corresponding HTTP status code for the error.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// A unique identifier for the trace associated with the error.
        /// </summary>
        public string TraceId { get; set; }

        /// <summary>
        /// An object containing detailed information about one or more errors.
        /// </summary>
        public Errors Errors { get; set; } = new();
    }

    /// <summary>
    /// Represents a collection of error details.
    /// </summary>
    public class Errors
    {
        /// <summary>
        /// A list of string representations of exceptions encountered.
        /// </summary>
        public List<string> Exceptions { get; set; } = [];
    }
}
