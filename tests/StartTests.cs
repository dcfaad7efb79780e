/*
 * Checks the first launch, which creates the version 1 database and shows the empty main page, and
 * the review prompt that appears only on the third launch. It also checks that a version 0
 * database is upgraded in place. Each launch is a separate host process sharing one store folder.
 */
namespace Timelapse2.Tests;

public class StartTests
{
    [Fact]
    public void FirstStartCreatesTheDatabaseAndShowsTheEmptyMainPage()
    {
        using var phone = new Phone();
        // switch sends the app away and back, printing Deactivated then Activated. back from the
        // main page closes the app, so Closed ends the output.
        var output = phone.Launch("show;switch;appbar feedback;back");

        Assert.Contains("Navigated: /MainPage.xaml", output);
        Assert.Contains("TextBlock EmptyList \"No timelapse yet.", output);
        Assert.Contains("Deactivated\nActivated", output);
        Assert.Contains("EmailComposeTask: To=feedback@timelapse-maker.example; Subject=Timelapse 2.0.0.0 - Feedback", output);
        Assert.EndsWith("Closed\n", output);
        Assert.Equal(1, (int)phone.Database["Version"]!);
    }

    [Fact]
    public void TheThirdLaunchAloneAsksForAReview()
    {
        using var phone = new Phone();
        Assert.DoesNotContain("MessageBox", phone.Launch("quit"));
        Assert.DoesNotContain("MessageBox", phone.Launch("quit"));
        var third = phone.Launch("ok");
        Assert.Contains("MessageBox: If you like this app...", third);
        Assert.Contains("MarketplaceReviewTask", third);
        Assert.DoesNotContain("MessageBox", phone.Launch("quit"));

        // LaunchNumber counts earlier launches, so storing 2 makes the next launch the third again
        // and lets the cancel answer be checked.
        phone.Settings = "{\"LaunchNumber\": {\"Type\": \"System.Int32\", \"Value\": 2}}";
        var cancelled = phone.Launch("cancel");
        Assert.Contains("MessageBox: If you like this app...", cancelled);
        Assert.DoesNotContain("MarketplaceReviewTask", cancelled);
    }

    [Fact]
    public void AVersionZeroDatabaseIsUpgradedWithItsRowsKept()
    {
        using var phone = new Phone();
        Directory.CreateDirectory(phone.Store);
        File.WriteAllText(Path.Combine(phone.Store, "Projects.sdf"), """
            {"Version": 0, "Tables": {"Project": [{"ProjectID": 1, "Interval": 5}],
             "Photo": [{"PhotoID": 1, "ProjectID": 1, "ImagesSaved": true}, {"PhotoID": 2, "ProjectID": 1, "ImagesSaved": true}]}}
            """);

        var output = phone.Launch("show");

        // The upgraded rows have no thumbnail, so the entry shows only its photo count of 2.
        Assert.Contains("ListBox Projects\n    - TextBlock \"2\"", output);
        var project = phone.Database["Tables"]!["Project"]![0]!.AsObject();
        Assert.Equal(1, (int)phone.Database["Version"]!);
        Assert.Equal(5, (int)project["Interval"]!);
        Assert.True(project.ContainsKey("ExportedGif"));
    }
}
