// Stand-in for the input-simulation library the app imports: the virtual-key names the app uses, at their
// Windows virtual-key values.
namespace WindowsInput.Native
{
    /// <summary>
    /// Windows virtual-key codes. Values between the names are valid codes too. The base type is int so
    /// that the app's arithmetic such as VK_A + (keyCode - 29) compiles.
    /// </summary>
    public enum VirtualKeyCode
    {
        CANCEL = 0x03,
        BACK = 0x08,
        TAB = 0x09,
        RETURN = 0x0D,
        CAPITAL = 0x14,
        ESCAPE = 0x1B,
        SPACE = 0x20,
        PRIOR = 0x21,
        NEXT = 0x22,
        END = 0x23,
        HOME = 0x24,
        LEFT = 0x25,
        UP = 0x26,
        RIGHT = 0x27,
        DOWN = 0x28,
        PRINT = 0x2A,
        INSERT = 0x2D,
        DELETE = 0x2E,
        VK_0 = 0x30,
        VK_A = 0x41,
        VK_D = 0x44,
        VK_E = 0x45,
        LWIN = 0x5B,
        NUMPAD0 = 0x60,
        MULTIPLY = 0x6A,
        ADD = 0x6B,
        SUBTRACT = 0x6D,
        DECIMAL = 0x6E,
        DIVIDE = 0x6F,
        F1 = 0x70,
        NUMLOCK = 0x90,
        LSHIFT = 0xA0,
        RSHIFT = 0xA1,
        LCONTROL = 0xA2,
        RCONTROL = 0xA3,
        LMENU = 0xA4,
        RMENU = 0xA5,
        OEM_1 = 0xBA,
        OEM_PLUS = 0xBB,
        OEM_COMMA = 0xBC,
        OEM_MINUS = 0xBD,
        OEM_PERIOD = 0xBE,
        OEM_2 = 0xBF,
        OEM_3 = 0xC0,
        OEM_4 = 0xDB,
        OEM_5 = 0xDC,
        OEM_6 = 0xDD,
        OEM_7 = 0xDE,
    }
}
