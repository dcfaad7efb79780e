/*
 * Exports a recorded two-photo project as a GIF and shares it through the app's own server or
 * SkyDrive. The tests check the files the server folder receives, the long and short links in
 * links.txt, and what the share task, clipboard and page show. Every test records a project in a
 * fresh Phone and then walks ToConfirmation to reach the sharing choices.
 */
namespace Timelapse2.Tests;

public class ShareTests
{
    /// <summary>
    /// Picks the first listed project, builds its GIF and starts the export, ending on the share
    /// choices.
    /// </summary>
    const string ToConfirmation = "select Projects 0;tap createGif;tap ExportButton;tap StartButton";

    /// <summary>
    /// The caller owns the returned Phone and must dispose it so its folder is removed.
    /// </summary>
    static Phone PhoneWithAProject()
    {
        var phone = new Phone();
        phone.RecordProject(2);
        return phone;
    }

    [Fact]
    public void TheOwnServerKeepsTheThumbnailAndTheGifAndAShortLinkIsShared()
    {
        using var phone = PhoneWithAProject();

        var output = phone.Launch(ToConfirmation + ";tap ShareButton;show;tap ShareLinkButton;tap CopyLinkButton;show");

        // Sorting puts the bare name before the same name with -t, so blobs[0] is the GIF and
        // blobs[1] the exported JPEG.
        var blobs = Directory.GetFiles(Path.Combine(phone.Folder, "Server", "pictures")).Order().ToArray();
        Assert.Equal(2, blobs.Length);
        var name = Path.GetFileName(blobs[0]);
        Assert.Equal(name + "-t", Path.GetFileName(blobs[1]));
        Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Store, "1", "export.gif")), File.ReadAllBytes(blobs[0]));
        Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Store, "1", "export.jpg")), File.ReadAllBytes(blobs[1]));
        // Each line holds the short link, then the long link it points to, separated by a space.
        // The short one is what the page, share task and clipboard get.
        var link = File.ReadAllLines(Path.Combine(phone.Folder, "Server", "links.txt")).Single().Split(' ');
        Assert.Equal("http://share.example/timelapsepro/?f=" + name + "&s=0.0", link[1]);
        Assert.Contains("TextBlock UploadedUri \"" + link[0] + "\"", output);
        Assert.Contains("ShareLinkTask: Title=My timelapse (", output);
        Assert.Contains("; LinkUri=" + link[0] + "; Message=Check out this timelapse I've created.", output);
        Assert.Contains("Clipboard: " + link[0], output);
        Assert.Contains("Button CopyLinkButton \"copied\"", output);
    }

    [Fact]
    public void TheOwnServerCanAnswerThatUploadsAreOff()
    {
        using var phone = PhoneWithAProject();

        var output = phone.Launch(ToConfirmation + ";tap ShareButton;show", "--uploads-off", "Back soon");

        Assert.Contains("TextBlock UnavailableErrorMessage \"Back soon\"", output);
        // The refusal comes before any upload, so the pictures folder is never created.
        Assert.False(Directory.Exists(Path.Combine(phone.Folder, "Server", "pictures")));
    }

    [Fact]
    public void SkyDriveHoldsTheGifUnderTheNameGivenAndItsLinkIsShortened()
    {
        using var phone = PhoneWithAProject();

        var output = phone.Launch(ToConfirmation + ";tap SkyDriveButton;show;tap btnSignin;show;set Filename holiday;tap StartButton;show");

        Assert.Contains("SignInButton btnSignin", output);
        // Month and day are not zero-padded in the default file name.
        Assert.Contains($"TextBox Filename text=\"My timelapse {DateTime.Now.Year}-{DateTime.Now.Month}-{DateTime.Now.Day}.gif\"", output);
        // The name typed into Filename gets .gif appended.
        Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Store, "1", "export.gif")), File.ReadAllBytes(Path.Combine(phone.Folder, "Server", "skydrive", "holiday.gif")));
        var link = File.ReadAllLines(Path.Combine(phone.Folder, "Server", "links.txt")).Single().Split(' ');
        Assert.StartsWith("https://skydrive.live.com/redir?resid=file.", link[1]);
        Assert.Contains("TextBlock UploadedUri \"" + link[0] + "\"", output);
    }
}
