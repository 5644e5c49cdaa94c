/// <summary>
/// Yes/no exit confirmation that opens with No selected. Any direction flips the choice, back
/// closes it, and Input returns true only when select confirms Yes.
/// </summary>
public sealed class RashExitPrompt
{
    public bool Visible { get; private set; }
    public bool Yes { get; private set; }
    public void Open() { Visible = true; Yes = false; }
    public void Close() { Visible = false; Yes = false; }
    public bool Input(int direction, bool select, bool back)
    {
        if (!Visible) return false;
        if (back) { Close(); return false; }
        if (direction != 0) Yes = !Yes;
        if (!select) return false;
        bool exit = Yes;
        Close();
        return exit;
    }
}
