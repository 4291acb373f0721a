/*
 * Exception for business-rule violations with optional Title and Detail; each constructor that
 * takes a detail also passes it on as the base Message.
 */
namespace WelnoNix.Core.Entities.Exceptions;

public class BusinessException : Exception
{
    public string Title { get; set; }
    public string Detail { get; set; }

    public BusinessException() { }

    public BusinessException(string detail) : base(detail)
    {
        Detail = detail;
    }

    public BusinessException(string detail, Exception innerException) : base(detail, innerException)
    {
        Detail = detail;
    }

    /// <summary>
    /// Title is kept only in the property; Message still shows the detail.
    /// </summary>
    public BusinessException(string title, string detail) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
    }

}
