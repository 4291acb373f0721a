using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Paginations;


/// <summary>
/// Columns stays null until assigned, because no default list is created.
/// </summary>
[ExcludeFromCodeCoverage]
public class SelectFromQuery
{
    public List<string> Columns { get; set; }
}
