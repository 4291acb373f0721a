/*
 * Validation exception holding either a Title and Detail pair or a sequence of IFailure items; the
 * failure overload builds its Message from them.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;

namespace WelnoNix.Core.Entities.Exceptions;

public class ValidationException : Exception
{
    public IEnumerable<IFailure> Failures { get; }
    public string Title { get; set; }
    public string Detail { get; set; }

    public ValidationException() { }

    public ValidationException(string detail) : base(detail)
    {
        Detail = detail;
    }
    
    public ValidationException(string title, string detail) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
    }

    public ValidationException(string title, string detail, Exception innerException) : base(detail, innerException)
    {
        this.Title = title;
        this.Detail = detail;
    }

    /// <summary>
    /// Each failure is rendered as "PropertyName: ErrorMessage" and the parts are joined with a
    /// newline plus comma, after a fixed Spanish prefix; failures A/"x" and B/"y" end the message
    /// with "A: x\n, B: y". The sequence itself is stored, so a lazy query is enumerated again when
    /// Failures is read.
    /// </summary>
    public ValidationException(IEnumerable<IFailure> failures) : base($"Error en la validación de datos {string.Join("\n, ", failures.Select(c => $"{c?.PropertyName}: {string.Join(", ", c?.ErrorMessage)}"))}")
    {
        Failures = failures;
    }
}
