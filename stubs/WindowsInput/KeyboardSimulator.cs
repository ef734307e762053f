// Stand-in for the input-simulation library the app imports: keyboard events sent through user32 SendInput.
using WindowsInput.Native;

namespace WindowsInput
{
    /// <summary>
    /// Sends key down and key up events for virtual-key codes.
    /// </summary>
    public class KeyboardSimulator
    {
        public void KeyDown(VirtualKeyCode keyCode)
        {
            NativeMethods.SendKey((ushort)keyCode, false);
        }

        public void KeyUp(VirtualKeyCode keyCode)
        {
            NativeMethods.SendKey((ushort)keyCode, true);
        }

        /// <summary>
        /// Key down followed by key up.
        /// </summary>
        public void KeyPress(VirtualKeyCode keyCode)
        {
            KeyDown(keyCode);
            KeyUp(keyCode);
        }
    }
}
