// Stand-in for the input-simulation library the app imports (namespaces WindowsInput and
// WindowsInput.Native): only the members the app calls, sending real input through user32 SendInput.
namespace WindowsInput
{
    /// <summary>
    /// Entry point holding one keyboard and one mouse simulator.
    /// </summary>
    public class InputSimulator
    {
        public InputSimulator()
        {
            Keyboard = new KeyboardSimulator();
            Mouse = new MouseSimulator(this);
        }

        public KeyboardSimulator Keyboard { get; private set; }

        public MouseSimulator Mouse { get; private set; }
    }
}
