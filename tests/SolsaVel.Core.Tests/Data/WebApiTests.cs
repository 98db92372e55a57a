// The app's web API client against the server stand-in (sign-in and account calls are the phone's job tests).
using System.Threading.Tasks;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Factories;
using SolsaVel.Core.Services;
using Xunit;

namespace SolsaVel.Core.Tests.Data;

public class WebApiTests : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task AnErrorStatusGivesAnUnsuccessfulResponse()
    {
        var response = await new ApiService(new HttpClientFactory())
            .MakeRequestAsync<PostResetPasswordRequest, bool>(new PostResetPasswordRequest { Email = "nobody@example.test" }, default);

        Assert.False(response.Success);
        Assert.Equal(404, response.Code);
    }
}
