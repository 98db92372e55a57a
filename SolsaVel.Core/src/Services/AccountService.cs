/*
 * Keeps the signed-in account's state (user, registered modules, user features and per-module
 * features) and calls the API to log in, register, delete the account, and register, verify,
 * deregister or borrow modules. Every request goes through the API service's MakeRequestAsync, and
 * most successful state changes end in Save. Save writes all four collections to preferences under
 * fixed keys, asks the user device service to save, and raises DidChange. The constructor builds
 * the DNS client and then calls Load, so state and the email-domain check are ready before any
 * other member runs; Load also starts a secure-storage migration in the background. Methods that
 * send an email address first check the domain for MX records through the DnsClient lookup client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DnsClient;
using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;

namespace SolsaVel.Core.Services;

public class AccountService : IAccountService
{
    // The user and devices signed in through the authentication and device services; the ones stored here before them otherwise.
    public UserModel CurrentUser { get => _authenticationService.CurrentUser ?? _currentUser; private set => _currentUser = value; }
    /// <summary>
    /// The setter writes only the backing field, so while the user device service returns a
    /// non-null list, assigning null here (as logout does) doesn't change what callers read.
    /// </summary>
    public List<BravodexModule> CurrentModules { get => _userDeviceService.CurrentModules ?? _currentModules; private set => _currentModules = value; }
    private UserModel _currentUser;
    private List<BravodexModule> _currentModules;
    public List<BravodexFeature> CurrentFeatures { get; private set; }
    /// <summary>
    /// Holds features for every module fetched so far, each tagged with its ModuleId so one
    /// module's entries can be swapped out without touching the others.
    /// </summary>
    public List<BravodexFeature> CurrentModuleFeatures { get; private set; }
    /// <summary>
    /// Stored in preferences under "AnonymousId"; created on first run and replaced by a new one at
    /// each logout.
    /// </summary>
    public Guid AnonymousId { get; private set; }

    /// <summary>
    /// Within this class only SelectDeviceWithName sets it, and only to true; resetting it is left
    /// to callers through the public setter.
    /// </summary>
    public bool ModuleRecentlySelected { get; set; } = false;

    /// <summary>
    /// Load, Save and DoLogout must all use these same keys, or saved state is lost on load or left
    /// behind after logout.
    /// </summary>
    private const string USER_KEY = "user_key";
    private const string MODULES_KEY = "modules_key";
    private const string FEATURES_KEY = "features_key";
    private const string MODULE_FEATURES_KEY = "module_features_key";

    private readonly IApiService _apiService;
    private readonly IDateTimeService _dateTimeService;
    private readonly IPreferencesService _preferencesService;
    private readonly IConnectivityService _connectivityService;
    private readonly ILocaleService _localeService;
    private readonly IDeviceInfoService _deviceInfoService;
    private readonly ISecureStorageService _secureStorageService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IUserDeviceService _userDeviceService;

    /// <summary>
    /// Built by SetupDNSLookupClient in the constructor and used by VerifyEmailDomainAsync for
    /// every MX check.
    /// </summary>
    private LookupClient _dnsLookupClient;
    private LookupClientOptions _dnsLookupOptions;
    private System.Net.IPAddress[] _dnsServers;

    /// <summary>
    /// How long a successful module verification is trusted before VerifyExistingModule asks the
    /// server again.
    /// </summary>
    private TimeSpan _verifiedPeriod = TimeSpan.FromDays(3);

    public AccountService(
        IApiService apiService,
        IDateTimeService dateTimeService,
        IConnectivityService connectivityService,
        ILocaleService localeService,
        IDeviceInfoService deviceInfoService,
        IPreferencesService preferencesService,
        ISecureStorageService secureStorageService,
        IAuthenticationService authenticationService,
        IUserDeviceService userDeviceService
    )
    {
        _authenticationService = authenticationService;
        _userDeviceService = userDeviceService;
        _apiService = apiService;
        _dateTimeService = dateTimeService;
        _connectivityService = connectivityService;
        _preferencesService = preferencesService;
        _localeService = localeService;
        _deviceInfoService = deviceInfoService;
        _secureStorageService = secureStorageService;

        // Guid.Empty as the default marks a missing id, so the first run generates and stores one
        // and later runs reuse it.
        AnonymousId = _preferencesService.Get("AnonymousId", Guid.Empty);
        if (AnonymousId == Guid.Empty)
        {
            AnonymousId = Guid.NewGuid();
            _preferencesService.Set("AnonymousId", AnonymousId);
        }

        // Must run before any email-checking method, since VerifyEmailDomainAsync uses the client
        // built here; the device country decides which resolvers are tried first.
        SetupDNSLookupClient(localeService.GetCountry());

        // Runs last so the preferences and user device services it reads are already assigned.
        Load();
    }

    /// <summary>
    /// Signs in and returns one of three outcomes. A status-1 success whose User is marked
    /// unverified, or which has no Result but carries the "end user not verified" warning, clears
    /// and saves state and returns RequiresVerification. A status-1 success with a user stores the
    /// user, modules and features, fetches features for the current module, saves, raises DidSignIn
    /// and stores the credentials. Any other response clears state and passes back the server
    /// warning.
    /// </summary>
    public async Task<LoginResponse_Old> Login(string email, string password, CancellationToken token)
    {
        var loginResponse = await _apiService.MakeRequestAsync<PostLoginRequest, PostLoginResponse>(
            new PostLoginRequest() { Email = email, Password = password },
            token
        );

        // we lock the user if they haven't been verified
        if (
            loginResponse is { Success: true, Data.Status: 1 }
            && (
                loginResponse?.Data?.Result?.User?.IsVerified == false
                || loginResponse?.Data?.Result == null
                    && string.Equals(
                        loginResponse.Data?.Warning,
                        "end user not verified",
                        StringComparison.CurrentCultureIgnoreCase
                    )
            )
        )
        {
            // Clearing and then saving writes nulls to all four preference keys, so a restart
            // won't reload an earlier account.
            CurrentUser = null;
            CurrentModules = null;
            CurrentFeatures = null;
            CurrentModuleFeatures = null;
            Save();

            return new LoginResponse_Old()
            {
                Success = false,
                RequiresVerification = true,
                Warning = loginResponse?.Data?.Warning
            };
        }

        if (loginResponse is { Success: true, Data.Status: 1 } && loginResponse?.Data?.Result?.User != null)
        {
            CurrentUser = loginResponse?.Data?.Result?.User;
            // ToList needs both lists to be present in the response; a null Modules or Features
            // raises an exception that propagates out of Login.
            CurrentModules = loginResponse?.Data?.Result?.Modules.ToList();
            CurrentFeatures = loginResponse?.Data?.Result?.Features.ToList();
            // Runs only after CurrentModules is set, because it asks CurrentModule() which module
            // to use, and that call may mark the first module selected and save.
            await GetCurrentModuleFeatures(token);
            Save();

            // Raised after Save so handlers read the stored state; the credentials are written to
            // secure storage only after this point.
            DidSignIn?.Invoke(this, EventArgs.Empty);

            await StoreCredentials(email, password);
            return new LoginResponse_Old() { Success = true };
        }

        CurrentUser = null;
        CurrentModules = null;
        CurrentFeatures = null;
        CurrentModuleFeatures = null;
        Save();

        return new LoginResponse_Old() { Success = false, Warning = loginResponse?.Data?.Warning };
    }

    /// <summary>
    /// Returns true only when the API reports success with status 0 and a true result. It reads
    /// CurrentUser.Email, so a signed-in user is required, and it doesn't clear any local state.
    /// </summary>
    public async Task<bool> DeleteAccount(string password, CancellationToken token)
    {
        var loginResponse = await _apiService.MakeRequestAsync<PostDeleteRequest, bool>(
            new PostDeleteRequest() { Email = CurrentUser.Email, Password = password },
            token
        );

        return loginResponse is { Success: true, Data.Status: 0, Data.Result: true };
    }

    /// <summary>
    /// Uses the selected module, or the first module once CurrentModule selects it; with no modules
    /// GetModuleFeatures returns without a request.
    /// </summary>
    public Task GetCurrentModuleFeatures(CancellationToken token) => GetModuleFeatures(CurrentModule(), token);

    /// <summary>
    /// Replaces this module's entries in CurrentModuleFeatures with the server's list, stamping
    /// each one with the current UTC time as LastSyncDate. Exceptions are logged and swallowed, so
    /// callers never see a failure.
    /// </summary>
    public async Task GetModuleFeatures(BravodexModule module, CancellationToken token)
    {
        try
        {
            if (module == null)
                return;

            var features = await _apiService.MakeRequestAsync<PostGetFeaturesForModule, PostGetFeaturesResponse>(
                new PostGetFeaturesForModule { ModuleID = module.ID },
                token
            );

            // On cancellation it returns before touching or saving any state.
            if (token.IsCancellationRequested)
                return;

            List<BravodexFeature> newFeatures = new List<BravodexFeature>();
            if (features?.Success ?? false)
            {
                if (features.Data?.Result?.Any() ?? false)
                    newFeatures.AddRange(features.Data.Result);
            }

            // Only a status-1 success replaces entries, and an empty result then removes every
            // entry for the module. For module ID 5 with old entries A and B and a new list C,
            // RemoveAll drops A and B by ModuleId and AddRange leaves only C. Any other response
            // leaves the entries unchanged.
            if (features is { Success: true, Data.Status: 1 })
            {
                if (CurrentModuleFeatures == null)
                    CurrentModuleFeatures = new List<BravodexFeature>();

                foreach (var feature in newFeatures)
                    feature.LastSyncDate = _dateTimeService.UtcNow;

                CurrentModuleFeatures.RemoveAll(x => x.ModuleId == module.ID);
                CurrentModuleFeatures.AddRange(newFeatures);
            }

            // Saves even when nothing changed, which still raises DidChange.
            Save();
        }
        catch (Exception ex)
        {
            Logger.Singleton.LogException(ex);
        }
    }

    /// <summary>
    /// Refreshes CurrentFeatures for the current user and records the sync time on the user. Does
    /// nothing without a user; errors are logged and swallowed.
    /// </summary>
    public async Task GetUserFeatures(CancellationToken token)
    {
        try
        {
            if (CurrentUser == null)
                return;

            var features = await _apiService.MakeRequestAsync<PostGetFeaturesForUser, PostGetFeaturesResponse>(
                new PostGetFeaturesForUser { UserId = CurrentUser.ID },
                token
            );

            if (token.IsCancellationRequested)
                return;

            List<BravodexFeature> newFeatures = new List<BravodexFeature>();
            if (features?.Success ?? false)
            {
                if (features.Data?.Result?.Any() ?? false)
                    newFeatures.AddRange(features.Data.Result);
            }

            if (features is { Success: true, Data.Status: 1 })
            {
                // Clearing the old list before replacing it also empties it for any caller still
                // holding a reference to it.
                CurrentFeatures?.Clear();
                CurrentFeatures = new List<BravodexFeature>();
                CurrentFeatures.AddRange(newFeatures);
            }

            // Set whatever the response was, as long as the call wasn't cancelled, so a failed
            // fetch still counts as a sync.
            CurrentUser.LastFeatureSyncDate = _dateTimeService.UtcNow;
            Save();
        }
        catch (Exception ex)
        {
            Logger.Singleton.LogException(ex);
        }
    }

    /// <summary>
    /// Clears state and credentials and renews the anonymous id through DoLogout, then raises
    /// DidSignOut. The work is synchronous and a completed task is returned.
    /// </summary>
    public Task Logout()
    {
        DoLogout();

        DidSignOut?.Invoke(this, EventArgs.Empty);

        Logger.Singleton.Info(nameof(AccountService), "Logged Out");

        return Task.CompletedTask;
    }

    public async Task<bool> ResendVerificationEmail(string email, CancellationToken token)
    {
        // First does a basic sanity check that the domain is registered to receive email
        bool validEmailDoman = await VerifyEmailDomainAsync(email, token);
        // A failed or cancelled MX check returns false without contacting the API.
        if (!validEmailDoman || token.IsCancellationRequested)
            return false;

        var response = await _apiService.MakeRequestAsync<PostResendVerificationRequest, string>(
            new PostResendVerificationRequest { Email = email },
            token
        );

        // Only the request's Success flag is read; the response data isn't checked.
        return response?.Success ?? false;
    }

    public async Task<bool> ResetPassword(string email, CancellationToken token)
    {
        // First does a basic sanity check that the domain is registered to receive email
        bool validEmailDoman = await VerifyEmailDomainAsync(email, token);
        if (!validEmailDoman || token.IsCancellationRequested)
            return false;

        var response = await _apiService.MakeRequestAsync<PostResetPasswordRequest, bool>(
            new PostResetPasswordRequest() { Email = email },
            token
        );

        // As with the verification email, only the Success flag decides the result.
        return response?.Success ?? false;
    }

    /// <summary>
    /// Registers a new account after the MX check, sending the device's country, language and
    /// platform along with the entered details. It doesn't sign in or change local state.
    /// </summary>
    public async Task<RegisterResponse> RegisterAccount(
        string email,
        string password,
        string name,
        CancellationToken token
    )
    {
        // First does a basic sanity check that the domain is registered to receive email
        bool validEmailDoman = await VerifyEmailDomainAsync(email, token);
        // InvalidDomain is true only when the MX check failed; a call cancelled after a valid
        // check returns failure with InvalidDomain false.
        if (!validEmailDoman || token.IsCancellationRequested)
            return new RegisterResponse { Success = false, InvalidDomain = !validEmailDoman };

        string country = _localeService.GetCountry();
        string language = _localeService.GetLanguage();
        string platform = _deviceInfoService.Platform;

        var response = await _apiService.MakeRequestAsync<PostRegisterRequest, PostRegisterResponse>(
            new PostRegisterRequest
            {
                Email = email,
                Password = password,
                Country = country,
                Language = language,
                Platform = platform,
                Name = name
            },
            token
        );

        // Success requires status 1; every other response returns the server warning.
        if (response is { Success: true, Data.Status: 1 })
        {
            return new RegisterResponse { Success = true };
        }

        return new RegisterResponse { Success = false, Warning = response?.Data?.Warning };
    }

    /// <summary>
    /// Requests a free trial of a feature on the current module. Result 1 maps to Granted and -1 to
    /// Used. Any other result, a failed request, or a missing user or module gives None.
    /// </summary>
    public async Task<FreeTrialStatus> RequestFreeTrial(string feature, CancellationToken token)
    {
        var currentModule = CurrentModule();

        if (currentModule == null || CurrentUser == null)
            return FreeTrialStatus.None;

        var response = await _apiService.MakeRequestAsync<PostRequestFreeTrialRequest, int>(
            new PostRequestFreeTrialRequest
            {
                UserId = CurrentUser.ID,
                ModuleID = currentModule.ID,
                Feature = feature
            },
            token
        );

        if (response is { Success: true, Data.Result: 1 })
            return FreeTrialStatus.Granted;
        if (response is { Success: true, Data.Result: -1 })
            return FreeTrialStatus.Used;

        return FreeTrialStatus.None;
    }

    public async Task<bool> RequestSubscription(string feature, CancellationToken token)
    {
        await Task.FromResult(0);

        return true;
    }

    /// <summary>
    /// Removes a module from the account and from the local list. A borrowed module is removed
    /// locally without a server call and gets a made-up response with status 1. For an owned
    /// module, a status -1 with the borrowed-module warning is logged and also treated as removed,
    /// and status 1 removes it. Any other reply leaves the list alone and returns the server data
    /// as it came.
    /// </summary>
    public async Task<BaseBravodexResponse<PostDeregisterModuleResponse>> DeregisterModule(
        BravodexModule module,
        CancellationToken token
    )
    {
        // We don't want to hit the server if this is a
        // borrowed module as the API will deny this now
        // as the module is linked to a different user account
        if (module.IsBorrowed)
        {
            // Removing the selected module leaves none selected; the next call to CurrentModule
            // then selects the first remaining one.
            CurrentModules.Remove(module);
            Save();

            return new BaseBravodexResponse<PostDeregisterModuleResponse> { Status = 1 };
        }

        var deregisterResponse = await _apiService.MakeRequestAsync<
            PostDeregisterModuleRequest,
            PostDeregisterModuleResponse
        >(new PostDeregisterModuleRequest { UserId = CurrentUser.ID, SerialNumber = module.SerialNumber }, token);

        if (
            deregisterResponse is { Success: true, Data.Status: -1 }
            && deregisterResponse?.Data?.Warning == "This was a borrowed module"
        )
        {
            Logger.Singleton.Error(
                nameof(AccountService),
                $"Deregistering a device that isn't borrowed, but API thinks it is. UserID {CurrentUser.ID}, SN {module.SerialNumber} and ModuleID {module.ID}"
            );

            CurrentModules.Remove(module);
            Save();

            return new BaseBravodexResponse<PostDeregisterModuleResponse> { Status = 1 };
        }

        if (deregisterResponse is { Success: true, Data.Status: 1 })
        {
            CurrentModules.Remove(module);
            Save();
        }

        return deregisterResponse?.Data;
    }

    /// <summary>
    /// Checks a stored module against the server at most once per window. Inside the window it
    /// returns Valid without a request; outside it VerifyModule decides. For example, a module last
    /// verified 4 days ago exceeds the 3-day window, so the server is asked.
    /// </summary>
    public async Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, CancellationToken token)
    {
        if (module == null)
        {
            Logger.Singleton.Error(nameof(AccountService), "Trying to verify module, but module null!");
            return ModuleValidationStatus.Unknown;
        }

        // A single timestamp is used both for the window check and as the new verification date.
        DateTime now = _dateTimeService.UtcNow;
        // Check if our last time verifying was in our allowed window
        if (now - module.LastVerificationDate <= _verifiedPeriod)
        {
            // Just return ok immediately
            return ModuleValidationStatus.Valid;
        }

        Logger.Singleton.Info(
            nameof(AccountService),
            $"Last time module {module.Name} was verified was {module.LastVerificationDate}"
        );
        Logger.Singleton.Info(nameof(AccountService), $"Verifying {module.Name}...");

        var verification = await VerifyModule(module.SerialNumber, token);

        Logger.Singleton.Info(nameof(AccountService), $"Status: {verification}");

        // If our module is verified as being valid, then update our last verified time
        if (verification == ModuleValidationStatus.Valid)
        {
            Logger.Singleton.Info(nameof(AccountService), $"Updating {module.Name} verification date to {now}");
            module.LastVerificationDate = now;
            Save();

            return ModuleValidationStatus.Valid;
        }
        // Unknown returns Valid but saves no new date, so the window stays expired and each later
        // call asks the server again.
        if (verification == ModuleValidationStatus.Unknown)
        {
            Logger.Singleton.Info(
                nameof(AccountService),
                $"Verification status for {module.Name} was {verification} but is inside the allowed window so returning {ModuleValidationStatus.Valid}"
            );
            return ModuleValidationStatus.Valid;
        }

        return verification;
    }

    /// <summary>
    /// Maps the server's validation reply for the current user and serial number to a status. A
    /// blocked result is checked first. Otherwise an empty warning means Valid, and the two known
    /// warnings, compared case-insensitively, mean Locked or InvalidSerial. Any other warning, or
    /// an unsuccessful request, gives Unknown. Reads CurrentUser.ID, so a user must be signed in.
    /// </summary>
    public async Task<ModuleValidationStatus> VerifyModule(string serialNumber, CancellationToken token)
    {
        var validateResponse = await _apiService.MakeRequestAsync<GetValidateModuleRequest, GetValidateModuleResponse>(
            new GetValidateModuleRequest
            {
                UserId = CurrentUser.ID,
                SerialNumber = serialNumber
            },
            token
        );

        ModuleValidationStatus result = ModuleValidationStatus.Unknown;
        if (validateResponse is { Success: true })
        {
            var validation = validateResponse.Data;

            // Checked before the warning, so a blocked module with no warning isn't reported as
            // Valid.
            if (validation is { Result.IsBlocked: true })
            {
                result = ModuleValidationStatus.Blocked;
                Logger.Singleton.Error(
                    nameof(AccountService),
                    $"Module Blocked - Serial number ({serialNumber}) is blocked with message '{validation?.Result?.BlockedMessage}'"
                );
            }
            else if (string.IsNullOrEmpty(validation?.Warning))
            {
                result = ModuleValidationStatus.Valid;
            }
            else if (
                string.Equals(validation?.Warning, "Module connected to a User", StringComparison.CurrentCultureIgnoreCase)
            )
            {
                result = ModuleValidationStatus.Locked;
            }
            else if (
                string.Equals(
                    validation?.Warning,
                    "Module Not in the Database!",
                    StringComparison.CurrentCultureIgnoreCase
                )
            )
            {
                result = ModuleValidationStatus.InvalidSerial;
                Logger.Singleton.Error(
                    nameof(AccountService),
                    "Invalid serial number (" + serialNumber + ") when trying to verify a bravodex device"
                );
            }
            else
            {
                result = ModuleValidationStatus.Unknown;
                Logger.Singleton.Error(
                    nameof(AccountService),
                    $"Bravodex Verification Failed. SerialNumber ({serialNumber}), Warning ({validation?.Warning})"
                );
            }
        }

        return result;
    }

    /// <summary>
    /// Registers an owned module. On status 1 it adds the module to CurrentModules as the only
    /// selected one and saves. Status -1, -2 and 0 map to AlreadyRegistered, Blocked and
    /// InvalidModule, and any other status gives Unknown. An unsuccessful request leaves the status
    /// at the value a new ModuleRegistrationReponse starts with.
    /// </summary>
    public async Task<ModuleRegistrationReponse> RegisterModule(
        Guid bleGuid,
        string serialNumber,
        string modulePassword,
        string moduleName,
        CancellationToken token
    )
    {
        var registrationResponse = await _apiService.MakeRequestAsync<
            PostRegisterModuleRequest,
            GetValidateModuleResponse
        >(
            new PostRegisterModuleRequest
            {
                UserId = CurrentUser.ID,
                SerialNumber = serialNumber,
                ModulePassword = modulePassword,
                ModuleName = moduleName
            },
            token
        );

        ModuleRegistrationReponse result = new ModuleRegistrationReponse();
        if (registrationResponse is { Success: true })
        {
            var status = registrationResponse.Data;
            switch (status?.Status)
            {
                case -1:
                    result.Status = ModuleRegistrationStatus.AlreadyRegistered;
                    Logger.Singleton.Error(
                        nameof(AccountService),
                        $"Bravodex Registration Failed. SerialNumber ({serialNumber}) has returned Already Registered to another account"
                    );
                    break;
                case -2:
                    result.Status = ModuleRegistrationStatus.Blocked;
                    Logger.Singleton.Error(
                        nameof(AccountService),
                        $"Bravodex Registration Failed. SerialNumber ({serialNumber}) has returned Blocked"
                    );
                    break;
                case 0:
                    result.Status = ModuleRegistrationStatus.InvalidModule;
                    Logger.Singleton.Error(
                        nameof(AccountService),
                        $"Bravodex Registration Failed. SerialNumber ({serialNumber}) has returned Invalid Module"
                    );
                    break;
                case 1:
                    result.Status = ModuleRegistrationStatus.Success;
                    Logger.Singleton.Trace(
                        nameof(AccountService),
                        $"Bravodex Registration Succeeded. SerialNumber ({serialNumber}) has been registered successfully"
                    );
                    break;
                default:
                    result.Status = ModuleRegistrationStatus.Unknown;
                    Logger.Singleton.Error(
                        nameof(AccountService),
                        $"Bravodex Verification Failed. SerialNumber ({serialNumber}), has returned Unknown status {status?.Status} with warning '{status?.Warning}'"
                    );
                    break;
            }
        }

        // The module ID comes from the server and falls back to 0 when none is sent; the
        // verification date starts at now, so VerifyExistingModule skips the server for the next
        // window.
        if (result.Status == ModuleRegistrationStatus.Success)
        {
            BravodexModule module = new BravodexModule
            {
                BleGuid = bleGuid,
                ID = registrationResponse.Data.Result.ID ?? 0,
                MacAddress = registrationResponse.Data.Result.MacAddress,
                SerialNumber = serialNumber,
                Name = moduleName,
                Password = modulePassword,
                LastVerificationDate = _dateTimeService.UtcNow,
                IsSelected = true
            };
            result.Module = module;

            // Every existing module is deselected first, so the new module ends up as the only
            // selected one.
            for (int i = 0; i < CurrentModules.Count; i++)
            {
                CurrentModules[i].IsSelected = false;
            }

            // CurrentModules must not be null here, as it is after a logout.
            CurrentModules.Add(module);
            Save();
        }

        return result;
    }

    /// <summary>
    /// Returns true only for a successful request with status 1. In that case, the first local
    /// module with the same serial has its stored password updated and the state is saved, if such
    /// a module exists.
    /// </summary>
    public async Task<bool> ChangeModulePassword(
        string serialNumber,
        string modulePassword,
        CancellationToken token
    )
    {
        var response = await _apiService.MakeRequestAsync<PostChangeModulePasswordRequest, bool>(
            new PostChangeModulePasswordRequest
            {
                UserId = CurrentUser.ID,
                SerialNumber = serialNumber,
                ModulePassword = modulePassword
            },
            token
        );

        if (response is { Success: true })
        {
            var succeeded = response?.Data?.Status == 1;

            if (succeeded)
            {
                var module = CurrentModules.FirstOrDefault(x => x.SerialNumber == serialNumber);
                if (module != null)
                {
                    module.Password = modulePassword;
                    Save();
                }
            }

            return succeeded;
        }

        return false;
    }

    /// <summary>
    /// Checks the current user's access to a module by its password and returns the status together
    /// with the server's module data. Status 1 gives Valid; if the serial is already in
    /// CurrentModules, that module's password and verification date are refreshed and saved. Known
    /// warnings map to WrongPassword or InvalidSerial; anything else gives Unknown.
    /// </summary>
    public async Task<(ModuleValidationStatus, GetValidateModuleResponse)> VerifyBorrowedModule(
        string serialNumber,
        string modulePassword,
        CancellationToken token
    )
    {
        var response = await _apiService.MakeRequestAsync<
            PostAuthenticateBorrowedModuleRequest,
            GetValidateModuleResponse
        >(
            new PostAuthenticateBorrowedModuleRequest
            {
                UserId = CurrentUser.ID,
                SerialNumber = serialNumber,
                ModulePassword = modulePassword
            },
            token
        );

        ModuleValidationStatus result = ModuleValidationStatus.Unknown;
        if (response is { Success: true })
        {
            var validation = response.Data;

            if (validation?.Status == 1)
            {
                // Now update previous password, if our module already exists
                var module = CurrentModules.FirstOrDefault(x => x.SerialNumber == serialNumber);
                if (module != null)
                {
                    module.LastVerificationDate = _dateTimeService.UtcNow;
                    module.Password = modulePassword;
                    Save();
                }

                return (ModuleValidationStatus.Valid, response?.Data?.Result);
            }
            else if (
                string.Equals(validation?.Warning, "Wrong password for module", StringComparison.CurrentCultureIgnoreCase)
            )
            {
                result = ModuleValidationStatus.WrongPassword;
                Logger.Singleton.Warn(
                    nameof(AccountService),
                    $"Invalid password for serial number ({serialNumber}) when trying to authenticate a borrowed bravodex device"
                );
            }
            else if (
                string.Equals(
                    validation?.Warning,
                    "Module could not be found",
                    StringComparison.CurrentCultureIgnoreCase
                )
            )
            {
                result = ModuleValidationStatus.InvalidSerial;
                Logger.Singleton.Error(
                    nameof(AccountService),
                    "Invalid serial number (" + serialNumber + ") when trying to authenticate a borrowed bravodex device"
                );
            }
            else
            {
                result = ModuleValidationStatus.Unknown;
                Logger.Singleton.Error(
                    nameof(AccountService),
                    $"Bravodex Authentication Failed. SerialNumber ({serialNumber}), Warning ({validation?.Warning})"
                );
            }
        }

        return (result, response?.Data?.Result);
    }

    /// <summary>
    /// Adds a borrowed module locally once VerifyBorrowedModule accepts its password; no separate
    /// registration request is sent. The new module is flagged IsBorrowed, which makes
    /// DeregisterModule remove it without calling the server.
    /// </summary>
    public async Task<ModuleRegistrationReponse> RegisterBorrowedModule(
        Guid bleGuid,
        string serialNumber,
        string modulePassword,
        string moduleName,
        CancellationToken token
    )
    {
        ModuleRegistrationReponse result = new ModuleRegistrationReponse();

        var verification = await VerifyBorrowedModule(serialNumber, modulePassword, token);

        // On cancellation the result goes back with its initial status, before any state changes.
        if (token.IsCancellationRequested)
        {
            return result;
        }

        // Validation statuses are translated into registration ones: WrongPassword stays
        // WrongPassword, InvalidSerial becomes InvalidModule, and anything else other than Valid
        // becomes Unknown.
        switch (verification.Item1)
        {
            case ModuleValidationStatus.Valid:
                BravodexModule module = new BravodexModule
                {
                    BleGuid = bleGuid,
                    ID = verification.Item2?.ID ?? 0,
                    MacAddress = verification.Item2?.MacAddress,
                    SerialNumber = serialNumber,
                    Name = moduleName,
                    Password = modulePassword,
                    LastVerificationDate = _dateTimeService.UtcNow,
                    IsSelected = true,
                    IsBorrowed = true
                };
                result.Module = module;

                for (int i = 0; i < CurrentModules.Count; i++)
                {
                    CurrentModules[i].IsSelected = false;
                }

                CurrentModules.Add(module);
                Save();
                result.Status = ModuleRegistrationStatus.Success;
                break;
            case ModuleValidationStatus.WrongPassword:
                result.Status = ModuleRegistrationStatus.WrongPassword;
                break;
            case ModuleValidationStatus.InvalidSerial:
                result.Status = ModuleRegistrationStatus.InvalidModule;
                break;
            default:
                result.Status = ModuleRegistrationStatus.Unknown;
                break;
        }

        return result;
    }

    #region Load/Save

    /// <summary>
    /// Reads the four collections from preferences, each null when absent. It then starts the
    /// secure-storage migration on a thread-pool task without awaiting it, so the constructor
    /// doesn't wait for the migration to finish.
    /// </summary>
    private void Load()
    {
        CurrentUser = _preferencesService.Get<UserModel>(USER_KEY, null);
        CurrentModules = _preferencesService.Get<List<BravodexModule>>(MODULES_KEY, null);
        CurrentFeatures = _preferencesService.Get<List<BravodexFeature>>(FEATURES_KEY, null);
        CurrentModuleFeatures = _preferencesService.Get<List<BravodexFeature>>(MODULE_FEATURES_KEY, null);

        Logger.Singleton.Info(nameof(AccountService), "Data loaded, firing off a migration request/check");
        Task.Run(async () =>
        {
            await MigrateLegacyXamarin();
        });
    }

    /// <summary>
    /// Writes all four collections, nulls included, so each call overwrites the whole stored state.
    /// It then saves the user device service and raises DidChange; handlers run synchronously on
    /// the caller's thread.
    /// </summary>
    public void Save()
    {
        _preferencesService.Set(USER_KEY, CurrentUser);
        _preferencesService.Set(MODULES_KEY, CurrentModules);
        _preferencesService.Set(FEATURES_KEY, CurrentFeatures);
        _preferencesService.Set(MODULE_FEATURES_KEY, CurrentModuleFeatures);
        _userDeviceService.Save();

        DidChange?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    /// <summary>
    /// Selects the first module whose name matches exactly (case-sensitive), deselects the rest and
    /// saves. Returns null and changes nothing when there are no modules or none match.
    /// </summary>
    public BravodexModule SelectDeviceWithName(string name)
    {
        var module = CurrentModules?.FirstOrDefault(x => x.Name == name);
        if (module is not null)
        {
            ModuleRecentlySelected = true;
            foreach (var cur in CurrentModules)
            {
                cur.IsSelected = false;
            }

            module.IsSelected = true;
            Save();
        }

        return module;
    }

    /// <summary>
    /// True when any module's lowercased name contains one of four substrings; null modules or
    /// names count as no match. For example, "MyBravodexPro 2" lowercases to "mybravodexpro 2",
    /// which contains "bravodexpro".
    /// </summary>
    public bool HasBravodexModule()
    {
        return CurrentModules?.Any(static x => x?.Name?.ToLower()?.Contains("bravodexone") == true) == true
            || CurrentModules?.Any(static x => x?.Name?.ToLower()?.Contains("bravodexpro") == true) == true
            || CurrentModules?.Any(static x => x?.Name?.ToLower()?.Contains("bravodex2p") == true) == true
            || CurrentModules?.Any(static x => x?.Name?.ToLower()?.Contains("bravodexdemo") == true) == true;
    }

    /// <summary>
    /// Returns the first selected module. When none is selected, it marks the first module selected
    /// and saves, which raises DidChange, so even reading the current module can write state.
    /// Returns null when there are no modules.
    /// </summary>
    public BravodexModule CurrentModule()
    {
        // First check if we have a module that is selected
        // allows us to pick one from the list
        var module = CurrentModules?.FirstOrDefault(x => x.IsSelected);
        if (module == null && CurrentModules?.Count() > 0)
        {
            // We have at least one module and none are selected
            // so select the first one in the list
            module = CurrentModules.FirstOrDefault();
            module.IsSelected = true;
            Save();
        }

        return module;
    }

    /// <summary>
    /// DidSignIn is raised by a successful Login, DidSignOut by Logout, and DidChange by every
    /// Save.
    /// </summary>
    public event EventHandler DidSignIn;
    public event EventHandler DidSignOut;
    public event EventHandler DidChange;

    /// <summary>
    /// Clears the in-memory collections and removes their preference keys instead of saving nulls,
    /// deletes the stored credentials and replaces the anonymous id. It doesn't call Save, so
    /// DidChange isn't raised and the user device service isn't saved here.
    /// </summary>
    private void DoLogout()
    {
        CurrentUser = null;
        CurrentModules = null;
        CurrentFeatures = null;
        CurrentModuleFeatures = null;

        _preferencesService.Remove(USER_KEY);
        _preferencesService.Remove(MODULES_KEY);
        _preferencesService.Remove(FEATURES_KEY);
        _preferencesService.Remove(MODULE_FEATURES_KEY);

        DeleteCredentials();

        // Create a new anonymous id
        AnonymousId = Guid.NewGuid();
        _preferencesService.Set("AnonymousId", AnonymousId);
    }

    private void SetupDNSLookupClient()
    {
        SetupDNSLookupClient(string.Empty);
    }

    /// <summary>
    /// Builds the DNS client used for MX checks. The country code, matched by prefix and
    /// case-insensitively, puts one or two regional resolvers ahead of the five defaults; for
    /// example "AU" gives two regional entries and then the five defaults, seven in all. An empty
    /// or unmatched code keeps only the five defaults.
    /// </summary>
    private void SetupDNSLookupClient(string countryCode)
    {
        List<System.Net.IPAddress> dnsServers = new List<System.Net.IPAddress>()
        {
            new System.Net.IPAddress(new byte[] { 8, 8, 8, 8 }),
            new System.Net.IPAddress(new byte[] { 8, 8, 4, 4 }),
            new System.Net.IPAddress(new byte[] { 9, 9, 9, 9 }),
            new System.Net.IPAddress(new byte[] { 149, 112, 112, 112 }),
            new System.Net.IPAddress(new byte[] { 208, 67, 222, 123 }),
        };

        if (!string.IsNullOrEmpty(countryCode))
        {
            // Prefix matching means a longer code such as "AUS" also matches.
            if (countryCode.StartsWith("AU", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the AU ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding AU and NZ DNS servers");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 180, 150, 24, 40 }));
                dnsServers.Insert(1, new System.Net.IPAddress(new byte[] { 27, 123, 22, 82 }));
            }
            else if (countryCode.StartsWith("NZ", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the NZ ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding NZ and AU DNS servers");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 27, 123, 22, 82 }));
                dnsServers.Insert(1, new System.Net.IPAddress(new byte[] { 180, 150, 24, 40 }));
            }
            else if (countryCode.StartsWith("ZA", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the SA ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding ZA DNS server");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 41, 0, 65, 54 }));
            }
            else if (countryCode.StartsWith("BR", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the BR ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding BR DNS server");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 45, 225, 123, 24 }));
            }
            else if (
                countryCode.StartsWith("CN", StringComparison.InvariantCultureIgnoreCase)
                || countryCode.StartsWith("CHN", StringComparison.InvariantCultureIgnoreCase)
            )
            {
                // Pick specific DNS servers on the CN ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding CN DNS server");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 202, 46, 34, 75 }));
            }
            else if (countryCode.StartsWith("HK", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the HK ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding HK DNS server");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 210, 176, 64, 219 }));
            }
            else if (countryCode.StartsWith("JP", StringComparison.InvariantCultureIgnoreCase))
            {
                // Pick specific DNS servers on the JP ISP
                Logger.Singleton.Info(nameof(AccountService), "Adding JP DNS server");
                dnsServers.Insert(0, new System.Net.IPAddress(new byte[] { 172, 104, 93, 80 }));
            }
        }

        _dnsServers = dnsServers.ToArray();

        // When the SOLSAVEL_DNS_SERVER environment variable is set, its value is parsed as an IP
        // endpoint and becomes the only name server, and the list above is ignored. A value that
        // doesn't parse makes IPEndPoint.Parse throw, which ends the constructor.
        _dnsLookupOptions = new LookupClientOptions(Environment.GetEnvironmentVariable("SOLSAVEL_DNS_SERVER") is { } dnsServer ? new[] { new NameServer(System.Net.IPEndPoint.Parse(dnsServer)) } : _dnsServers.Select(x => new NameServer(x)).ToArray())
        {
            // Stops our DNS servers from resolving through the system configured DNS servers
            AutoResolveNameServers = false,
            EnableAuditTrail = true,
            ThrowDnsErrors = false,
            Retries = 0,
            Timeout = TimeSpan.FromSeconds(7.5), // Make sure all servers have a chance of responding
            ContinueOnDnsError = true,
            ContinueOnEmptyResponse = true,
            UseCache = true
        };

        _dnsLookupClient = new LookupClient(_dnsLookupOptions);
    }

    private async Task<bool> VerifyEmailDomainAsync(string email, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(email))
        {
            Logger.Singleton.Warn(nameof(AccountService), "MX-lookup: email address null or empty!");
            return false;
        }
        try
        {
            var domain = email.Substring(email.LastIndexOf('@') + 1);
            var result = await _dnsLookupClient.QueryAsync(domain, QueryType.MX, QueryClass.IN, cancellationToken);
            var mxRecords = result?.Answers?.MxRecords();
            // A null record list makes the comparison false, so a missing answer counts as no MX
            // record.
            return mxRecords?.Count() > 0;
        }
        catch (Exception)
        {
            Logger.Singleton.Warn(nameof(AccountService), "MX-lookup fail on " + email);
            return false;
        }
    }

    // Returns a unique filename to store the registration logo in
    public string LogoName => $"Logo - {CurrentUser?.ID}.png";

    private Task StoreCredentials(string email, string password)
    {
        return _secureStorageService.SaveCredentials(email, password);
    }

    private void DeleteCredentials()
    {
        _secureStorageService.ClearSecureStorage();
    }

    /// <summary>
    /// Awaited on the background task started by Load.
    /// </summary>
    private async Task MigrateLegacyXamarin()
    {
        await _secureStorageService.SetupLastChance();
    }
}
