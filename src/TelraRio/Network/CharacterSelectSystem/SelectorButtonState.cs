namespace TelraRio.Network.CharacterSelectSystem
{
    // Idle is not the default value, so a new button's first UpdateButtonState(Idle) paints it.
    public enum SelectorButtonState
    {
        Selected,
        Pointer,
        Idle
    }
}
