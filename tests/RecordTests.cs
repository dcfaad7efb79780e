/*
 * Drives the phone host through recording sessions and checks the screen it prints, the Projects
 * and Photo rows and the saved JPEGs, plus how page turning and energy saving change the result.
 * Each test makes its own Phone, whose temporary folder is deleted on dispose, and feeds it
 * semicolon-separated commands.
 */
namespace Timelapse2.Tests;

public class RecordTests
{
    [Fact]
    public void ANewProjectIsRecordedAtItsIntervalAndListedFirst()
    {
        using var phone = new Phone();
        var camera = phone.CameraFrames();

        // Showing before setting the interval captures the 15 second default. The tap at 100,100
        // places the focus bracket checked below. The 2 and 3 second waits catch the countdown and
        // the second photo before the last tap stops recording.
        var first = phone.Launch("appbar new;show;set IntervalPicker 00:00:02;tap viewfinderContainer 100 100;show;wait 2;show;wait 3;show;tap viewfinderContainer;wait 1;show;back", camera);
        var second = phone.Launch("appbar new;set IntervalPicker 00:00:02;shutter;show;wait 3;tap viewfinderContainer;back;show", camera);

        Assert.Contains("TimeSpanPicker IntervalPicker 00:00:15", first);
        // A tap at 100,100 gives margin 48,48, so the bracket sits 52 pixels up and left of the
        // touch.
        Assert.Contains("Rectangle FocusBracket margin=48,48\n  TextBlock Status \"Focusing\"", first);
        Assert.Contains("TextBlock CountDown \"00:00:01\"", first);
        Assert.Contains("TextBlock Status \"Saving photo #2\"", first);
        Assert.Contains("TextBlock Status \" \"", first);
        Assert.Contains("Rectangle FocusBracket margin=268,188", second);
        // Entries show each project's photo count, so the one-photo second recording heading the
        // list above the two-photo first one is what puts the newest project first.
        Assert.Contains("ListBox Projects\n    - Image 640x480 | TextBlock \"1\"\n    - Image 640x480 | TextBlock \"2\"", second);
        var project = phone.Database["Tables"]!["Project"]![0]!;
        Assert.Equal(2, (int)project["Interval"]!);
        // Only project 1's rows are counted, because the second launch adds photos for project 2
        // to the same table.
        var photos = phone.Database["Tables"]!["Photo"]!.AsArray().Where(p => (int)p!["ProjectID"]! == 1).ToList();
        Assert.Equal(2, photos.Count);
        foreach (var photo in photos)
        {
            Assert.True((bool)photo!["ImagesSaved"]!);
            Assert.Equal("1/" + photo["PhotoID"] + "_t.jpg", (string)photo["Thumbnail"]!);
            using var thumbnail = phone.Picture((string)photo["Thumbnail"]!);
            using var original = phone.Picture((string)photo["Original"]!);
            // The 800x600 camera frames come back at 640x480, the resolution the settings page
            // marks by default.
            Assert.Equal((640, 480), (thumbnail.Width, thumbnail.Height));
            Assert.Equal((640, 480), (original.Width, original.Height));
        }
    }

    [Fact]
    public void AStopWhileFocusingKeepsTheRecordingPaused()
    {
        using var phone = new Phone();

        // The second tap lands while the first shot is still focusing; the picker and blank status
        // after 3 seconds show recording ended before any thumbnail was written.
        var output = phone.Launch("appbar new;set IntervalPicker 00:00:01;tap viewfinderContainer;tap viewfinderContainer;wait 3;show");

        Assert.Contains("TimeSpanPicker IntervalPicker 00:00:01\n  TextBlock Status \" \"", output);
        Assert.False(File.Exists(Path.Combine(phone.Store, "1", "1_t.jpg")));
    }

    [Fact]
    public void LandscapeRightTurnsThePhotosAround()
    {
        using var phone = new Phone();
        phone.Launch("appbar new;set IntervalPicker 00:00:01;orient LandscapeRight;tap viewfinderContainer;wait 2;tap viewfinderContainer", phone.CameraFrames(1));

        using var thumbnail = phone.Picture("1/1_t.jpg");
        // Checks x=10 and x=630 on the middle row of a 640-wide thumbnail. Blue left and red right
        // means the red-left frame was turned 180 degrees.
        Assert.True(thumbnail[10, 240].B > 200 && thumbnail[10, 240].R < 50);
        Assert.True(thumbnail[630, 240].R > 200 && thumbnail[630, 240].B < 50);
    }

    [Fact]
    public void EnergySavingDimsThePreviewAfterItsThresholdUntilATapOrAFlick()
    {
        using var phone = new Phone();
        phone.Settings = "{\"EnergySavingThreshold\": {\"Type\": \"System.Int32\", \"Value\": 30}}";

        // The shows at 29 and 31 seconds sit either side of the 30 second threshold. The tap while
        // dimmed only wakes the preview, so recording continues and IntervalPicker stays absent. A
        // flick at 0 dims again and one at 180 undims.
        var output = phone.Launch("appbar new;tap viewfinderContainer;wait 29;show;wait 2;show;tap viewfinderContainer;show;flick viewfinderContainer 0;show;flick viewfinderContainer 180;show");

        var shows = Phone.Shows(output);
        Assert.DoesNotContain("EnergySavingOverlay", shows[0]);
        Assert.Contains("EnergySavingOverlay", shows[1]);
        Assert.DoesNotContain("EnergySavingOverlay", shows[2]);
        Assert.DoesNotContain("IntervalPicker", shows[2]);
        Assert.Contains("EnergySavingOverlay", shows[3]);
        Assert.DoesNotContain("EnergySavingOverlay", shows[4]);
    }
}
