/*
 * Exception carrying Title and Detail besides its message. Detail equals the message, and the
 * parameterless constructor leaves both null.
 */
namespace WelnoNix.Core.Entities.Exceptions;

public class ForbiddenException : Exception
{
    public string Title { get; set; }
    public string Detail { get; set; }

    public ForbiddenException() { }

    public ForbiddenException(string detail) : base(detail)
    {
        Detail = detail;
    }

    public ForbiddenException(string title, string detail) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
    }
}
