// Stand-in for IIS Windows authentication: the site takes the login from User.Identity.Name, which
// IIS fills with the Windows login (DOMAIN\user). Here the request names that login in the
// X-Windows-Login header; a request without it stays anonymous and [Authorize] refuses it.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace WindowsAuthentication
{
    public sealed class WindowsLoginHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string Scheme = "Windows";

        public const string Header = "X-Windows-Login";

        public WindowsLoginHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var login = Request.Headers[Header].ToString();
            if (string.IsNullOrWhiteSpace(login))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, login.Trim()) }, Scheme);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
        }
    }
}
