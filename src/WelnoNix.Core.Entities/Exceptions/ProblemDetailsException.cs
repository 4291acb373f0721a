/*
 * Exception built from a JSON problem-details response, deserialized case-insensitively into
 * Problem, whose Title becomes the Message.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using System.Text.Json;

namespace WelnoNix.Core.Entities.Exceptions;


public class ProblemDetailsException : Exception
{
    public Problem ProblemDetails { get; private set; }

    public ProblemDetailsException() { }

    public ProblemDetailsException(JsonElement jsonResponse)
    {
        ProblemDetails = JsonSerializer.Deserialize<Problem>(jsonResponse.GetRawText(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }

    /// <summary>
    /// With the parameterless constructor ProblemDetails stays at its default, so Message is null.
    /// </summary>
    public override string Message => ProblemDetails.Title;


}
