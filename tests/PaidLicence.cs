using System.Reflection;

/// <summary>
/// The test's own call that makes the phone's licence paid, run in the phone host's process as a startup hook
/// (DOTNET_STARTUP_HOOKS) by the tests that ask for it.
/// </summary>
internal class StartupHook
{
    public static void Initialize() =>
        Assembly.Load("Phone").GetType("Microsoft.Phone.Marketplace.LicenseInformation")!
            .GetField("Paid", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, true);
}
