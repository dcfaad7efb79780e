/*
 * Drives the animated GIF export through a script and checks the screens printed at each show
 * step, the GIF file, its still picture and the project's database row. A thumbnail that cannot be
 * read as a JPEG must end the export on an error panel that offers a report by e-mail.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;

namespace Timelapse2.Tests;

public class ExportVideoTests
{
    const string ToExport = "select Projects 0;tap createGif;show;tap ExportButton;show";

    [Fact]
    public void TheGifHasAFrameAPhotoThenTheCreditsAndTheProjectKeepsIt()
    {
        using var phone = new Phone();
        phone.RecordProject(3);
        // With the second of three thumbnails gone, the GIF is expected to hold two photo frames
        // and then the credits frame, three in all.
        File.Delete(Path.Combine(phone.Store, "1", "2_t.jpg"));

        // SizePicker index 2 switches from the default 240x180 to 320x240; after the export, going
        // back and opening the export page again shows the already-exported notice.
        var output = phone.Launch(ToExport + ";select SizePicker 2;show;tap StartButton;show;back;tap ExportButton;show");

        var shows = Phone.Shows(output);
        Assert.Contains("Button FullVersionButton \"get full version\"", shows[0]);
        Assert.Contains("*TextBlock \"240x180\"", shows[1]);
        Assert.Contains("TextBlock EstimatedFileSize \"0.1Mb to 0.1Mb\"", shows[1]);
        Assert.Contains("*TextBlock \"320x240\"", shows[2]);
        Assert.Contains("TextBlock EstimatedFileSize \"0.2Mb to 0.2Mb\"", shows[2]);
        Assert.Contains("TextBlock ConfirmationMessage \"Your timelapse has been converted into animated gif file", shows[3]);
        Assert.Contains("Few moments ago you have exported this timelapse into animated GIF file", shows[4]);

        var gifFile = Path.Combine(phone.Store, "1", "export.gif");
        using var gif = Image.Load(gifFile);
        Assert.Equal((320, 240), (gif.Width, gif.Height));
        // FrameDelay counts hundredths of a second, so each photo shows for 0.07 s and the credits
        // for 5 s; a RepeatCount of 0 makes the GIF loop forever.
        Assert.Equal(new[] { 7, 7, 500 }, gif.Frames.Select(f => f.Metadata.GetGifMetadata().FrameDelay));
        Assert.Equal(0, gif.Metadata.GetGifMetadata().RepeatCount);
        using var still = phone.Picture("1/export.jpg");
        Assert.Equal((320, 240), (still.Width, still.Height));
        var project = phone.Database["Tables"]!["Project"]![0]!;
        Assert.Equal("1\\export.gif", (string)project["ExportedGif"]!);
        // The size is kept in megabytes, bytes / 1024 / 1024, and compared to six decimal places.
        Assert.Equal(new FileInfo(gifFile).Length / 1024.0 / 1024.0, (double)project["ExportedGifSize"]!, 6);
        Assert.NotNull(project["ExportedGifCreated"]);
    }

    [Fact]
    public void AThumbnailThatIsNoJpegStopsTheExportWithAnErrorReport()
    {
        using var phone = new Phone();
        phone.RecordProject(2);
        File.WriteAllText(Path.Combine(phone.Store, "1", "2_t.jpg"), "not a picture");

        var output = phone.Launch(ToExport + ";tap StartButton;show;tap ErrorReportButton;back;tap ExportButton;tap StartButton;show");

        Assert.Contains("StackPanel ErrorExporting", output);
        Assert.Contains("EmailComposeTask: To=feedback@share.example; Subject=Error occured in Timelpse Pro 2.0.0.0; Body=Hi, I encountered this error while exporting my timelapse into animated gif.", output);
        Assert.Matches("ERROR DETAILS: \\| [\\w.]+Exception: ", output);
        Assert.Contains("PHONE DETAILS: | Device Name: ", output);
        Assert.DoesNotContain("Toast:", output);
        // The fourth show comes after the second start, so a retry fails in the same way.
        Assert.Contains("StackPanel ErrorExporting", Phone.Shows(output)[3]);
    }
}
