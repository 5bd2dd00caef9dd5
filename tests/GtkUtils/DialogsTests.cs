/*
 * Tests that build the editor's settings, profile and selector dialogs, answer them as a user
 * would, and then check what the dialogs return or write. Each test runs under the "Gtk"
 * collection fixture, which initializes GTK once, after Start has set up the editor services and
 * any missing placeholder images. Dialogs are driven through WhenShown, which schedules a GLib
 * timeout that acts on the visible dialog while Run, or a click that runs one, spins its own main
 * loop. An exception in that action closes the dialog and is raised again by Rethrow. Each test
 * therefore registers the action first, then triggers the run, then calls Rethrow, then asserts.
 * Shared editor state is reset or unregistered in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;
using WaveEditor.GTKUtils;
using WaveEditor.GTKUtils.Dialogs;
using WaveEngine.Common;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Models.Settings.Categories;
using WaveEngine.Tests.GtkControls;
using Xunit;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.GtkUtils
{
    /// <summary>
    /// The settings, profile and selector dialogs, run as their callers run them and answered as a
    /// user answers them.
    /// </summary>
    [Collection("Gtk")]
    public class DialogsTests
    {
        public DialogsTests()
        {
            // xUnit builds a new instance for every test, so the services and images are set up
            // before each one.
            Start();
        }

        [Fact]
        public void TheSettingsDialogListsTheEditorsCategoriesAndKeepsAnEditOnOk()
        {
            var preferences = WaveEditorServices.ConfigurationService.Preferences;
            // The General category object is kept so the test can check that OK leaves this same
            // instance in the dialog's settings, and so it can be reset afterwards.
            var general = (GeneralDataModel)preferences["General"];
            var dialog = new SettingsDialog("Preferences", new InformationModel { Categories = preferences });
            try
            {
                // The dialog's only TreeView lists one row per category, with the name in column
                // 0, in the same order as the preferences' keys.
                var categories = (ListStore)Descendants(dialog).OfType<TreeView>().Single().Model;
                Assert.Equal(preferences.Keys, categories.Cast<object[]>().Select(row => (string)row[0]));

                // The first category is shown; the digits are limited to 2..6 by the attribute.
                var digits = Row(dialog, "DecimalDigits").OfType<SpinButton>().Single();
                // Update commits the typed text as the spin button's value at once, so the
                // attribute's limit applies before OK is clicked.
                digits.Text = "9";
                digits.Update();
                Row(dialog, "StartPageAtStartup").OfType<CheckButton>().Single().Active = false;
                // Run blocks in its own main loop until there is a response, so the OK click must
                // be scheduled before Run is called; the timeout fires inside that loop.
                WhenShown<SettingsDialog>(d => DialogButton(d, "gtk-ok").Click());

                Assert.Equal((int)ResponseType.Ok, dialog.Run());
                // Any assertion or exception from the scheduled action surfaces here and fails
                // this test.
                Rethrow();
                Assert.Same(general, dialog.Settings.Categories["General"]);
                // Reading through the configuration service shows the edit reached the stored
                // preferences: the typed 9 was clamped to 6.
                Assert.Equal(6, WaveEditorServices.ConfigurationService.GetPreferenceProperty("DecimalDigits"));
                Assert.False(general.StartPageAtStartup);
            }
            finally
            {
                // Preferences are shared across tests, so the values 2 and true are written back
                // even when an assertion above fails.
                general.DecimalDigits = 2;
                general.StartPageAtStartup = true;
                dialog.Destroy();
            }
        }

        [Fact]
        public void TheGameSettingsDefaultLayersCannotBeRemovedButALayerMadeFromATemplateCan()
        {
            var settings = new GameSettings();
            // A new GameSettings is used, so nothing shared needs restoring afterwards.
            var dialog = new SettingsDialog("Game settings", settings);
            try
            {
                var categories = Descendants(dialog).OfType<TreeView>().First();
                // Path "1" is the second category row; the layer list and the remove button are
                // looked up only after it is selected.
                categories.Selection.SelectPath(new TreePath("1"));
                var layers = Descendants(dialog).OfType<TreeView>().Single(t => t.Name == "listView");
                var remove = Descendants(dialog).OfType<Button>().Single(b => b.Name == "removeButton");

                // The six default layers are locked; the templates the add button offers are not.
                layers.Selection.SelectPath(new TreePath("0"));
                // With a default layer selected, the remove button stays insensitive.
                Assert.False(remove.Sensitive);
                Assert.All(((RenderLayerData)settings.Categories[GameSettings.RenderLayersKey]).GetAvailableLayers(), l => Assert.True(l.CanDelete));
            }
            finally
            {
                dialog.Destroy();
            }
        }

        [Fact]
        public void AProfileOfTheChosenPlatformIsAddedAndATakenNameIsRefused()
        {
            // The list starts with one Windows profile, whose name "Windows" is the taken name
            // used in the second round.
            var profileList = new ProfileListWidget(new List<ProfileModel> { DefaultPlatformProfile.GetPlatformProfile(PlatformType.Windows, "DirectX") });
            var added = new List<ProfileModel>();
            var prompts = new List<UserPromptMessage>();
            profileList.profileAdded += (s, profile) => added.Add(profile);
            // Prompts are collected so the refused name can be checked to raise exactly one error.
            // Registering under this test object lets the finally block unregister it.
            WaveEditorServices.MessengerService.Register<UserPromptMessage>(this, prompts.Add);
            var addButton = Descendants(profileList).OfType<Button>().Single(b => b.Name == "addButton");
            try
            {
                // Clicking the add button runs a ProfileDialog in a modal loop, so the action is
                // registered before the click.
                WhenShown<ProfileDialog>(d =>
                {
                    var combos = Descendants(d).OfType<ComboBox>().ToList();
                    // combos[0] is the platform combo. Choosing Linux is expected to fill in the
                    // name "LinuxProfile" and select "Default" in the launcher combo, combos[1].
                    Choose(combos[0], "Linux");
                    Assert.Equal("LinuxProfile", Descendants(d).OfType<Entry>().Single().Text);
                    Assert.Equal("Default", combos[1].ActiveText);
                    DialogButton(d, "gtk-ok").Click();
                });
                addButton.Click();
                Rethrow();

                // Single also checks that profileAdded fired exactly once.
                var linux = added.Single();
                Assert.Equal(new[] { "Windows", "LinuxProfile" }, profileList.Profiles.Select(p => p.Name));
                Assert.Equal(PlatformType.Linux, linux.Platform);
                Assert.Equal("Default", linux.LauncherType);

                WhenShown<ProfileDialog>(d =>
                {
                    var name = Descendants(d).OfType<Entry>().Single();
                    // A name that is only whitespace must leave OK insensitive.
                    name.Text = " ";
                    Assert.False(DialogButton(d, "gtk-ok").Sensitive);
                    Choose(Descendants(d).OfType<ComboBox>().First(), "Windows");
                    // "Windows" is already taken, so OK is refused. No second profileAdded fires,
                    // the list stays at two profiles, and one error prompt is sent.
                    name.Text = "Windows";
                    DialogButton(d, "gtk-ok").Click();
                });
                addButton.Click();
                Rethrow();

                Assert.Single(added);
                Assert.Equal(2, profileList.Profiles.Count);
                Assert.Equal(UserPromptMessage.MessageType.Error, prompts.Single().Type);
            }
            finally
            {
                WaveEditorServices.MessengerService.Unregister<UserPromptMessage>(this);
                profileList.Destroy();
            }
        }

        [Fact]
        public void TheSelectorReturnsTheChosenItemAndOffersNoOkWithoutItems()
        {
            // Types, as a list widget offers the types it can create.
            var dialog = new SelectorDialog(new List<object> { typeof(Transform2D), typeof(Transform3D), typeof(Sprite) }, "New component");
            // A selector with no items, used to check that there is no OK and no selection.
            var empty = new SelectorDialog(new List<object>());
            try
            {
                Assert.Equal("New component", dialog.Title);
                // Before it runs, the selector already has the first item selected.
                Assert.Equal(typeof(Transform2D), dialog.SelectedItem);
                WhenShown<SelectorDialog>(d =>
                {
                    // Path "2" is the third row, Sprite.
                    Descendants(d).OfType<TreeView>().Single().Selection.SelectPath(new TreePath("2"));
                    DialogButton(d, "gtk-ok").Click();
                });

                Assert.Equal((int)ResponseType.Ok, dialog.Run());
                Rethrow();
                Assert.Equal(typeof(Sprite), dialog.SelectedItem);
                Assert.False(DialogButton(empty, "gtk-ok").Sensitive);
                Assert.Null(empty.SelectedItem);
            }
            finally
            {
                dialog.Destroy();
                empty.Destroy();
            }
        }
    }
}
