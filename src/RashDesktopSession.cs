/*
 * Borrows application-wide settings for the session. Initialize saves runInBackground and the
 * cursor state, turns background running on, and on the Windows player hides the cursor while the
 * app is focused. OnDisable, also reached on quit, restores the saved values. The owns flag makes
 * saving and restoring happen at most once per Initialize.
 */
using UnityEngine;

public sealed class RashDesktopSession : MonoBehaviour
{
    private bool previousBackground;
    private bool previousCursor;
    private CursorLockMode previousLock;
    private bool owns;

    public static bool HideCursor(bool windowsPlayer, bool focused)
    {
        return windowsPlayer && focused;
    }

    public void Initialize()
    {
        // A second Initialize would otherwise save the already-changed values as the originals.
        if (owns) return;
        owns = true;
        previousBackground = Application.runInBackground;
        previousCursor = Cursor.visible;
        previousLock = Cursor.lockState;
        Application.runInBackground = true;
        ApplyFocus(Application.isFocused);
    }

    public void ApplyFocus(bool focused)
    {
        if (Application.platform != RuntimePlatform.WindowsPlayer) return;
        // The cursor is never locked. It is hidden only while focused.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = !HideCursor(true, focused);
    }

    private void OnApplicationFocus(bool focused)
    {
        if (owns) ApplyFocus(focused);
    }

    private void LateUpdate()
    {
        // Keep the borrowed cursor hidden while the game is focused, but never after focus loss.
        if (owns && Application.platform == RuntimePlatform.WindowsPlayer &&
            Application.isFocused && Cursor.visible) ApplyFocus(true);
    }

    private void OnApplicationQuit()
    {
        OnDisable();
    }

    private void OnDisable()
    {
        if (!owns) return;
        Application.runInBackground = previousBackground;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Cursor.lockState = previousLock;
            Cursor.visible = previousCursor;
        }
        // Clearing owns stops a second restore, for example quit followed by disable, and lets
        // Initialize save again.
        owns = false;
    }
}
