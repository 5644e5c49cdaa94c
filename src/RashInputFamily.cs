/// <summary>
/// Lists four input families; Keyboard comes first, so a default value is Keyboard.
/// </summary>
public enum RashInputFamily
{
    Keyboard,
    Xbox,
    PlayStation,
    Genesis
}
