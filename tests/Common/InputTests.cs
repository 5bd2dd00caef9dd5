/*
 * Checks that every Keys value has a KeyboardState field of the same name, and that pressing it by
 * reflection reads back through IsKeyPressed and for no other key. Also checks the ButtonState
 * names and the Release alias. Finally, checks that a copied TouchPanelState keeps its earlier
 * touches while the original moves on.
 */
using System;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Input;
using Xunit;

namespace WaveEngine.Tests.Common
{
    /// <summary>
    /// The input states as the test client records and replays them: keys are set by field name
    /// on a boxed KeyboardState and read back through IsKeyPressed; button states travel as their
    /// names.
    /// </summary>
    public class InputTests
    {
        [Fact]
        public void EveryKeyIsReplayedThroughTheFieldOfItsName()
        {
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
            {
                // The state is boxed first because FieldInfo.SetValue on an unboxed struct would
                // change a copy and leave the state as it was.
                object boxed = new KeyboardState();
                // First throws if a key has no field of its name.
                FieldInfo field = typeof(KeyboardState).GetFields().First(f => f.Name == key.ToString());
                field.SetValue(boxed, ButtonState.Pressed);
                var state = (KeyboardState)boxed;

                Assert.True(state.IsKeyPressed(key), key.ToString());
                // Exactly one key must read as pressed, which shows no two keys share a field.
                Assert.Equal(1, Enum.GetValues(typeof(Keys)).Cast<Keys>().Count(k => state.IsKeyPressed(k)));
            }
        }

        [Fact]
        public void ButtonStatesKeepTheirNamesAndOlderAliases()
        {
            Assert.Equal("Pressed", ButtonState.Pressed.ToString());
            Assert.Equal("Released", ButtonState.Released.ToString());
            Assert.Equal(ButtonState.Released, ButtonState.Release);
            Assert.Equal(ButtonState.Released, new KeyboardState().Escape);
        }

        [Fact]
        public void TouchPanelCopyKeepsThePreviousFrame()
        {
            var state = new TouchPanelState();
            state.AddTouchLocation(0, 10, 20);
            // The assignment gives last its own copy, so touches added after it do not appear
            // there.
            TouchPanelState last = state;

            state.AddTouchLocation(0, 30, 40);
            state.AddTouchLocation(1, 5, 5);
            Assert.Equal(1, last.Count);
            Assert.Equal(TouchLocationState.Pressed, last.Single().State);
            Assert.Equal(TouchLocationState.Moved, state.First(t => t.Id == 0).State);
            Assert.False(last.Contains(1));

            // Removal only marks the touch as Release; it is Update that drops it.
            state.RemoveTouchLocation(0);
            Assert.Equal(TouchLocationState.Release, state.First(t => t.Id == 0).State);
            state.Update();
            Assert.False(state.Contains(0));
            Assert.True(state.Contains(1));
        }
    }
}
