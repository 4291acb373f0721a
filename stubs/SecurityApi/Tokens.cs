// Stand-in for the company's sign-in, which is not rebuilt: signs a JWT with the example's JwtSetting key
// for the user, roles, tenant and scope that it is asked for.
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace WelnoNix.Core.Stubs.SecurityApi;

public record TokenRequest(string UserId, string[] Roles, string TenantId, string[] Scopes);

public static class Tokens
{
    public static string Sign(TokenRequest request, IConfiguration configuration)
    {
        var claims = new List<Claim> { new("user_id", request.UserId), new("user_name", request.UserId), new("tenant_id", request.TenantId) };
        claims.AddRange(request.Roles.Select(role => new Claim("role", role)));
        claims.AddRange(request.Scopes.Select(scope => new Claim("scope", scope)));

        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = configuration["Jwt:Issuer"],
            Audience = configuration["Jwt:Audience"],
            Expires = DateTime.UtcNow.AddMinutes(60),
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:SecretKey"]!)), SecurityAlgorithms.HmacSha256),
        });
    }
}
