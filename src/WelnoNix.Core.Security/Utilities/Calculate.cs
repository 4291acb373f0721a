/*
 * Shortcut to the entities library's MD5 hash of one or more strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Utilities
{
    [ExcludeFromCodeCoverage]
    public static class Calculate
    {
        public static string Md5Hash(params string[] input) => Core.Entities.Utilities.Utilities.CalculateMD5Hash(input);
    }
}
