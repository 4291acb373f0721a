/*
 * Exception for failed updates that can carry Title, Detail and a read-only list of entry strings
 * alongside the base Message.
 */
namespace WelnoNix.Core.Entities.Exceptions;

public class UpdateException : Exception
{
    public string Title { get; set; }
    public string Detail { get; set; }
    /// <summary>
    /// Starts as an empty list, so constructors without entries leave it empty rather than null; a
    /// passed list is stored as given, and if it is null, Entries is null.
    /// </summary>
    public IReadOnlyList<string> Entries { get; } = [];
    
    public UpdateException() { }
    
    public UpdateException(string detail) : base(detail)
    {
        this.Detail = detail;
    }

    public UpdateException(string title, string detail, Exception innerException) : base(detail, innerException)
    {
        this.Title = title;
        this.Detail = detail;
    }

    public UpdateException(string title, string detail, IReadOnlyList<string> entries) : base(detail)
    {
        this.Title = title;
        this.Detail = detail;
        this.Entries = entries;
    }
    
    public UpdateException(string detail, IReadOnlyList<string> entries) : base(detail)
    {
        Detail = detail;
        Entries = entries;
    }
}
