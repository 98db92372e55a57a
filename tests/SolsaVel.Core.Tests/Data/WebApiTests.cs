// Account and sign-in against the server stand-in, through the app's web API clients.
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Factories;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Tests.Screens;
using SolsaVel.Core.WebApi;
using SolsaVel.Core.WebApi.AccessToken;
using SolsaVel.Core.WebApi.Request;
using SolsaVel.Core.WebApi.Sync;
using SolsaVel.Core.WebApi.UserAccount;
using Xunit;

namespace SolsaVel.Core.Tests.Data;

[Collection(nameof(ScreenHost))]
public class WebApiTests : IClassFixture<ServerFixture>
{
    public WebApiTests(ServerFixture server) => _ = ScreenHost.Presenter;

    public class TestDevice : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "get_DeviceID" => "test-phone",
            "get_Platform" => "Test",
            _ => null
        };
    }

    [Fact]
    public async Task NewAccountSignsInAndKeepsItsSessionAlive()
    {
        var (config, builder, connection, handler) = (new ApiConfig(), new HttpRequestBuilder(), new HttpConnection(), new HttpResponseMessageHandler());
        var device = DispatchProxy.Create<IDeviceInfoService, TestDevice>();
        var storage = new SecureStorageService();
        var tokens = new TokenComponent(storage);
        var authenticated = new AuthenticatedApiRequestHandler(tokens, new RefreshAccessTokenApi(config, builder, connection, handler, device), connection, new DateTimeService());
        var messenger = new MvxMessengerHub();
        var accounts = new UserAccountService(new UserAccountApi(config, connection, builder, handler, authenticated, messenger),
            new KeepAliveApi(config, connection, builder, handler, authenticated, messenger), device, DispatchProxy.Create<ILocaleService, NullService>());
        var authentication = new AuthenticationService(config, builder, connection, handler, device, storage, null, tokens);
        var email = $"user{System.Guid.NewGuid():N}@example.test";

        Assert.True(await accounts.RegisterAccount(email, "secret-1", "Sam", default));
        Assert.Equal(LoginResponse.Success, await authentication.LoginWithUsernamePasswordAsync(email, "secret-1", default));
        Assert.Equal(email, authentication.CurrentUser.Email);
        Assert.True(await accounts.KeepAlive(default));
    }

    [Fact]
    public async Task AnErrorStatusGivesAnUnsuccessfulResponse()
    {
        var response = await new ApiService(new HttpClientFactory())
            .MakeRequestAsync<PostResetPasswordRequest, bool>(new PostResetPasswordRequest { Email = "nobody@example.test" }, default);

        Assert.False(response.Success);
        Assert.Equal(404, response.Code);
    }
}
