using GarvoLix;
using Xunit;

public class WarningKindsTests
{
    // Stored warnings keep their number, so kinds are only ever added after the last one.
    [Fact]
    public void WarningKindsKeepTheirNumbersAndNewKindsComeLast()
    {
        Assert.Equal(0, (int)WarningTypes.WarningTypesEnum.Time);
        Assert.Equal(25, (int)WarningTypes.WarningTypesEnum.SaturationGyr);
        Assert.Equal(26, (int)WarningTypes.WarningTypesEnum.IndoorGPS);
        Assert.Equal(27, (int)WarningTypes.WarningTypesEnum.PenBounceError);
    }
}
