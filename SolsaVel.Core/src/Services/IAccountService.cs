/*
 * Defines the account contract: signing in and out, registration, password resets, verification
 * emails, and trial or subscription requests. It also covers registering, verifying, deregistering
 * and changing passwords of Bravodex modules. The signed-in user, modules and features are exposed
 * as read-only properties. Listeners hear of changes through the DidSignIn, DidSignOut and
 * DidChange events. Module checks come back as ModuleValidationStatus values.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;

namespace SolsaVel.Core.Services
{
    public interface IAccountService
    {
        Guid AnonymousId { get; }

        UserModel CurrentUser { get; }
        List<BravodexModule> CurrentModules { get; }
        List<BravodexFeature> CurrentFeatures { get; }
        List<BravodexFeature> CurrentModuleFeatures { get; }
        /// <summary>
        /// This is the only settable property, so callers set and clear it themselves.
        /// </summary>
        bool ModuleRecentlySelected { get; set; }
        string LogoName { get; }

        event EventHandler DidSignIn;
        event EventHandler DidSignOut;
        event EventHandler DidChange;

        Task<LoginResponse_Old> Login(string email, string password, CancellationToken token);
        Task<bool> DeleteAccount(string password, CancellationToken token);
        Task GetUserFeatures(CancellationToken token);
        Task GetCurrentModuleFeatures(CancellationToken token);
        Task GetModuleFeatures(BravodexModule module, CancellationToken token);

        Task<bool> ResendVerificationEmail(string email, CancellationToken token);
        Task<bool> ResetPassword(string email, CancellationToken token);
        Task<RegisterResponse> RegisterAccount(string email, string password, string name, CancellationToken token);
        Task Logout();

        Task<FreeTrialStatus> RequestFreeTrial(string feature, CancellationToken token);
        Task<bool> RequestSubscription(string feature, CancellationToken token);

        /// <summary>
        /// Only deregistration returns a wrapped BaseBravodexResponse instead of a plain status.
        /// </summary>
        Task<BaseBravodexResponse<PostDeregisterModuleResponse>> DeregisterModule(BravodexModule module, CancellationToken token);

        Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, CancellationToken token);
        Task<ModuleValidationStatus> VerifyModule(string serialNumber, CancellationToken token);
        /// <summary>
        /// Returns both the status and the full GetValidateModuleResponse, so callers can read
        /// details beyond the status.
        /// </summary>
        Task<(ModuleValidationStatus validationStatus, GetValidateModuleResponse response)> VerifyBorrowedModule(string serialNumber, string modulePassword, CancellationToken token);
        /// <summary>
        /// Registration takes the bleGuid along with the serial number, module password and display
        /// name.
        /// </summary>
        Task<ModuleRegistrationReponse> RegisterModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, CancellationToken token);
        Task<ModuleRegistrationReponse> RegisterBorrowedModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, CancellationToken token);
        Task<bool> ChangeModulePassword(string serialNumber, string modulePassword, CancellationToken token);

        /// <summary>
        /// Save is synchronous and takes no token, unlike the asynchronous calls above.
        /// </summary>
        void Save();
        BravodexModule SelectDeviceWithName(string name);
        bool HasBravodexModule();
        BravodexModule CurrentModule();
    }
}
