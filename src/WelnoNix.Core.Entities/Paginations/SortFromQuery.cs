using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Paginations;
/// <summary>
/// Property and Descending match the arguments of QueryConfigurator&lt;T&gt;.OrderBy(string, bool).
/// </summary>
[ExcludeFromCodeCoverage]
public class SortFromQuery
{
    public string Property { get; set; }
    public bool Descending { get; set; }
}
