/*
 * Runs the export-to-photos page through scripted launches of the phone harness and checks the
 * files written to its Pictures folder: a trial licence exports each photo's saved thumbnail, a
 * paid one exports full-size originals.
 */
namespace Timelapse2.Tests;

public class ExportPhotosTests
{
    /// <summary>
    /// The name my:clip/1 loses its ':' and '/' and becomes the prefix myclip1, so the photos come
    /// out as myclip1-0000.jpg, myclip1-0001.jpg and so on.
    /// </summary>
    const string Export = "select Projects 0;tap buttonExport;show;set Filename my:clip/1;tap StartButton;show";

    [Fact]
    public void TheTrialExportsEachSavedPhotosThumbnailUnderTheSanitizedName()
    {
        using var phone = new Phone();
        phone.RecordProject(2);

        var output = phone.Launch(Export + ";tap UpgradeButton");

        Assert.Contains("TextBox Filename text=\"timelapse1\"", output);
        Assert.Contains("TextBlock SavingMessage \"Done!\"", output);
        Assert.Contains("MarketplaceDetailTask", output);
        var pictures = Directory.GetFiles(Path.Combine(phone.Folder, "Pictures")).Select(Path.GetFileName).Order();
        Assert.Equal(new[] { "myclip1-0000.jpg", "myclip1-0001.jpg" }, pictures);
        // The second exported file must equal project 1's thumbnail 2_t.jpg byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Store, "1", "2_t.jpg")), File.ReadAllBytes(Path.Combine(phone.Folder, "Pictures", "myclip1-0001.jpg")));
    }

    [Fact]
    public void APaidLicenceExportsTheOriginals()
    {
        using var phone = new Phone();
        phone.Launch("quit");
        // Written in the Settings.json form the settings stub reads, with a type name and a value
        // for each key; the exported picture is checked against this 1280x960 resolution.
        phone.Settings = "{\"Resolution\": {\"Type\": \"System.Windows.Size\", \"Value\": {\"Width\": 1280, \"Height\": 960}}}";
        phone.RecordProject(1);
        phone.Paid = true;

        var output = phone.Launch(Export);

        Assert.DoesNotContain("UpgradeButton", output);
        using var picture = SixLabors.ImageSharp.Image.Load(Path.Combine(phone.Folder, "Pictures", "myclip1-0000.jpg"));
        Assert.Equal((1280, 960), (picture.Width, picture.Height));
    }
}
