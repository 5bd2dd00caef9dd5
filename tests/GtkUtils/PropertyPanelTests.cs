/*
 * Tests a PropertyPanel over objects wrapped in SimpleObjectVM. An edit in a row's widget must
 * write the wrapped property and raise both the property's ValueChanged and the panel's
 * PropertyChanged. The panel must also apply converters and type limits, and recover from an
 * instance whose rows throw while they are built. The constructor starts the environment and puts
 * a new panel in a window for each test, and Dispose destroys the window. Sample supplies one
 * property per kind of row, each with a known starting value; Failing throws from its
 * show-condition method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;
using WaveEngine.Tests.GtkControls;
using Xunit;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;
using Color = WaveEngine.Common.Graphics.Color;

namespace WaveEngine.Tests.GtkUtils
{
    /// <summary>
    /// The property panel over an object, as the settings dialog and the profile list show one:
    /// a row a property, whose widget writes the object through its view model.
    /// </summary>
    [Collection("Gtk")]
    public class PropertyPanelTests : IDisposable
    {
        private readonly Window window = new Window("panel");
        private readonly PropertyPanel panel;

        public PropertyPanelTests()
        {
            Start();
            this.panel = new PropertyPanel();
            // The window is shown only where a test calls ShowAll; the other tests find rows in a
            // panel that is not shown.
            this.window.Add(this.panel);
        }

        public void Dispose() => this.window.Destroy();

        [Fact]
        public void EachWidgetWritesItsPropertyAndTheChangeIsRaised()
        {
            var sample = new Sample();
            var container = new SimpleObjectVM(sample, null);
            var changedProperties = new List<string>();
            var raisedByPanel = new List<string>();
            foreach (var property in container.Properties.Values)
            {
                // The handlers are attached before the instance is set, so changes from every
                // widget are caught.
                property.ValueChanged += (s, p) => changedProperties.Add(p.Name);
            }

            this.panel.PropertyChanged += (s, e) => raisedByPanel.Add(e.Property.Name);
            this.panel.CurrentInstance = container;
            this.window.ShowAll();

            ((Entry)Row(this.panel, "Name").Single()).Text = "crate";
            Row(this.panel, "Count").OfType<SpinButton>().Single().Value = 7;
            Row(this.panel, "Visible").OfType<CheckButton>().Single().Active = false;
            Choose(Row(this.panel, "Platform").OfType<ComboBox>().Single(), "Linux");
            // ElementAt(1) is the Y spin button of Position, so (1, 2, 3) becomes (1, 5, 3) with X
            // and Z unchanged.
            Row(this.panel, "Position").OfType<SpinButton>().ElementAt(1).Value = 5;
            var colorButton = Row(this.panel, "Tint").OfType<ColorButton>().Single();
            colorButton.Color = new Gdk.Color(0, 0, 255);
            // Setting Color in code does not raise color-set, which is what the row listens for,
            // so the signal is emitted by hand. The blue Gdk color is written back as Color(0, 0,
            // 255, 255), with full alpha.
            GLib.Signal.Emit(colorButton, "color-set");

            Assert.Equal("crate", sample.Name);
            Assert.Equal(7, sample.Count);
            Assert.False(sample.Visible);
            Assert.Equal(PlatformType.Linux, sample.Platform);
            Assert.Equal(new Vector3(1, 5, 3), sample.Position);
            Assert.Equal(new Color(0, 0, 255, 255), sample.Tint);
            var all = new[] { "Count", "Name", "Platform", "Position", "Tint", "Visible" };
            // One edit may raise its event more than once, so names are made distinct and sorted
            // before they are compared.
            Assert.Equal(all, changedProperties.Distinct().OrderBy(n => n));
            Assert.Equal(all, raisedByPanel.Distinct().OrderBy(n => n));
        }

        [Fact]
        public void AnAngleShownInDegreesIsWrittenBackInRadiansKeepingTheOtherAxes()
        {
            var sample = new Sample();
            this.panel.CurrentInstance = new SimpleObjectVM(sample, null);
            var spins = Row(this.panel, "Rotation").OfType<SpinButton>().ToList();
            // Rotation.X holds π/2 radians, which the converter shows as 90 degrees.
            Assert.Equal(90, spins[0].Value, 3);

            // 45 degrees in the Y spin button is written back as π/4 radians, while X stays π/2
            // and Z stays 0.
            spins[1].Value = 45;

            Assert.Equal(MathHelper.PiOver2, sample.Rotation.X, 4);
            Assert.Equal(MathHelper.PiOver4, sample.Rotation.Y, 4);
            Assert.Equal(0, sample.Rotation.Z, 4);
        }

        [Fact]
        public void ANumberTypedPastTheLimitsOfItsTypeIsClampedToThem()
        {
            var sample = new Sample();
            this.panel.CurrentInstance = new SimpleObjectVM(sample, null);
            var spin = Row(this.panel, "Level").OfType<SpinButton>().Single();

            // 300 is past the byte limit of 255. Update commits the text, and the stored Level is
            // clamped to 255.
            spin.Text = "300";
            spin.Update();

            Assert.Equal(255, sample.Level);
        }

        [Fact]
        public void AnInstanceWhoseRowsFailToBuildLeavesTheNextOneShown()
        {
            // Building the Count row calls Shown, which throws, so setting this instance fails.
            Assert.ThrowsAny<Exception>(() => this.panel.CurrentInstance = new SimpleObjectVM(new Failing(), null));

            this.panel.CurrentInstance = new SimpleObjectVM(new Sample(), null);

            // The next instance is built in full: its Name row shows Sample's default "box".
            Assert.Equal("box", ((Entry)Row(this.panel, "Name").Single()).Text);
        }

        public class Failing
        {
            /// <summary>
            /// ShowConditionFunction names the method the panel calls to decide whether the row is
            /// shown.
            /// </summary>
            [RenderProperty(ShowConditionFunction = nameof(Shown))]
            public int Count { get; set; }

            public bool Shown() => throw new InvalidOperationException();
        }

        public class Sample
        {
            public string Name { get; set; } = "box";

            public int Count { get; set; } = 3;

            public byte Level { get; set; } = 10;

            public bool Visible { get; set; } = true;

            public PlatformType Platform { get; set; } = PlatformType.Windows;

            public Vector3 Position { get; set; } = new Vector3(1, 2, 3);

            public Color Tint { get; set; } = Color.Red;

            /// <summary>
            /// The converter lets the panel show degrees while the property holds radians.
            /// </summary>
            [RenderProperty(typeof(Vector3RadianToDegreeConverter))]
            public Vector3 Rotation { get; set; } = new Vector3(MathHelper.PiOver2, 0, 0);
        }
    }
}
