/*
 * General-purpose exception with the same Title and Detail shape as BusinessException; each
 * constructor taking a detail mirrors it into the base Message, and only the overloads with a
 * title set Title.
 */
namespace WelnoNix.Core.Entities.Exceptions;

public class GeneralException : Exception
{
    public string Detail { get; set; }
    public string Title { get; set; }

    public GeneralException() { }

    public GeneralException(string title, string detail) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
    }

    public GeneralException(string detail, Exception innerException) : base(detail, innerException)
    {
        Detail = detail;
    }

    public GeneralException(string title, string detail, Exception innerException) : base(detail, innerException)
    {
        this.Title = title;
        this.Detail = detail;
    }
    
    /// <summary>
    /// A single string argument binds here and becomes Detail, not Title.
    /// </summary>
    public GeneralException(string detail) : base(detail)
    {
        Detail = detail;
    }
}
