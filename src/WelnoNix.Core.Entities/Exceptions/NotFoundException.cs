/*
 * Exception carrying Title and Detail. DeleteProductHandler passes only a detail, so Title stays
 * null there.
 */
namespace WelnoNix.Core.Entities.Exceptions;

public class NotFoundException : Exception
{
    public string Title { get; set; }
    public string Detail { get; set; }

    public NotFoundException() { }

    public NotFoundException(string detail) : base(detail)
    {
        Detail = detail;
    }

    public NotFoundException(string title, string detail) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
    }
}
