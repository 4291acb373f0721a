/*
 * One filter from a query: property, operator and value as strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Paginations;
[ExcludeFromCodeCoverage]
public class FilterFromQuery
{
    public string Property { get; set; }
    public string Operator { get; set; }
    public string Value { get; set; }
}
