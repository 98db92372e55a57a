/*
 * Signs a user in with a username and password against the authentication API, turns the HTTP
 * outcome into a LoginResponse, and keeps the signed-in user both in memory and in secure storage.
 * LoginWithUsernamePasswordAsync builds a JSON POST, and ProcessLoginHttpRequest sends it and maps
 * each failure to a result; on success SaveCredentials updates the token component, CurrentUser
 * and storage in that order. SetupLastChance restores CurrentUser from storage once per instance,
 * and LogOut clears the token, the user and storage. DidSignIn, DidChange and DidSignOut tell
 * listeners about these changes.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.WebApi;
using SolsaVel.Core.WebApi.AccessToken;
using SolsaVel.Core.WebApi.Exceptions;
using SolsaVel.Core.WebApi.Models;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        readonly IApiConfig apiConfig;
        readonly IHttpRequestBuilder httpRequestBuilder;
        readonly IHttpConnection httpConnection;
        readonly IHttpResponseMessageHandler httpResponseMessageHandler;
        readonly IDeviceInfoService deviceInfoService;
        readonly ISecureStorageService secureStorageService;
        readonly IRevokeAccessTokenApi revokeAccessTokenApi;
        readonly ITokenComponent tokenComponent;

        /// <summary>
        /// Path appended to the authentication context's base URI to request session tokens.
        /// </summary>
        const string ApiPathGetAuthToken = "/UserSessions";
        /// <summary>
        /// Error codes in a 400 response body that ParseLoginBadRequestError maps to
        /// AppConfigFailure instead of AccessDenied.
        /// </summary>
        const string LoginErrorInvalidClientId = "InvalidClientId";
        const string LoginErrorInvalidGrantType = "InvalidGrantType";
        const string LoginErrorMissingDeviceId = "EmptyClientDeviceId";

        /// <summary>
        /// Makes SetupLastChance load from storage at most once per instance.
        /// </summary>
        bool _setupComplete;

        public AuthenticationService(IApiConfig apiConfig,
                                      IHttpRequestBuilder httpRequestBuilder,
                                      IHttpConnection httpConnection,
                                      IHttpResponseMessageHandler httpResponseMessageHandler,
                                      IDeviceInfoService deviceInfoService,
                                      ISecureStorageService secureStorageService,
                                      IRevokeAccessTokenApi revokeAccessTokenApi,
                                      ITokenComponent tokenComponent)
        {
            this.apiConfig = apiConfig;
            this.httpRequestBuilder = httpRequestBuilder;
            this.httpConnection = httpConnection;
            this.httpResponseMessageHandler = httpResponseMessageHandler;
            this.deviceInfoService = deviceInfoService;
            this.secureStorageService = secureStorageService;
            this.revokeAccessTokenApi = revokeAccessTokenApi;
            this.tokenComponent = tokenComponent;

            _setupComplete = false;
        }
        
        /// <summary>
        /// Null while nobody is signed in. SetupLastChance and SaveCredentials set it, and LogOut
        /// clears it.
        /// </summary>
        public UserModel CurrentUser { get; private set; } = null;

        /// <summary>
        /// Null when no user is loaded. ProcessLoginHttpRequest uses it to decide whether new
        /// tokens may replace the current session.
        /// </summary>
        public string CurrentUserId => CurrentUser?.ID.ToString();
        
        public event EventHandler DidSignIn;
        public event EventHandler DidSignOut;
        public event EventHandler DidChange;
        
        public async Task SetupLastChance()
        {
            if (_setupComplete)
            {
                return;
            }

            // Set before the await, so a second call made while the load is still running returns
            // at once, possibly before CurrentUser is filled.
            _setupComplete = true;

            CurrentUser = await secureStorageService.LoadUserModel();

            if (CurrentUser != null)
            {
                Logger.Singleton.Info(nameof(AuthenticationService), "SetupLastChance Completed. Current User data found.");
            }
            else
            {
                Logger.Singleton.Info(nameof(AuthenticationService), "SetupLastChance Completed. No Current User data found.");
            }
        }
        
        public async Task<LoginResponse> LoginWithUsernamePasswordAsync(string username, string password, CancellationToken cancellationToken)
        {
            var apiUrl = apiConfig.AuthenticationContext.BuildFullUri(ApiPathGetAuthToken);

            var loginRequestModel = new LoginRequestModel
            {
                ClientId = apiConfig.ClientId,
                DeviceId = deviceInfoService.DeviceID,
                GrantType = "password",
                Username = username,
                Password = password
            };

            var request = httpRequestBuilder.BuildRequestWithJson(HttpMethod.Post, apiUrl.ToString(), loginRequestModel, true);
            // Cancellation is checked after the request is built and before anything is sent.
            cancellationToken.ThrowIfCancellationRequested();
            
            var result = await ProcessLoginHttpRequest(request, cancellationToken);
            // Throwing here discards the result even if ProcessLoginHttpRequest already saved
            // credentials, so a cancelled call can still leave the user signed in.
            cancellationToken.ThrowIfCancellationRequested();
            
            return result;
        }

        public async Task<bool> LogOut(bool forceLogout)
        {
            // With forceLogout the server-side revoke is skipped. The token passed to the revoke
            // call comes from a new source that is never cancelled. If the revoke throws, none of
            // the local clearing below runs.
            if (!forceLogout)
            {
                CancellationToken cancellationToken = new CancellationTokenSource().Token;
                await revokeAccessTokenApi.RevokeAccessToken(cancellationToken);                
            }

            tokenComponent.Clear();

            CurrentUser = null;             
            
            // Raised after the token and user are cleared but before secure storage is wiped. The
            // storage clear's result becomes the return value.
            DidSignOut?.Invoke(this, EventArgs.Empty);

            return secureStorageService.ClearSecureStorage();
        }

        async Task<LoginResponse> ProcessLoginHttpRequest(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken)
        {
            // Stays GenericFailure when the response has no Tokens.
            var loginResult = LoginResponse.GenericFailure;
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                Logger.Singleton.Info(nameof(AuthenticationService), "Attempting sign-in");

                httpResponseMessage = await httpConnection.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                var loginResponse = await httpResponseMessageHandler.ProcessResponseAsync<LoginResponseModel>(httpResponseMessage);
                cancellationToken.ThrowIfCancellationRequested();

                // An unverified account gets AccessDenied, and its tokens are neither checked nor
                // saved.
                if (loginResponse.Verified == false)
                {
                    Logger.Singleton.Info(nameof(AuthenticationService), "User not verified, login aborted.");
                    return loginResult = LoginResponse.AccessDenied;
                }
                
                if (loginResponse.Tokens != null)
                {
                    var newSessionValid = tokenComponent.ValidateNewSessionToken(loginResponse.Tokens, CurrentUserId);
                    // if we were not logged in or if we are logged in and the access token subject matches us
                    if (CurrentUserId is null || newSessionValid)
                    {
                        await SaveCredentials(apiConfig.AuthenticationContext, loginResponse);
                        Logger.Singleton.Info(nameof(AuthenticationService), $"Access token validTo=[{tokenComponent.JwtToken.ValidTo.ToUniversalTime()}]");
                        // A cancellation at this point leaves the new credentials saved, but the
                        // caller gets OperationCanceledException and DidSignIn is not raised.
                        cancellationToken.ThrowIfCancellationRequested();

                        loginResult = LoginResponse.Success;
                        DidSignIn?.Invoke(this, EventArgs.Empty);                        
                    }
                    else if(!newSessionValid)
                    {
                        loginResult = LoginResponse.ReauthenticationSubjectFailure;
                    }
                }
                else
                {
                    Logger.Singleton.Error(nameof(AuthenticationService), "Sign-in response did not contain an access token");
                }
            }
            catch (HttpConnectionException httpConnectionException)
            {
                loginResult = LoginResponse.InternalServerError;

                Logger.Singleton.Error(nameof(AuthenticationService), "HttpConnectionException processing login request");
                Logger.Singleton.LogSilentException(httpConnectionException);
            }
            catch (WebException webException)
            {
                loginResult = LoginResponse.NetworkFailure;

                Logger.Singleton.Error(nameof(AuthenticationService), "WebException processing login request");
                Logger.Singleton.LogSilentException(webException);
            }
            catch (InvalidStatusCodeException invalidStatusCodeException)
            {
                // 400 is mapped from the response's error code, 401 gives AccessDenied, 408 gives
                // OperationTimeout, and every other code, including 500, gives GenericFailure.
                switch (invalidStatusCodeException.HttpCode)
                {
                    case HttpStatusCode.BadRequest:
                        // Error is null when no error body was parsed, which
                        // ParseLoginBadRequestError treats as AccessDenied.
                        loginResult = ParseLoginBadRequestError(invalidStatusCodeException.HttpErrorResponse?.Error);
                        break;
                    case HttpStatusCode.Unauthorized:
                        loginResult = LoginResponse.AccessDenied;
                        break;
                    case HttpStatusCode.RequestTimeout:
                        loginResult = LoginResponse.OperationTimeout;
                        break;
                    case HttpStatusCode.InternalServerError:
                    default:
                        loginResult = LoginResponse.GenericFailure;
                        break;
                }

                Logger.Singleton.Error(nameof(AuthenticationService), $"InvalidStatusCodeException processing login request loginResult=[{loginResult}] HttpCode=[{invalidStatusCodeException.HttpCode}] ResponseContent=[{invalidStatusCodeException.Content}]");
                Logger.Singleton.LogSilentException(invalidStatusCodeException);
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }

            return loginResult;
        }

        /// <summary>
        /// Returns AppConfigFailure for the three client-configuration codes and AccessDenied for
        /// anything else, including null or an unknown code.
        /// </summary>
        LoginResponse ParseLoginBadRequestError(string errorDescription)
        {
            var loginResult = LoginResponse.AccessDenied;

            switch (errorDescription)
            {
                case LoginErrorInvalidClientId:
                case LoginErrorInvalidGrantType:
                case LoginErrorMissingDeviceId:
                    loginResult = LoginResponse.AppConfigFailure;
                    break;
            }

            return loginResult;
        }

        bool ValidateNewSessionToken(TokenModel newAccessToken)
        {
            // ReadJwtToken only parses the token. The comparison is between its subject claim and
            // CurrentUserId, so with no current user a token carrying a subject gives false.
            var jwtNewSessionToken = new JwtSecurityTokenHandler().ReadJwtToken(newAccessToken.AccessToken);
            return jwtNewSessionToken.Subject == CurrentUserId;
        }

        /// <summary>
        /// Updates the token component first, then builds CurrentUser and persists the user and
        /// tokens, and raises DidChange last. A null or non-numeric UserId makes int.Parse throw
        /// after the token component has already been updated, so nothing is saved and no event is
        /// raised.
        /// </summary>
        public async Task SaveCredentials(AuthenticationContext authContext, LoginResponseModel loginResponseModel)
        {
            await tokenComponent.UpdateAccessToken(loginResponseModel.Tokens);

            CurrentUser = new UserModel
            {
                ID = int.Parse(loginResponseModel.UserId),
                Email = loginResponseModel.Email,
                IsVerified = loginResponseModel.Verified,
                Name = loginResponseModel.Name,
                LastFeatureSyncDate = DateTime.UtcNow
            };

            await secureStorageService.SaveUserModel(CurrentUser);
            await secureStorageService.SaveAccessToken(loginResponseModel.Tokens);

            DidChange?.Invoke(this, EventArgs.Empty);
        }
    }
}
