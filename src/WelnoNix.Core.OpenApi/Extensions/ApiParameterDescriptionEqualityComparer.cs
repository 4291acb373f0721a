using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace WelnoNix.Core.OpenApi.Extensions;

/// <summary>
/// Represents the method that defines the equality comparer for <see cref="ApiParameterDescription"/>.
/// </summary>
internal sealed class ApiParameterDescriptionEqualityComparer : IEqualityComparer<ApiParameterDescription>
{
    /// <summary>
    /// Lazy builds the single instance on first use and is thread-safe by default.
    /// </summary>
    private static readonly Lazy<ApiParameterDescriptionEqualityComparer> _instance = new(() => new());
    /// <summary>
    /// Gets the instance of <see cref="ApiParameterDescriptionEqualityComparer"/>. 
    /// </summary>
    public static ApiParameterDescriptionEqualityComparer Instance => _instance.Value;
    /// <summary>
    /// The private constructor makes Instance the only way to get a comparer.
    /// </summary>
    private ApiParameterDescriptionEqualityComparer()
    {
    }
    /// <summary>
    /// Gets the hash code of the object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>The hash code. </returns>
    public int GetHashCode(ApiParameterDescription obj)
    {
        // Unchecked lets the multiply-add wrap on overflow instead of throwing in checked builds.
        unchecked
        {
            // The hash uses the same four members as Equals, so equal descriptions always hash
            // alike.
            int hash = 17;
            hash = hash * 23 + obj.ModelMetadata.GetHashCode();
            hash = hash * 23 + obj.Name.GetHashCode();
            hash = hash * 23 + obj.Source.GetHashCode();
            hash = hash * 23 + obj.Type.GetHashCode();
            return hash;
        }
    }
    /// <summary>
    /// Gets the hash code of the object.
    /// </summary>
    /// <param name="x">x object to be compared.</param>
    /// <param name="y">y object to be compared.</param>
    /// <returns>True if the objects are equal; otherwise, false.</returns>
    public bool Equals(ApiParameterDescription? x, ApiParameterDescription? y)
    {
        // The same reference, including both null, counts as equal.
        if(ReferenceEquals(x, y)) return true;
        if(x == null || y == null) return false;
        // Each compared member must be non-null on x, because Equals is called on it directly.
        if(!x.ModelMetadata.Equals(y.ModelMetadata)) return false;
        if(!x.Name.Equals(y.Name)) return false;
        if(!x.Source.Equals(y.Source)) return false;
        if(!x.Type.Equals(y.Type)) return false;
        return true;
    }
}
