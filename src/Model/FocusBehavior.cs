/*
 * Chooses whether focusing happens once at start or before every shot.
 */
namespace Timelapse2.Model
{
    public enum FocusBehavior
    {
        OnStart,
        BeforeEachShot
    }
}
