/*
 * Checks that choices on the settings page are written to the store, shown again when the page
 * reopens and used by the next recording. It also checks that a stored resolution outside the
 * camera's list survives leaving the page, and that the about, tips and crash-report paths launch
 * their tasks. In printed pickers a leading asterisk marks the selected item.
 */
namespace Timelapse2.Tests;

public class SettingsTests
{
    [Fact]
    public void ChosenSettingsAreSavedShownAgainAndUsedByTheNextRecording()
    {
        using var phone = new Phone();
        var camera = phone.CameraFrames();
        // Each select picks the second item. Going back before reopening means the second show
        // reflects only what was saved.
        var settings = phone.Launch("appbar settings;show;select ResolutionPicker 1;select FocusPicker 1;set IntervalPicker 00:00:05;select EnergySavingPicker 1;back;appbar settings;show;back", camera);

        // 5.7 seconds lets one 5 second interval pass before the show. The further 25 seconds pass
        // the 30 second energy saving threshold chosen above, so the last show is dimmed.
        var recording = phone.Launch("appbar new;show;tap viewfinderContainer;wait 5.7;show;wait 1;wait 24;show;tap viewfinderContainer;wait 2", camera);

        var shows = Phone.Shows(settings);
        Assert.Contains("ListPicker ResolutionPicker [*TextBlock \"640x480\", TextBlock \"1280x960\", TextBlock \"2048x1536\"]", shows[0]);
        Assert.Contains("ListPicker ResolutionPicker [TextBlock \"640x480\", *TextBlock \"1280x960\", TextBlock \"2048x1536\"]", shows[1]);
        Assert.Contains("ListPicker FocusPicker [TextBlock \"before first shot\", *TextBlock \"before every shot\"]", shows[1]);
        Assert.Contains("TimeSpanPicker IntervalPicker 00:00:05", shows[1]);
        Assert.Contains("*TextBlock \"after 30 seconds\"", shows[1]);
        Assert.Contains("TimeSpanPicker IntervalPicker 00:00:05", recording);
        Assert.Contains("Rectangle FocusBracket margin=268,188\n  TextBlock Status \"Saving photo #1\"", recording);
        Assert.Contains("EnergySavingOverlay", Phone.Shows(recording).Last());
        using var original = phone.Picture("1/1_o.jpg");
        // The original follows the chosen 1280x960 resolution instead of the 640x480 default.
        Assert.Equal((1280, 960), (original.Width, original.Height));
    }

    [Fact]
    public void AStoredResolutionTheCameraDoesNotListIsKeptOnLeaving()
    {
        using var phone = new Phone();
        // 800x600 is not one of the listed resolutions, so leaving without a choice must not
        // replace it.
        phone.Settings = "{\"Resolution\": {\"Type\": \"System.Windows.Size\", \"Value\": {\"Width\": 800, \"Height\": 600}}}";

        var output = phone.Launch("appbar settings;back;show");

        Assert.Contains("Page: /MainPage.xaml", Phone.Shows(output)[0]);
        Assert.Contains("\"Width\": 800", phone.Settings);
    }

    [Fact]
    public void AboutAndTipsShowTheirPagesAndTheirLaunchers()
    {
        using var phone = new Phone();

        var output = phone.Launch("appbar about;tap ReviewButton;tap FeedbackButton;back;appbar tips;show");

        Assert.Contains("MarketplaceReviewTask", output);
        Assert.Contains("EmailComposeTask: To=feedback@timelapse.example; Subject=Timelapse 2.0.0.0 - Feedback", output);
        Assert.Contains("TextBlock \"tips\"\n  TextBlock \"Put the phone on a steady stand", output);
    }

    [Fact]
    public void AnUnexpectedErrorShowsAToastThatMailsTheDeveloper()
    {
        using var phone = new Phone();
        var empty = Path.Combine(phone.Folder, "no-frames");
        Directory.CreateDirectory(empty);

        // With an empty frames folder, opening settings makes the camera fail to start. The toast
        // command then taps the crash toast, which composes the report mail.
        var output = phone.Launch("appbar settings;toast", "--camera", empty);

        Assert.Contains("Toast: We are sorry, there was an unexpected error - Tap here to notify developer", output);
        Assert.Contains("EmailComposeTask: To=support@developer.example; Subject=Timelapse Pro v2.0.0.0 - unhandled exception; Body=Device: | Device Name: ", output);
        Assert.Contains("Exception details: | System.Exception: Camera failed to initialize", output);
    }
}
