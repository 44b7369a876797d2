/// <summary>
/// Input switches shared by every input reader: the menu camera, the popup camera and the race
/// controls all stay off while popupBlocksAllInput is true. Nothing sets it yet, so it stays
/// false; whoever sets it must call UpdateInputEnabledState on MenuSystem and PopupSystem.
/// </summary>
public static class MasterInput
{
    public static bool popupBlocksAllInput;
}
