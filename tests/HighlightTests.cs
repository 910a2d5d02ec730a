/*
 * Checks the QualityLevel extension: of the four levels tested, Medium and High use multiple
 * offsets, while Fastest and Highest do not.
 */
using HighlightPlus;
using Xunit;

public class HighlightTests
{
    [Fact]
    public void OnlyMediumAndHighUseMultipleOffsets()
    {
        Assert.True(QualityLevel.Medium.UsesMultipleOffsets());
        Assert.True(QualityLevel.High.UsesMultipleOffsets());
        Assert.False(QualityLevel.Fastest.UsesMultipleOffsets());
        Assert.False(QualityLevel.Highest.UsesMultipleOffsets());
    }
}
