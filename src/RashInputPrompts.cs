/// <summary>
/// Button names the screens show for the controller family in use.
/// </summary>
public sealed class RashInputPrompts
{
    public string Select { get; private set; }
    public string Back { get; private set; }
    public string Continue => Select + " / " + Back + " - CONTINUE";

    public RashInputPrompts(RashInputFamily family)
    {
        switch (family)
        {
            case RashInputFamily.Xbox: Select = "A"; Back = "B"; break;
            case RashInputFamily.PlayStation: Select = "CROSS"; Back = "CIRCLE"; break;
            // A mapped generic controller selects with its brake button and backs out with attack.
            case RashInputFamily.Genesis: Select = "A"; Back = "C"; break;
            default: Select = "ENTER"; Back = "ESC"; break;
        }
    }
}
