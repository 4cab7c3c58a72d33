/*
 * Issues and checks HMAC-SHA256 signed JWTs that carry only the user id, signed with the
 * configured Jwt:Key. Program uses the same ValidationParameters for bearer authentication, so a
 * token from GenerateAsync is accepted on authorized requests.
 */
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using StudyLib.API.Data;

namespace StudyLib.API.Models.Identity
{
    public class StudyLibTokenProvider : IUserTwoFactorTokenProvider<ApplicationUser>
    {
        private readonly TokenValidationParameters _parameters;

        public StudyLibTokenProvider(IConfiguration configuration)
        {
            // A missing Jwt:Key makes Encoding.UTF8.GetBytes throw, so construction fails.
            _parameters = ValidationParameters(configuration["Jwt:Key"]);
        }

        public static TokenValidationParameters ValidationParameters(string key)
        {
            // Issuer and audience are not checked, since created tokens carry neither. The
            // signature is checked, and by default so is the lifetime.
            return new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)),
                ValidateIssuer = false,
                ValidateAudience = false
            };
        }

        public Task<string> GenerateAsync(string purpose, UserManager<ApplicationUser> manager, ApplicationUser user)
        {
            return Task.FromResult(new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Id) }),
                SigningCredentials = new SigningCredentials(_parameters.IssuerSigningKey, SecurityAlgorithms.HmacSha256)
            }));
        }

        public async Task<bool> ValidateAsync(string purpose, string token, UserManager<ApplicationUser> manager, ApplicationUser user)
        {
            var result = await new JsonWebTokenHandler().ValidateTokenAsync(token, _parameters);
            // The purpose is ignored. The token must validate, and its NameIdentifier claim must
            // equal this user's id, so a valid token for another user fails.
            return result.IsValid && result.ClaimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value == user.Id;
        }

        public Task<bool> CanGenerateTwoFactorTokenAsync(UserManager<ApplicationUser> manager, ApplicationUser user)
        {
            // False keeps Identity from offering this provider as a two-factor option.
            // GenerateAsync can still be called by the provider's name.
            return Task.FromResult(false);
        }
    }
}
