/*
 * Describes a full-size keyboard as data, in three blocks of key blueprints. Each key gives a
 * legacy KeyCode, the matching Input System control path, its unshifted and shifted characters, a
 * label, and a grid position and size counted in key units. The private builder methods each
 * return a new array, and Blocks calls each of them once when the class is first used, so the
 * layout is built a single time. The constants give the size of one unit and of the whole grid in
 * units. They agree with the key coordinates only as long as edits to the keys are checked against
 * them.
 */
using UnityEngine;

namespace OSKey
{
    /// <summary>
    /// Rows count down from the function-key row (0) to the space-bar row (5). Every main-block row
    /// ends at x = 15. For example, row 3 is Caps Lock, 1.75 wide, then eleven 1-wide keys from
    /// 1.75 to 12.75, then Enter, 2.25 wide, from 12.75 to 15. Keys given only an x and y rely on
    /// KeyBlueprint's own defaults for size and the final flag. Function and modifier keys carry
    /// '\0' in both character slots, and numpad keys repeat one character for shifted and
    /// unshifted. The navigation block skips row 3 and the numpad skips row 0.
    /// </summary>
    public static class OSKeyStandardLayout
    {
        /// <summary>
        /// Size of one key unit. Multiplied by unit counts it gives 60 for a 1-unit letter key, 375
        /// for the 6.25-unit space bar, and 1380 by 360 for the full 23 × 6 grid.
        /// </summary>
        public const float UnitSize = 60f;
        /// <summary>
        /// Equals the right edge of the numpad. That block starts at 19 and its widest keys end at
        /// local x 4 (KeypadMinus at 3, width 1), so 19 + 4 = 23. The blocks before it leave
        /// half-unit gaps: main keys span 0–15, navigation keys run from 15.5 to 18.5 (PageUp at
        /// local 2, width 1), and the numpad begins at 19. A block moved right or a key widened
        /// past 23 would fall outside this width.
        /// </summary>
        public const float TotalWidthUnits = 23f;
        /// <summary>
        /// Rows run from 0 (Escape and F-keys) to 5 (space bar, arrows, numpad 0), six rows of
        /// height 1. The numpad's two tall keys stay inside that span: KeypadPlus starts at row 2
        /// with height 2 and covers rows 2–3, and KeypadEnter starts at row 4 and covers rows 4–5,
        /// ending exactly at 6. Because column 3 is already taken in rows 3 and 5, those numpad
        /// rows hold only three and two entries.
        /// </summary>
        public const float TotalHeightUnits = 6f;
        
        // MainBlock Keys Definition
        private static KeyBlueprint[] MainKeys() => new KeyBlueprint[]
        {
            // Row 0
            new KeyBlueprint(KeyCode.Escape, "<Keyboard>/escape", '\0', '\0', "Esc", 0, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F1, "<Keyboard>/f1", '\0', '\0', "F1", 2, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F2, "<Keyboard>/f2", '\0', '\0', "F2", 3, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F3, "<Keyboard>/f3", '\0', '\0', "F3", 4, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F4, "<Keyboard>/f4", '\0', '\0', "F4", 5, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F5, "<Keyboard>/f5", '\0', '\0', "F5", 6.5f, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F6, "<Keyboard>/f6", '\0', '\0', "F6", 7.5f, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F7, "<Keyboard>/f7", '\0', '\0', "F7", 8.5f, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F8, "<Keyboard>/f8", '\0', '\0', "F8", 9.5f, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F9, "<Keyboard>/f9", '\0', '\0', "F9", 11, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F10, "<Keyboard>/f10", '\0', '\0', "F10", 12, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F11, "<Keyboard>/f11", '\0', '\0', "F11", 13, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.F12, "<Keyboard>/f12", '\0', '\0', "F12", 14, 0, 1, 1, true),
            
            // Row 1
            new KeyBlueprint(KeyCode.BackQuote, "<Keyboard>/backquote", '`', '~', "`", 0, 1, 1, 1, false),
            new KeyBlueprint(KeyCode.Alpha1, "<Keyboard>/1", '1', '!', "1", 1, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha2, "<Keyboard>/2", '2', '@', "2", 2, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha3, "<Keyboard>/3", '3', '#', "3", 3, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha4, "<Keyboard>/4", '4', '$', "4", 4, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha5, "<Keyboard>/5", '5', '%', "5", 5, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha6, "<Keyboard>/6", '6', '^', "6", 6, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha7, "<Keyboard>/7", '7', '&', "7", 7, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha8, "<Keyboard>/8", '8', '*', "8", 8, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha9, "<Keyboard>/9", '9', '(', "9", 9, 1, 1, 1),
            new KeyBlueprint(KeyCode.Alpha0, "<Keyboard>/0", '0', ')', "0", 10, 1, 1, 1),
            new KeyBlueprint(KeyCode.Minus, "<Keyboard>/minus", '-', '_', "-", 11, 1, 1, 1),
            new KeyBlueprint(KeyCode.Equals, "<Keyboard>/equals", '=', '+', "=", 12, 1, 1, 1),
            new KeyBlueprint(KeyCode.Backspace, "<Keyboard>/backspace", '\0', '\0', "Backspace", 13, 1, 2, 1, true),
            
            // Row 2
            new KeyBlueprint(KeyCode.Tab, "<Keyboard>/tab", '\t', '\t', "Tab", 0, 2, 1.5f, 1, true),
            new KeyBlueprint(KeyCode.Q, "<Keyboard>/q", 'q', 'Q', "Q", 1.5f, 2),
            new KeyBlueprint(KeyCode.W, "<Keyboard>/w", 'w', 'W', "W", 2.5f, 2),
            new KeyBlueprint(KeyCode.E, "<Keyboard>/e", 'e', 'E', "E", 3.5f, 2),
            new KeyBlueprint(KeyCode.R, "<Keyboard>/r", 'r', 'R', "R", 4.5f, 2),
            new KeyBlueprint(KeyCode.T, "<Keyboard>/t", 't', 'T', "T", 5.5f, 2),
            new KeyBlueprint(KeyCode.Y, "<Keyboard>/y", 'y', 'Y', "Y", 6.5f, 2),
            new KeyBlueprint(KeyCode.U, "<Keyboard>/u", 'u', 'U', "U", 7.5f, 2),
            new KeyBlueprint(KeyCode.I, "<Keyboard>/i", 'i', 'I', "I", 8.5f, 2),
            new KeyBlueprint(KeyCode.O, "<Keyboard>/o", 'o', 'O', "O", 9.5f, 2),
            new KeyBlueprint(KeyCode.P, "<Keyboard>/p", 'p', 'P', "P", 10.5f, 2),
            new KeyBlueprint(KeyCode.LeftBracket, "<Keyboard>/leftBracket", '[', '{', "[", 11.5f, 2),
            new KeyBlueprint(KeyCode.RightBracket, "<Keyboard>/rightBracket", ']', '}', "]", 12.5f, 2),
            new KeyBlueprint(KeyCode.Backslash, "<Keyboard>/backslash", '\\', '|', "\\", 13.5f, 2, 1.5f, 1, true),
            
            // Row 3
            new KeyBlueprint(KeyCode.CapsLock, "<Keyboard>/capsLock", '\0', '\0', "Caps Lock", 0, 3, 1.75f, 1, true),
            new KeyBlueprint(KeyCode.A, "<Keyboard>/a", 'a', 'A', "A", 1.75f, 3),
            new KeyBlueprint(KeyCode.S, "<Keyboard>/s", 's', 'S', "S", 2.75f, 3),
            new KeyBlueprint(KeyCode.D, "<Keyboard>/d", 'd', 'D', "D", 3.75f, 3),
            new KeyBlueprint(KeyCode.F, "<Keyboard>/f", 'f', 'F', "F", 4.75f, 3),
            new KeyBlueprint(KeyCode.G, "<Keyboard>/g", 'g', 'G', "G", 5.75f, 3),
            new KeyBlueprint(KeyCode.H, "<Keyboard>/h", 'h', 'H', "H", 6.75f, 3),
            new KeyBlueprint(KeyCode.J, "<Keyboard>/j", 'j', 'J', "J", 7.75f, 3),
            new KeyBlueprint(KeyCode.K, "<Keyboard>/k", 'k', 'K', "K", 8.75f, 3),
            new KeyBlueprint(KeyCode.L, "<Keyboard>/l", 'l', 'L', "L", 9.75f, 3),
            new KeyBlueprint(KeyCode.Semicolon, "<Keyboard>/semicolon", ';', ':', ";", 10.75f, 3),
            new KeyBlueprint(KeyCode.Quote, "<Keyboard>/quote", '\'', '"', "'", 11.75f, 3),
            new KeyBlueprint(KeyCode.Return, "<Keyboard>/enter", '\n', '\n', "Enter", 12.75f, 3, 2.25f, 1, true),
            
            // Row 4
            new KeyBlueprint(KeyCode.LeftShift, "<Keyboard>/leftShift", '\0', '\0', "Shift", 0, 4, 2.25f, 1, true),
            new KeyBlueprint(KeyCode.Z, "<Keyboard>/z", 'z', 'Z', "Z", 2.25f, 4),
            new KeyBlueprint(KeyCode.X, "<Keyboard>/x", 'x', 'X', "X", 3.25f, 4),
            new KeyBlueprint(KeyCode.C, "<Keyboard>/c", 'c', 'C', "C", 4.25f, 4),
            new KeyBlueprint(KeyCode.V, "<Keyboard>/v", 'v', 'V', "V", 5.25f, 4),
            new KeyBlueprint(KeyCode.B, "<Keyboard>/b", 'b', 'B', "B", 6.25f, 4),
            new KeyBlueprint(KeyCode.N, "<Keyboard>/n", 'n', 'N', "N", 7.25f, 4),
            new KeyBlueprint(KeyCode.M, "<Keyboard>/m", 'm', 'M', "M", 8.25f, 4),
            new KeyBlueprint(KeyCode.Comma, "<Keyboard>/comma", ',', '<', ",", 9.25f, 4),
            new KeyBlueprint(KeyCode.Period, "<Keyboard>/period", '.', '>', ".", 10.25f, 4),
            new KeyBlueprint(KeyCode.Slash, "<Keyboard>/slash", '/', '?', "/", 11.25f, 4),
            new KeyBlueprint(KeyCode.RightShift, "<Keyboard>/rightShift", '\0', '\0', "Shift", 12.25f, 4, 2.75f, 1, true),
            
            // Row 5
            new KeyBlueprint(KeyCode.LeftControl, "<Keyboard>/leftCtrl", '\0', '\0', "Ctrl", 0, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.LeftWindows, "<Keyboard>/leftMeta", '\0', '\0', "Win", 1.25f, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.LeftAlt, "<Keyboard>/leftAlt", '\0', '\0', "Alt", 2.5f, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.Space, "<Keyboard>/space", ' ', ' ', "Space", 3.75f, 5, 6.25f, 1, true),
            new KeyBlueprint(KeyCode.RightAlt, "<Keyboard>/rightAlt", '\0', '\0', "Alt", 10, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.RightWindows, "<Keyboard>/rightMeta", '\0', '\0', "Win", 11.25f, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.Menu, "<Keyboard>/contextMenu", '\0', '\0', "Menu", 12.5f, 5, 1.25f, 1, true),
            new KeyBlueprint(KeyCode.RightControl, "<Keyboard>/rightCtrl", '\0', '\0', "Ctrl", 13.75f, 5, 1.25f, 1, true),
        };

        // NavBlock Keys Definition
        private static KeyBlueprint[] NavKeys() => new KeyBlueprint[]
        {
            // Row 0
            new KeyBlueprint(KeyCode.Print, "<Keyboard>/printScreen", '\0', '\0', "PrtSc", 0, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.ScrollLock, "<Keyboard>/scrollLock", '\0', '\0', "ScrLk", 1, 0, 1, 1, true),
            new KeyBlueprint(KeyCode.Pause, "<Keyboard>/pause", '\0', '\0', "Pause", 2, 0, 1, 1, true),
            
            // Row 1
            new KeyBlueprint(KeyCode.Insert, "<Keyboard>/insert", '\0', '\0', "Insert", 0, 1, 1, 1, true),
            new KeyBlueprint(KeyCode.Home, "<Keyboard>/home", '\0', '\0', "Home", 1, 1, 1, 1, true),
            new KeyBlueprint(KeyCode.PageUp, "<Keyboard>/pageUp", '\0', '\0', "PgUp", 2, 1, 1, 1, true),
            
            // Row 2
            new KeyBlueprint(KeyCode.Delete, "<Keyboard>/delete", '\0', '\0', "Delete", 0, 2, 1, 1, true),
            new KeyBlueprint(KeyCode.End, "<Keyboard>/end", '\0', '\0', "End", 1, 2, 1, 1, true),
            new KeyBlueprint(KeyCode.PageDown, "<Keyboard>/pageDown", '\0', '\0', "PgDn", 2, 2, 1, 1, true),
            
            // Row 4
            new KeyBlueprint(KeyCode.UpArrow, "<Keyboard>/upArrow", '\0', '\0', "Up", 1, 4, 1, 1, true),
            
            // Row 5
            new KeyBlueprint(KeyCode.LeftArrow, "<Keyboard>/leftArrow", '\0', '\0', "Left", 0, 5, 1, 1, true),
            new KeyBlueprint(KeyCode.DownArrow, "<Keyboard>/downArrow", '\0', '\0', "Down", 1, 5, 1, 1, true),
            new KeyBlueprint(KeyCode.RightArrow, "<Keyboard>/rightArrow", '\0', '\0', "Right", 2, 5, 1, 1, true),
        };

        // NumpadBlock Keys Definition
        private static KeyBlueprint[] NumpadKeys() => new KeyBlueprint[]
        {
            // Row 1
            new KeyBlueprint(KeyCode.Numlock, "<Keyboard>/numLock", '\0', '\0', "NumLk", 0, 1, 1, 1, true),
            new KeyBlueprint(KeyCode.KeypadDivide, "<Keyboard>/numpadDivide", '/', '/', "/", 1, 1, 1, 1, true),
            new KeyBlueprint(KeyCode.KeypadMultiply, "<Keyboard>/numpadMultiply", '*', '*', "*", 2, 1, 1, 1, true),
            new KeyBlueprint(KeyCode.KeypadMinus, "<Keyboard>/numpadMinus", '-', '-', "-", 3, 1, 1, 1, true),
            
            // Row 2
            new KeyBlueprint(KeyCode.Keypad7, "<Keyboard>/numpad7", '7', '7', "7", 0, 2),
            new KeyBlueprint(KeyCode.Keypad8, "<Keyboard>/numpad8", '8', '8', "8", 1, 2),
            new KeyBlueprint(KeyCode.Keypad9, "<Keyboard>/numpad9", '9', '9', "9", 2, 2),
            new KeyBlueprint(KeyCode.KeypadPlus, "<Keyboard>/numpadPlus", '+', '+', "+", 3, 2, 1, 2, true), // Spans 2 rows
            
            // Row 3
            new KeyBlueprint(KeyCode.Keypad4, "<Keyboard>/numpad4", '4', '4', "4", 0, 3),
            new KeyBlueprint(KeyCode.Keypad5, "<Keyboard>/numpad5", '5', '5', "5", 1, 3),
            new KeyBlueprint(KeyCode.Keypad6, "<Keyboard>/numpad6", '6', '6', "6", 2, 3),
            
            // Row 4
            new KeyBlueprint(KeyCode.Keypad1, "<Keyboard>/numpad1", '1', '1', "1", 0, 4),
            new KeyBlueprint(KeyCode.Keypad2, "<Keyboard>/numpad2", '2', '2', "2", 1, 4),
            new KeyBlueprint(KeyCode.Keypad3, "<Keyboard>/numpad3", '3', '3', "3", 2, 4),
            new KeyBlueprint(KeyCode.KeypadEnter, "<Keyboard>/numpadEnter", '\n', '\n', "Enter", 3, 4, 1, 2, true), // Spans 2 rows
            
            // Row 5
            new KeyBlueprint(KeyCode.Keypad0, "<Keyboard>/numpad0", '0', '0', "0", 0, 5, 2, 1),
            new KeyBlueprint(KeyCode.KeypadPeriod, "<Keyboard>/numpadPeriod", '.', '.', ".", 2, 5),
        };

        /// <summary>
        /// Filled once during static initialization, in the order main, navigation, numpad. The
        /// floats 0, 15.5 and 19 match the block starts in key units, and with block widths 15, 3
        /// and 4 they give the half-unit gaps and the 23-unit total. readonly only stops the field
        /// from being reassigned; the array's elements can still be replaced. Every reader shares
        /// this one instance, so a change made through it is seen by all other readers.
        /// </summary>
        public static readonly KeyBlock[] Blocks = new KeyBlock[]
        {
            new KeyBlock("MainBlock", 0f, MainKeys()),
            new KeyBlock("NavBlock", 15.5f, NavKeys()),
            new KeyBlock("NumpadBlock", 19f, NumpadKeys())
        };
    }
}
