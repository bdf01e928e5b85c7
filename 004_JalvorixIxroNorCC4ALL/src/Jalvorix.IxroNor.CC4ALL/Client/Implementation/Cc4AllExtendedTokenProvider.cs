/*
 * Fetches a login JWT from an authorize client and caches it, fetching again only when none is
 * held or the held one expires within 30 seconds. AuthenticateAsync stores the id token and
 * deployment key that every later GetTokenAsync call reuses, so it has to run first. GetTokenAsync
 * then returns the cached string until a renewal is needed.
 */
#nullable enable
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.CC4All.Models;

namespace Jalvorix.IxroNor.CC4All.Client.Implementation
{
    public class Cc4AllExtendedTokenProvider
        : ICc4AllExtendedTokenProvider
    {
        private readonly ICc4AllExtendedAuthorizeClient _cc4AllExtendedAuthorizeClient;
        private readonly ILogger<Cc4AllExtendedTokenProvider> _logger;
        private string? _idToken;
        private string? _deploymentKey;
        private JwtSecurityToken? _jwtToken;
        private string? _cachedToken;
        private ILoginData? _extendedLoginData;

        public Cc4AllExtendedTokenProvider(
            ICc4AllExtendedAuthorizeClient cc4AllExtendedAuthorizeClient,
            ILogger<Cc4AllExtendedTokenProvider> logger)
        {
            _cc4AllExtendedAuthorizeClient = cc4AllExtendedAuthorizeClient;
            _logger = logger;
        }

        public ILoginData LoginData => _extendedLoginData;
        
        public async Task<ILoginData?> AuthenticateAsync(string idToken, string deploymentKey)
        {
            _idToken = idToken;
            _deploymentKey = deploymentKey;
            await GetTokenAsync();
            
            return _extendedLoginData;
        }

        public async Task<string?> GetTokenAsync()
        {
            try
            {
                // With ValidTo at time T, any call made after T minus 30 seconds authorizes again
                // and replaces the login data, parsed token and cached string.
                if (_jwtToken == null || DateTime.UtcNow.AddSeconds(30) > _jwtToken.ValidTo)
                {
                    _extendedLoginData = await _cc4AllExtendedAuthorizeClient.AuthorizeAsync(_idToken!, _deploymentKey!);
                    
                    // A null authorize result returns null but keeps the earlier _jwtToken and
                    // _cachedToken.
                    if (_extendedLoginData == null)
                    {
                        return null;
                    }
                    
                    JwtSecurityTokenHandler handler = new();
                    _jwtToken = handler.ReadJwtToken(_extendedLoginData.Jwt);
                    _cachedToken = _extendedLoginData.Jwt;
                }

                return _cachedToken;
            }
            catch (Exception e)
            {
                // Any exception, including an unparsable JWT, is logged here and turned into a
                // null result.
                _logger.LogError(e, "Get token failed.");
                return null;
            }
        }
    }
}
