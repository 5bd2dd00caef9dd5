/*
 * Holds one snapshot of the keyboard as plain fields that callers set key by key, and answers
 * per-key queries by mapping a Keys value to its field with a switch. IsKeyPressed and
 * IsKeyReleased both go through GetKeyState, which returns a copy of the field's value and throws
 * for any key it has no case for. Because the type is a struct, each copy carries its own states:
 * writing to a copy, such as one returned by a property, leaves the source unchanged.
 */
using System;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the keyboard: one public <see cref="ButtonState"/> field per <see cref="Keys"/>
    /// member, with the same name. Fields rather than properties, so the state can be changed in
    /// place and set by field name.
    /// </summary>
    public struct KeyboardState
    {
        /// <summary>
        /// Whether a keyboard is connected.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// A field, a Keys member and a GetKeyState case go together: a field with no case can be
        /// set but never queried, and a Keys member with no case makes both queries throw. In a
        /// default KeyboardState, IsConnected is false and every key holds ButtonState's zero
        /// value.
        /// </summary>
        public ButtonState Escape;
        public ButtonState Number1;
        public ButtonState Number2;
        public ButtonState Number3;
        public ButtonState Number4;
        public ButtonState Number5;
        public ButtonState Number6;
        public ButtonState Number7;
        public ButtonState Number8;
        public ButtonState Number9;
        /// <summary>
        /// Number0 follows Number9 here and in the switch; the switch picks fields by name, so the
        /// order of the fields has no effect on lookups.
        /// </summary>
        public ButtonState Number0;
        public ButtonState Back;
        public ButtonState Tab;
        /// <summary>
        /// Letters follow the keyboard rows (Q to P, A to L, Z to M), not the alphabet, and each
        /// has its own case.
        /// </summary>
        public ButtonState Q;
        public ButtonState W;
        public ButtonState E;
        public ButtonState R;
        public ButtonState T;
        public ButtonState Y;
        public ButtonState U;
        public ButtonState I;
        public ButtonState O;
        public ButtonState P;
        public ButtonState Enter;
        public ButtonState LeftControl;
        public ButtonState A;
        public ButtonState S;
        public ButtonState D;
        public ButtonState F;
        public ButtonState G;
        public ButtonState H;
        public ButtonState J;
        public ButtonState K;
        public ButtonState L;
        public ButtonState Semicolon;
        public ButtonState Apostrophe;
        public ButtonState Grave;
        public ButtonState LeftShift;
        public ButtonState BackSlash;
        public ButtonState Z;
        public ButtonState X;
        public ButtonState C;
        public ButtonState V;
        public ButtonState B;
        public ButtonState N;
        public ButtonState M;
        public ButtonState Comma;
        public ButtonState Period;
        public ButtonState Slash;
        public ButtonState RightShift;
        public ButtonState Multiply;
        public ButtonState LeftAlt;
        public ButtonState Space;
        /// <summary>
        /// CapitalLock, like NumberKeyLock and Scroll below, is stored only as a pressed or
        /// released key; the struct keeps no separate record of whether a lock is on.
        /// </summary>
        public ButtonState CapitalLock;
        /// <summary>
        /// F1 to F10 are declared here and F11 to F15 after the number pad; each has its own field
        /// and case.
        /// </summary>
        public ButtonState F1;
        public ButtonState F2;
        public ButtonState F3;
        public ButtonState F4;
        public ButtonState F5;
        public ButtonState F6;
        public ButtonState F7;
        public ButtonState F8;
        public ButtonState F9;
        public ButtonState F10;
        public ButtonState NumberKeyLock;
        public ButtonState Scroll;
        /// <summary>
        /// Number-pad fields come in rows of 7-8-9, 4-5-6 and 1-2-3, then 0, with Subtract and Add
        /// between the rows. Where a key sits in this list doesn't change what GetKeyState returns
        /// for it.
        /// </summary>
        public ButtonState NumberPad7;
        public ButtonState NumberPad8;
        public ButtonState NumberPad9;
        public ButtonState Subtract;
        public ButtonState NumberPad4;
        public ButtonState NumberPad5;
        public ButtonState NumberPad6;
        public ButtonState Add;
        public ButtonState NumberPad1;
        public ButtonState NumberPad2;
        public ButtonState NumberPad3;
        public ButtonState NumberPad0;
        public ButtonState Decimal;
        public ButtonState F11;
        public ButtonState F12;
        public ButtonState F13;
        public ButtonState F14;
        public ButtonState F15;
        public ButtonState Kana;
        public ButtonState Convert;
        public ButtonState NonConvert;
        public ButtonState Underline;
        public ButtonState Kanji;
        public ButtonState Stop;
        public ButtonState Execute;
        /// <summary>
        /// The right-hand modifiers are separate fields from LeftControl, LeftShift and LeftAlt, so
        /// a query for one side never reads the other.
        /// </summary>
        public ButtonState RightControl;
        public ButtonState Divide;
        public ButtonState Print;
        public ButtonState RightAlt;
        public ButtonState Pause;
        /// <summary>
        /// Keys.Up reads only the Up field and never NumberPad8, and likewise for the other
        /// navigation keys; each key maps to exactly one field.
        /// </summary>
        public ButtonState Home;
        public ButtonState Up;
        public ButtonState PageUp;
        public ButtonState Left;
        public ButtonState Right;
        public ButtonState End;
        public ButtonState Down;
        public ButtonState PageDown;
        public ButtonState Insert;
        public ButtonState Delete;
        public ButtonState LeftWindows;
        public ButtonState RightWindows;
        public ButtonState Application;
        public ButtonState Sleep;
        public ButtonState Cancel;

        /// <summary>
        /// Determines whether the specified key is pressed.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the key is pressed; otherwise, <c>false</c>.</returns>
        public bool IsKeyPressed(Keys key)
        {
            // Compares the field with Pressed for equality. IsKeyReleased reads the same field, so
            // the two never both return true for one key. Both throw for a key GetKeyState doesn't
            // know.
            return this.GetKeyState(key) == ButtonState.Pressed;
        }

        /// <summary>
        /// Determines whether the specified key is released.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the key is released; otherwise, <c>false</c>.</returns>
        public bool IsKeyReleased(Keys key)
        {
            // Only an exact match with Released gives true; a key with no case throws
            // ArgumentOutOfRangeException rather than returning false.
            return this.GetKeyState(key) == ButtonState.Released;
        }

        /// <summary>
        /// Gets the field that holds the state of a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The state of the key.</returns>
        private ButtonState GetKeyState(Keys key)
        {
            // Each case returns a copy of its field, so changing the returned value doesn't change
            // the state. The mapping is written out by hand and must list each key once.
            switch (key)
            {
                // Example: Keys.Escape returns the Escape field, so with Escape set to Pressed,
                // IsKeyPressed(Keys.Escape) is true and IsKeyReleased(Keys.Escape) is false.
                case Keys.Escape: return this.Escape;
                case Keys.Number1: return this.Number1;
                case Keys.Number2: return this.Number2;
                case Keys.Number3: return this.Number3;
                case Keys.Number4: return this.Number4;
                case Keys.Number5: return this.Number5;
                case Keys.Number6: return this.Number6;
                case Keys.Number7: return this.Number7;
                case Keys.Number8: return this.Number8;
                case Keys.Number9: return this.Number9;
                case Keys.Number0: return this.Number0;
                case Keys.Back: return this.Back;
                case Keys.Tab: return this.Tab;
                case Keys.Q: return this.Q;
                case Keys.W: return this.W;
                case Keys.E: return this.E;
                case Keys.R: return this.R;
                case Keys.T: return this.T;
                case Keys.Y: return this.Y;
                case Keys.U: return this.U;
                case Keys.I: return this.I;
                case Keys.O: return this.O;
                case Keys.P: return this.P;
                case Keys.Enter: return this.Enter;
                case Keys.LeftControl: return this.LeftControl;
                case Keys.A: return this.A;
                case Keys.S: return this.S;
                case Keys.D: return this.D;
                case Keys.F: return this.F;
                case Keys.G: return this.G;
                case Keys.H: return this.H;
                case Keys.J: return this.J;
                case Keys.K: return this.K;
                case Keys.L: return this.L;
                case Keys.Semicolon: return this.Semicolon;
                case Keys.Apostrophe: return this.Apostrophe;
                case Keys.Grave: return this.Grave;
                case Keys.LeftShift: return this.LeftShift;
                case Keys.BackSlash: return this.BackSlash;
                case Keys.Z: return this.Z;
                case Keys.X: return this.X;
                case Keys.C: return this.C;
                case Keys.V: return this.V;
                case Keys.B: return this.B;
                case Keys.N: return this.N;
                case Keys.M: return this.M;
                case Keys.Comma: return this.Comma;
                case Keys.Period: return this.Period;
                case Keys.Slash: return this.Slash;
                case Keys.RightShift: return this.RightShift;
                case Keys.Multiply: return this.Multiply;
                case Keys.LeftAlt: return this.LeftAlt;
                case Keys.Space: return this.Space;
                case Keys.CapitalLock: return this.CapitalLock;
                case Keys.F1: return this.F1;
                case Keys.F2: return this.F2;
                case Keys.F3: return this.F3;
                case Keys.F4: return this.F4;
                case Keys.F5: return this.F5;
                case Keys.F6: return this.F6;
                case Keys.F7: return this.F7;
                case Keys.F8: return this.F8;
                case Keys.F9: return this.F9;
                case Keys.F10: return this.F10;
                case Keys.NumberKeyLock: return this.NumberKeyLock;
                case Keys.Scroll: return this.Scroll;
                case Keys.NumberPad7: return this.NumberPad7;
                case Keys.NumberPad8: return this.NumberPad8;
                case Keys.NumberPad9: return this.NumberPad9;
                case Keys.Subtract: return this.Subtract;
                case Keys.NumberPad4: return this.NumberPad4;
                case Keys.NumberPad5: return this.NumberPad5;
                case Keys.NumberPad6: return this.NumberPad6;
                case Keys.Add: return this.Add;
                case Keys.NumberPad1: return this.NumberPad1;
                case Keys.NumberPad2: return this.NumberPad2;
                case Keys.NumberPad3: return this.NumberPad3;
                case Keys.NumberPad0: return this.NumberPad0;
                case Keys.Decimal: return this.Decimal;
                case Keys.F11: return this.F11;
                case Keys.F12: return this.F12;
                case Keys.F13: return this.F13;
                case Keys.F14: return this.F14;
                case Keys.F15: return this.F15;
                case Keys.Kana: return this.Kana;
                case Keys.Convert: return this.Convert;
                case Keys.NonConvert: return this.NonConvert;
                case Keys.Underline: return this.Underline;
                case Keys.Kanji: return this.Kanji;
                case Keys.Stop: return this.Stop;
                case Keys.Execute: return this.Execute;
                case Keys.RightControl: return this.RightControl;
                case Keys.Divide: return this.Divide;
                case Keys.Print: return this.Print;
                case Keys.RightAlt: return this.RightAlt;
                case Keys.Pause: return this.Pause;
                case Keys.Home: return this.Home;
                case Keys.Up: return this.Up;
                case Keys.PageUp: return this.PageUp;
                case Keys.Left: return this.Left;
                case Keys.Right: return this.Right;
                case Keys.End: return this.End;
                case Keys.Down: return this.Down;
                case Keys.PageDown: return this.PageDown;
                case Keys.Insert: return this.Insert;
                case Keys.Delete: return this.Delete;
                case Keys.LeftWindows: return this.LeftWindows;
                case Keys.RightWindows: return this.RightWindows;
                case Keys.Application: return this.Application;
                case Keys.Sleep: return this.Sleep;
                case Keys.Cancel: return this.Cancel;
                // Reached by any Keys value without a case, such as an integer cast to Keys that
                // names no member; the exception names the parameter key.
                default:
                    throw new ArgumentOutOfRangeException("key");
            }
        }
    }
}
