/*
 * Calls the app's helpers directly, without the phone host, to check relative date wording, file
 * name cleaning, JPEG rotation by page orientation and the converters the pages bind to. Each test
 * feeds edge values and asserts both the results and the exceptions raised for values outside the
 * accepted ranges.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Timelapse2.Helpers;
using Timelapse2.Helpers.Convertors;

namespace Timelapse2.Tests;

/// <summary>
/// The rules the jobs rest on, through the app's own helpers.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// Minutes and hours are truncated, so 150 seconds gives 2 minutes and 5400 gives 1 hour. A
    /// week count rounds up, so 8 days gives 2 weeks. Future dates and dates past about a month
    /// give null.
    /// </summary>
    [Theory]
    [InlineData(-2 * 86400, null)]
    [InlineData(30, "Few moments ago")]
    [InlineData(90, "1 minute ago")]
    [InlineData(150, "2 minutes ago")]
    [InlineData(5400, "1 hour ago")]
    [InlineData(18000, "5 hours ago")]
    [InlineData(86400 + 60, "yesterday")]
    [InlineData(3 * 86400 + 60, "3 days ago")]
    [InlineData(8 * 86400 + 60, "2 weeks ago")]
    [InlineData(31 * 86400 + 60, null)]
    public void PrettyDatesNameHowLongAgo(int secondsAgo, string expected)
    {
        Assert.Equal(expected, Utilities.GetPrettyDate(DateTime.Now.AddSeconds(-secondsAgo)));
        Assert.Null(Utilities.GetPrettyDate(null));
    }

    [Fact]
    public void FileNamesLoseTheCharactersThatSeparateFolders()
    {
        Assert.Equal("myclip1", Utilities.SanitizeFilename(@"my:clip/1\"));
        Assert.Equal("", Utilities.SanitizeFilename(null));
    }

    [Fact]
    public void PhotosTurnWithThePageAndOnlyInQuarterTurns()
    {
        // A 4x2 source makes a quarter turn visible as swapped width and height.
        var source = new WriteableBitmap(4, 2);
        source.Pixels[0] = unchecked((int)0xFFFF0000);
        var jpeg = new MemoryStream();
        source.SaveJpeg(jpeg, 4, 2, 0, 100);

        var turned = new BitmapImage();
        turned.SetSource(ImageUtilities.RotateStream(jpeg, 90));

        Assert.Equal((2, 4), (turned.PixelWidth, turned.PixelHeight));
        // A full turn hands back the very same stream object instead of a re-encoded one.
        Assert.Same(jpeg, ImageUtilities.RotateStream(jpeg, 360));
        Assert.Throws<ArgumentException>(() => ImageUtilities.RotateStream(jpeg, 45));
        Assert.Equal(180, ImageUtilities.ConvertOrientationToAngle(PageOrientation.LandscapeRight));
        // Only specific orientations map to angles; the general Landscape value throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => ImageUtilities.ConvertOrientationToAngle(PageOrientation.Landscape));
    }

    [Fact]
    public void ConvertersShowKnownValuesAndRefuseUnknownOnes()
    {
        var inverted = new InvertedBoolToVisibilityConverter();
        Assert.Equal(Visibility.Collapsed, inverted.Convert(true, null, null, null));
        Assert.Equal(Visibility.Visible, inverted.Convert(false, null, null, null));
        Assert.Null(inverted.Convert("yes", null, null, null));
        Assert.Equal(false, inverted.ConvertBack(Visibility.Visible, null, null, null));
        Assert.Equal("after 1 minute", new EnergySavingIntervalConverter().Convert(60, null, null, null));
        // Only listed intervals have text. 45 seconds throws a plain Exception, and Assert.Throws
        // requires that exact type.
        Assert.Throws<Exception>(() => new EnergySavingIntervalConverter().Convert(45, null, null, null));
        Assert.Equal("1280x960", new SizeToStringConverter().Convert(new Size(1280, 960), null, null, null));
    }
}
