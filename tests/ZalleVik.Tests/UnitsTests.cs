using ZalleVik;
using Xunit;

public class UnitsTests
{
    public UnitsTests() => Units.Setup();

    [Fact]
    public void LengthsFormatInMetricImperialAndFeetInches()
    {
        Assert.Equal("1.00m", Units.FindLinearWithID(1002).ConvertPlainText(1.0, true, true));
        Assert.Equal("1.250m", Units.FindLinearWithID(1002).ConvertDigits(1.25, true, 3, true));
        Assert.Equal("3.28ft", Units.FindLinearWithID(3000).ConvertPlainText(1.0, true, true));
        Assert.Equal("3' 3 3/8\"", Units.FindLinearWithID(5000).ConvertPlainText(1.0, true, true));
        Assert.Equal("- 1' 0\"", Units.FindLinearWithID(5000).ConvertPlainText(-0.3048, true, true));
        Assert.Equal(1.0, Units.FindLinearWithID(1004).ConvertToMeters(1.0), 6);
    }

    [Fact]
    public void AreaVolumeAngleAndGradientConvert()
    {
        Assert.Equal("26.91ft²", Units.FindAreaWithID(3000).ConvertPlainText(2.5, true, true));
        Assert.Equal("1500.0l", Units.FindVolumeWithID(4101).ConvertPlainText(1.5, true, true));
        Assert.Equal("0.790rad", Units.FindAngleWithID(200).ConvertPlainText(45.26, true, true));
        Assert.Equal("1:2.2", Units.FindGradientWithID(500).ConvertPlainText(45.0, true));
        Assert.Equal("24.2°", Units.FindGradientWithID(1000).ConvertPlainText(45.0, true));
    }

    [Theory]
    [InlineData("mm", 1200)]
    [InlineData("cm", 1100)]
    [InlineData("m", 1002)]
    [InlineData("ft\"", 5000)]
    [InlineData("ft", 3000)]
    [InlineData("in\"", 5002)]
    [InlineData("in", 3100)]
    [InlineData("?", 1002)]
    public void UnitTextMatchesIdInOrder(string text, int id) => Assert.Equal(id, Units.MatchStringToId(text));

    [Fact]
    public void ValuesBelowMinimumShowAsLessThanWhenEnabled()
    {
        var mm = Units.FindLinearWithID(1200);
        Units.UseMinVal = true;
        try { Assert.Equal("<1mm", mm.ConvertPlainText(0.0001, true, true)); }
        finally { Units.UseMinVal = false; }
        Assert.Equal("0mm", mm.ConvertPlainText(0.0001, true, true));
    }
}
