// Job tests drive the app from its start, as the example does; the app is process-wide, so they run one at a time beside one server stand-in.
using SolsaVel.Core.Tests.Data;
using Xunit;

namespace SolsaVel.Droid.Tests
{
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }
}
