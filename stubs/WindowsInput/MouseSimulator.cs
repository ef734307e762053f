// Stand-in for the input-simulation library the app imports: mouse events sent through user32 SendInput.
namespace WindowsInput
{
    /// <summary>
    /// Sends absolute moves and left/right button events.
    /// </summary>
    public class MouseSimulator
    {
        public MouseSimulator(InputSimulator inputSimulator)
        {
        }

        /// <summary>
        /// Moves the cursor to x, y given in 0..65535 over the primary screen.
        /// </summary>
        public void MoveMouseTo(double x, double y)
        {
            NativeMethods.SendMouse(NativeMethods.MOUSEEVENTF_MOVE | NativeMethods.MOUSEEVENTF_ABSOLUTE, (int)x, (int)y);
        }

        public void LeftButtonDown()
        {
            NativeMethods.SendMouse(NativeMethods.MOUSEEVENTF_LEFTDOWN, 0, 0);
        }

        public void LeftButtonUp()
        {
            NativeMethods.SendMouse(NativeMethods.MOUSEEVENTF_LEFTUP, 0, 0);
        }

        public void RightButtonDown()
        {
            NativeMethods.SendMouse(NativeMethods.MOUSEEVENTF_RIGHTDOWN, 0, 0);
        }

        public void RightButtonUp()
        {
            NativeMethods.SendMouse(NativeMethods.MOUSEEVENTF_RIGHTUP, 0, 0);
        }

        /// <summary>
        /// Right button down followed by right button up.
        /// </summary>
        public void RightButtonClick()
        {
            RightButtonDown();
            RightButtonUp();
        }
    }
}
