/*
 * Shows the properties of one IPropertyContainer as rows of GTK editors and writes user edits back
 * to it. Assigning CurrentInstance or Mask, or a matching refresh message, runs RefreshPanel: it
 * clears all rows, subscribes to messenger messages, splits visible writable properties into three
 * position groups and builds each row through AddPropertyWithAttribute or AddProperty. Every input
 * widget is recorded in propertyMaps with an ObjectInfo, and change handlers use that record to
 * build the new value, write it, raise PropertyChanged and rebuild for tagged rows. Transform
 * messages copy transform values into the bound spins on the GTK thread with notifications paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Gdk;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Services;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTK.Controls;
using WaveEditor.GTKUtils.Dialogs;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Curves;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Shared.Graphics;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Helpers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Entities;
using Color = WaveEngine.Common.Graphics.Color;

namespace WaveEditor.GTKUtils.Widgets
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class PropertyPanel : Gtk.Bin
    {
        /// <summary>
        /// Width in pixels requested for every value editor, so labels and inputs line up in one
        /// column across rows.
        /// </summary>
        private const int defaultWidgetValueWidth = 150;
        /// <summary>
        /// Height in pixels requested for labels, spins and combos in ordinary rows. Asset and
        /// entity rows give their label 58 instead, so the thumbnail buttons next to them have
        /// room; the timeline, list and text box rows set their own sizes.
        /// </summary>
        private const int defaultWidgetHeight = 23;
        /// <summary>
        /// Re-entrancy guard. Refreshing destroys and rebuilds every widget, and handlers fired
        /// during the rebuild can call RefreshPanel again; while this is set, those nested calls
        /// return at once.
        /// </summary>
        private bool isRefreshing = false;
        /// <summary>
        /// Name comparer created once by the static constructor and shared by every panel in the
        /// process, since it is a static field rather than one per instance.
        /// </summary>
        private static PropertyVM.PropertyNameCompare comparator;
        /// <summary>
        /// Per-widget binding record kept in propertyMaps: which container and property a widget
        /// edits, plus the converter and tag used when it writes back. The extra field carries a
        /// small marker, such as a numeric type name ("int", "float") or a component name ("X",
        /// "W", "Min"), that the shared change handlers use to tell which part of the value
        /// changed.
        /// </summary>
        private struct ObjectInfo
        {
            /// <summary>
            /// Container handed to the builder. UpdatePosition, UpdateRotation, UpdateScale and
            /// PivotEntity compare it by reference with currentInstance to find the spins of the
            /// shown object, so rows must be built with that same object.
            /// </summary>
            public object instance;
            /// <summary>
            /// Key into currentInstance.Properties. Handlers look the live PropertyVM up again by
            /// this name on each change instead of keeping a reference, so they always read the
            /// value the container holds at that moment.
            /// </summary>
            public string propertyName;
            /// <summary>
            /// Besides the type and axis markers, builders store other text here: BuildAssetPath
            /// keeps the OutputIndex as a string, RenderPropertyAsEntity keeps the ComponentsFilter
            /// array, and RenderPropertyAsSelector keeps the CollectionSource name. Builders that
            /// set nothing leave it null, so a handler that reads extra[0] relies on its own
            /// builder having filled it.
            /// </summary>
            public string[] extra;
            /// <summary>
            /// Converter made from the attribute's ConverterType, or null. Builders use its Convert
            /// to show a value, and UpdateProperty uses its ConvertBack to turn the shown value
            /// back into the stored one.
            /// </summary>
            public WaveEngine.Common.Attributes.Converters.IConverter converter;
            /// <summary>
            /// Copy of the RenderProperty Tag for this row, 0 when the row owns no tag. A nonzero
            /// value makes UpdateProperty and several handlers rebuild the whole panel after a
            /// write, so rows attached to the tag show or hide again.
            /// </summary>
            public int tag;
        }

        /// <summary>
        /// Shared colours, set once in the static constructor. Red, green and blue paint the axis
        /// label boxes of the vector, viewport, depth and rectangle editors, and white is the text
        /// colour drawn on those boxes.
        /// </summary>
        static Gdk.Color white, gray, black, red, green, blue;

        /// <summary>
        /// Fallback thumbnails for asset and entity buttons, created once in the static constructor
        /// at 50x50. Sound, font, prefab and unknown assets always show these; models use the model
        /// icon only when no thumbnail is found.
        /// </summary>
        static Gdk.Pixbuf modelIcon, soundIcon, unknowIcon, fontIcon, prefabIcon;

        /// <summary>
        /// Bitmask of RenderProperty masks to hide. A property is skipped when every bit of its own
        /// nonzero mask is also set here; zero on either side hides nothing.
        /// </summary>
        private int mask;
        /// <summary>
        /// Cleared while the panel writes gizmo-driven values into its own spin buttons, so the
        /// ValueChanged handlers do not report those writes as user edits.
        /// </summary>
        private bool notifyChangesEnabled;
        /// <summary>
        /// Spins of the transform rows, filled the first time UpdatePosition, UpdateRotation,
        /// UpdateScale or PivotEntity finds them in propertyMaps. ClearPanel sets all nine back to
        /// null, so none of them ever points at a widget a rebuild has destroyed.
        /// </summary>
        private CustomSpinButton spinXPosition;
        private CustomSpinButton spinYPosition;
        private CustomSpinButton spinZPosition;
        private CustomSpinButton spinXRotation;
        private CustomSpinButton spinYRotation;
        private CustomSpinButton spinZRotation;
        private CustomSpinButton spinXScale;
        private CustomSpinButton spinYScale;
        private CustomSpinButton spinZScale;
        /// <summary>
        /// Object whose Properties dictionary the panel shows. Every handler fetches its PropertyVM
        /// from here by the name in ObjectInfo, so the rows are only consistent with it until the
        /// next assignment, which rebuilds them anyway.
        /// </summary>
        private IPropertyContainer currentInstance;
        /// <summary>
        /// Lower-case fragment used to limit rows by name. Only the one-argument constructor sets
        /// it; left null or empty, every visible and writable property gets a row.
        /// </summary>
        private string filterPropertyName;
        /// <summary>
        /// Maps every input widget to what it edits. ClearPanel empties it on each refresh, and
        /// handlers ignore senders that are no longer in it.
        /// </summary>
        private Dictionary<Widget, ObjectInfo> propertyMaps = new Dictionary<Widget, ObjectInfo>();

        /// <summary>
        /// Raised after an edit has been written, carrying the container, the PropertyVM and the
        /// old and new values. Handlers raise it only while notifyChangesEnabled is true, and
        /// nested list and object editors forward theirs through Cascade_PropertyChanged with their
        /// own sender kept.
        /// </summary>
        public event System.EventHandler<PropertyChangedHandler> PropertyChanged;

        /// <summary>
        /// Gets or sets the current instance.
        /// </summary>
        /// <value>The current instance.</value>
        public IPropertyContainer CurrentInstance
        {
            get
            {
                return this.currentInstance;
            }

            set
            {
                // Assigning rebuilds the panel at once, even when the same instance is assigned
                // again.
                this.currentInstance = value;
                this.RefreshPanel();
            }
        }

        /// <summary>
        /// Hide mask matched against each RenderProperty.Mask in AddProperties. The setter rebuilds
        /// only on a real change, so assigning the same mask twice costs nothing.
        /// </summary>
        public int Mask
        {
            get
            {
                return this.mask;
            }

            set
            {
                // Rebuilds only when the mask actually changes and an instance is shown.
                if (this.mask != value)
                {
                    this.mask = value;
                    if (this.currentInstance != null)
                    {
                        this.RefreshPanel();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of properties in the panel
        /// </summary>
        /// <value>The number of children.</value>
        public int NumProperties { get; private set; }
        /// <summary>
        /// Values of properties whose RenderProperty has a nonzero Tag, filled in render order
        /// during a refresh. Properties attached to that tag look their value up here to decide
        /// whether to show, so a tag owner must be added before the properties that depend on it.
        /// </summary>
        private Dictionary<int, object> tagDictionary = new Dictionary<int, object>();

        /// <summary>
        /// Decimal places shown by float spin buttons. It comes from the "DecimalDigits"
        /// preference; with no preference it is 2. It stays 0 when the configuration service is
        /// missing or the preference does not parse.
        /// </summary>
        private uint decimalDigits;

        /// <summary>
        /// Builds the shared colours and the 50x50 fallback asset icons once per process. The
        /// images are loaded from paths under the application base directory, and "black" follows
        /// the current text theme colour.
        /// </summary>
        static PropertyPanel()
        {
            // The 16-bit GTK colours are built from byte channels here, e.g. 255 for the brightest
            // level of a channel.
            white = new Gdk.Color(255, 255, 255);
            gray = new Gdk.Color(100, 100, 100);
            // The text theme colour is read once per process, because this is a static
            // constructor; the value chosen at startup is the one every panel keeps.
            black = ThemeHelper.TextColorTheme();
            red = new Gdk.Color(255, 0, 0);
            green = new Gdk.Color(0, 180, 0);
            blue = new Gdk.Color(0, 0, 255);

            white = new Gdk.Color(255, 255, 255);

            // Each path is resolved through FileUtils.GetResourcePath and made absolute against
            // the application base directory, then ScaleSimple returns a 50x50 bilinear copy, and
            // that scaled copy is what the field keeps.
            modelIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WaveEditor.Core.Helpers.FileUtils.GetResourcePath("Preview/model3d.png"))).ScaleSimple(50, 50, InterpType.Bilinear);
            soundIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WaveEditor.Core.Helpers.FileUtils.GetResourcePath("Preview/sound.png"))).ScaleSimple(50, 50, InterpType.Bilinear);
            unknowIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WaveEditor.Core.Helpers.FileUtils.GetResourcePath("Preview/unknown.png"))).ScaleSimple(50, 50, InterpType.Bilinear);
            fontIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WaveEditor.Core.Helpers.FileUtils.GetResourcePath("Preview/font.png"))).ScaleSimple(50, 50, InterpType.Bilinear);
            prefabIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WaveEditor.Core.Helpers.FileUtils.GetResourcePath("Preview/prefab.png"))).ScaleSimple(50, 50, InterpType.Bilinear);

            // Created once here, so all panels share a single comparer instance.
            comparator = new PropertyVM.PropertyNameCompare();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Build has run and decimalDigits is set
        /// before the filter is stored. No refresh happens here; the filter applies from the next
        /// RefreshPanel.
        /// </summary>
        public PropertyPanel(string filterPropertyName)
            : this()
        {
            this.filterPropertyName = filterPropertyName;
        }

        /// <summary>
        /// Builds the designer layout and reads the decimal-digit preference. No instance is shown
        /// until CurrentInstance is assigned.
        /// </summary>
        public PropertyPanel()
            : base()
        {
            // Build runs before anything else because every row is packed into panel, which must
            // exist before the first RefreshPanel.
            this.Build();
            // Notifications start on; only the gizmo-driven refresh methods turn them off for the
            // duration of their writes.
            notifyChangesEnabled = true;
            // The configuration service may be null, for example before the editor services are
            // set up; then the digits stay at the field default of 0.
            WaveEditor.Core.Services.ConfigurationService configurationService = WaveEditor.Core.WaveEditorServices.ConfigurationService;
            if (configurationService != null)
            {
                // The preference is converted to text and parsed as an unsigned number. Example:
                // "3" gives three decimal places, while "-1" or "abc" leave decimalDigits at 0
                // because TryParse writes 0 when it fails.
                var digitsObject = configurationService.GetPreferenceProperty("DecimalDigits");
                if (digitsObject != null)
                {
                    uint.TryParse(digitsObject.ToString(), out decimalDigits);
                }
                else
                {
                    // Two decimal places when the preference has never been stored, so a float
                    // like 0.125 shows as 0.13 until the user changes the setting.
                    decimalDigits = 2;
                }
            }
        }

        /// <summary>
        /// Subscribes this panel to the editor messenger. Transform messages are registered only
        /// when a Transform3D is selected, but the update handlers also handle Transform2D. The
        /// refresh message is registered for every instance. ClearPanel unregisters all of them
        /// first, so each refresh subscribes exactly once.
        /// </summary>
        private void RegisterMessages()
        {
            // The transform messages below are only useful when the shown object is a transform;
            // for other components only the refresh message at the end is registered.
            if (this.currentInstance.Instance is Transform3D)
            {
                // Every handler here only queues a refresh of existing spins on the GTK thread.
                // None of them rebuilds rows, so a gizmo drag does not destroy and recreate the
                // panel on each frame.
                WaveEditorServices.MessengerService.Register<MoveEntity3DMessage>(
                    this,
                    p =>
                    {
                        this.UpdatePosition();
                    },
                    true);

                // 2D and 3D move messages share UpdatePosition, which itself branches on the
                // transform type it finds on the instance.
                WaveEditorServices.MessengerService.Register<MoveEntity2DMessage>(
                    this,
                    p =>
                    {
                        this.UpdatePosition();
                    },
                    true);

                // Rotation messages of both dimensions lead to UpdateRotation, which shows the
                // angles in degrees.
                WaveEditorServices.MessengerService.Register<RotateEntity3DMessage>(
                    this,
                    p =>
                    {
                        this.UpdateRotation();
                    },
                    true);

                WaveEditorServices.MessengerService.Register<RotateEntity2DMessage>(
                    this,
                    p =>
                    {
                        this.UpdateRotation();
                    },
                    true);

                // Scale messages of both dimensions lead to UpdateScale, which copies LocalScale
                // into the X, Y and, for 3D, Z spins.
                WaveEditorServices.MessengerService.Register<ScaleEntity3DMessage>(
                    this,
                    p =>
                    {
                        this.UpdateScale();
                    },
                    true);

                WaveEditorServices.MessengerService.Register<ScaleEntity2DMessage>(
                    this,
                    p =>
                    {
                        this.UpdateScale();
                    },
                    true);

                // The Update*Message handlers reuse the same three refresh methods as the gizmo
                // messages, so changes from other editor parts and from gizmos keep the spins in
                // sync the same way.
                WaveEditorServices.MessengerService.Register<UpdatePositionMessage>(
                    this,
                    p =>
                    {
                        this.UpdatePosition();
                    },
                    true);

                WaveEditorServices.MessengerService.Register<UpdateRotationMessage>(
                    this,
                    p =>
                    {
                        this.UpdateRotation();
                    },
                    true);

                WaveEditorServices.MessengerService.Register<UpdateScaleMessage>(
                    this,
                    p =>
                    {
                        this.UpdateScale();
                    },
                    true);

                // The message object is passed along, although PivotEntity reads the Origin
                // straight from the transform and not from the message.
                WaveEditorServices.MessengerService.Register<PivotEntity2DMessage>(
                    this,
                    p => { this.PivotEntity(p); },
                    true);
            }

            // Registered for every container type, so any editor part can ask for a redraw;
            // RefreshInstanceEvent drops messages about objects other than the one shown.
            WaveEditorServices.MessengerService.Register<RefreshPropertyInstanceMessage>(
                this,
                p =>
                {
                    this.RefreshInstanceEvent(p.Instance);
                },
                true);
        }

        /// <summary>
        /// Runs only when the message names the instance shown now. The rebuild is posted to the
        /// GTK main loop because the message can arrive from another thread.
        /// </summary>
        private void RefreshInstanceEvent(object instance)
        {
            // Ensure property change comes from the instance
            if (currentInstance == instance)
            {
                // Invoke queues the lambda on the main loop, so the rebuild runs after the current
                // call returns, and the widgets are destroyed and created on the GTK thread.
                Gtk.Application.Invoke((a, e) =>
                {
                    this.RefreshPanel();
                });
            }
        }

        /// <summary>
        /// Rebuilds every row from the current instance. Order matters: clear first, then
        /// subscribe, then add rows in three passes (RenderPosition.First, then default, then Last)
        /// so that tag owners placed early are known before the rows that depend on them. With a
        /// null instance or null property set, the panel is left empty.
        /// </summary>
        public void RefreshPanel()
        {
            // A nested call, for example from a handler fired while rows are being built, returns
            // without rebuilding; the outer call still finishes its own rebuild.
            if (this.isRefreshing)
            {
                return;
            }

            this.isRefreshing = true;
            try
            {
                // Clearing also unregisters all messages, so the RegisterMessages call below
                // leaves exactly one subscription per message type.
                this.ClearPanel();

                // With a null instance or no Properties the panel is left empty and unsubscribed,
                // since ClearPanel has already run.
                if (this.currentInstance == null || this.currentInstance.Properties == null)
                {
                    this.isRefreshing = false;
                    return;
                }

                this.RegisterMessages();

                // Reset only after the null check, so when the panel is left empty the count from
                // the previous refresh remains.
                this.NumProperties = 0;

                var attributedProperties = new List<PropertyVM>();
                var simpleProperties = new List<PropertyVM>();
                var lastProperties = new List<PropertyVM>();
                // The list follows the dictionary's enumeration order, and that order is kept
                // within each of the three groups built below.
                var properties = this.currentInstance.Properties.Values.ToList();
                for (int i = 0; i < properties.Count; i++)
                {
                    var property = properties[i];
                    // The filter is compared against the lower-cased property name but is not itself
                    // lower-cased, so a filter containing capitals never matches.
                    if (!string.IsNullOrEmpty(this.filterPropertyName) && !property.Name.ToLowerInvariant().Contains(this.filterPropertyName))
                    {
                        continue;
                    }

                    // Read-only and hidden properties are never shown. NumProperties counts what
                    // passes this test, before show conditions and masks hide more rows.
                    if (property.IsVisible && property.CanWrite)
                    {
                        RenderProperty renderPropertyAttribute = property.Attribute;
                        this.NumProperties++;
                        if (renderPropertyAttribute != null)
                        {
                            // Any position other than First and Last, including the attribute's
                            // default, goes to the middle group together with unattributed
                            // properties.
                            switch (renderPropertyAttribute.RenderPosition)
                            {
                                case RenderPosition.First:
                                    attributedProperties.Add(property);
                                    break;
                                case RenderPosition.Last:
                                    lastProperties.Add(property);
                                    break;
                                default:
                                    simpleProperties.Add(property);
                                    break;
                            }
                        }
                        else
                        {
                            simpleProperties.Add(property);
                        }
                    }
                }

                // The three calls run in this order, so every First row is placed, and its tag
                // recorded, before any default or Last row is built.
                AddProperties(attributedProperties);
                AddProperties(simpleProperties);
                AddProperties(lastProperties);

                // GTK creates new widgets hidden, so ShowAll is needed for the freshly packed rows
                // to appear.
                this.ShowAll();
            }
            finally
            {
                // Reset in finally so an exception while building rows does not leave the guard
                // set and block every later refresh.
                this.isRefreshing = false;
            }
        }

        /// <summary>
        /// Adds one group of properties in order. A property whose getter throws is logged and
        /// skipped, so one bad getter does not stop the rest of the panel from showing.
        /// </summary>
        private void AddProperties(List<PropertyVM> defaultProperties)
        {
            // Rows are added in list order; the tag table filled along the way is shared across
            // the three calls RefreshPanel makes.
            foreach (PropertyVM property in defaultProperties)
            {
                var renderPropertyAttribute = property.Attribute;
                object value;
                try
                {
                    // This is the value recorded for tags below; the row builders read Value again
                    // when they create the editor.
                    value = property.Value;
                }
                catch (Exception e)
                {
                    // Only the stack trace is written to the log, with the property name in the
                    // message, and the row is left out.
                    WaveEditorServices.LogService.TraceError($"Get property {property.Name} exception ", e.StackTrace);
                    continue;
                }

                if (renderPropertyAttribute != null)
                {
                    // ShowConditionFunction names a parameterless bool method declared directly on
                    // the instance's own type, not inherited. If the method is missing or has the
                    // wrong signature, the row is shown.
                    if (!string.IsNullOrEmpty(renderPropertyAttribute.ShowConditionFunction))
                    {
                        // Looked up by name on the runtime type of the live instance each time the
                        // panel is rebuilt.
                        var conditionMethod = this.currentInstance.Instance.GetType().GetTypeInfo().GetDeclaredMethod(renderPropertyAttribute.ShowConditionFunction);
                        if (conditionMethod != null && conditionMethod.ReturnType == typeof(bool) && conditionMethod.GetParameters().Length == 0)
                        {
                            // The method runs on the live instance at every rebuild, so a
                            // condition that reads another property is evaluated again whenever a
                            // tagged row triggers RefreshPanel.
                            if (!(bool)conditionMethod.Invoke(this.currentInstance.Instance, null))
                            {
                                continue;
                            }
                        }
                    }

                    if (this.mask != 0 && renderPropertyAttribute.Mask != 0)
                    {
                        // Hidden when the property's mask is fully covered by the panel mask.
                        // Example: property mask 0b0110 with panel mask 0b1110 is hidden; with
                        // panel mask 0b0100 it is shown.
                        if ((renderPropertyAttribute.Mask & this.mask) == renderPropertyAttribute.Mask)
                        {
                            continue;
                        }
                    }

                    // Record this value before any AttachToTag check below, so a property can both
                    // own a tag and depend on another one.
                    if (renderPropertyAttribute.Tag != 0)
                    {
                        // A later property with the same tag overwrites the value recorded by an
                        // earlier one.
                        this.tagDictionary[renderPropertyAttribute.Tag] = value;
                    }

                    bool showProperty = true;

                    // A row attached to a tag is shown only when the tag's recorded value has the
                    // same runtime type and the same ToString as AttachToValue. If the tag was
                    // never recorded (owner hidden or added later), the row is shown.
                    int attachTag = renderPropertyAttribute.AttatchToTag;
                    // Zero means the row is not attached to any tag and keeps showProperty true.
                    if (attachTag != 0)
                    {
                        var attachValue = renderPropertyAttribute.AttachToValue;
                        if (this.tagDictionary.ContainsKey(attachTag))
                        {
                            var tagValue = this.tagDictionary[attachTag];
                            // Example: AttachToValue of an enum member Mode.Sprite matches a
                            // recorded Mode.Sprite, but an int 1 does not match that member,
                            // because the runtime types differ even if the numbers agree.
                            showProperty = attachValue.GetType() == tagValue.GetType() && attachValue.ToString() == this.tagDictionary[attachTag].ToString();
                        }
                    }

                    if (showProperty)
                    {
                        // Attributed rows go through the attribute dispatcher, which may still
                        // fall back to the plain AddProperty with the attribute's label, tooltip,
                        // tag and converter.
                        this.AddPropertyWithAttribute(
                            renderPropertyAttribute,
                            property,
                            this.currentInstance);
                    }

                    // Attributed rows never reach the plain AddProperty call below, whether they
                    // were shown or hidden.
                    continue;
                }

                // Rows with no RenderProperty use their own name as the label and get no
                // converter, tag or tooltip.
                this.AddProperty(property, property.Name, this.currentInstance);
            }
        }

        /// <summary>
        /// Tears down every row and binding. propertyMaps and tagDictionary must be emptied
        /// together with the widgets, because handlers look up senders and tags there. The cached
        /// transform spin buttons are dropped so UpdatePosition and the others re-find them.
        /// </summary>
        public void ClearPanel()
        {
            // Unsubscribing here, before widgets go away, keeps transform messages from writing
            // into spins that are being destroyed.
            this.UnregisterMessages();

            // Panel
            foreach (Widget item in this.panel.Children)
            {
                // Each row is detached from panel before it is destroyed, so panel is empty once
                // the loop ends.
                this.panel.Remove(item);
                this.RecursiveRemoveWidget(item);
            }

            // Emptied after the widgets are destroyed; handlers that still fire later find no
            // binding and do nothing.
            this.propertyMaps.Clear();
            this.tagDictionary.Clear();

            //Position
            spinXPosition = spinYPosition = spinZPosition = null;

            //Rotation
            spinXRotation = spinYRotation = spinZRotation = null;

            //Scale
            spinXScale = spinYScale = spinZScale = null;
        }

        /// <summary>
        /// Removes and destroys children depth-first before destroying the widget itself.
        /// </summary>
        private void RecursiveRemoveWidget(Widget w)
        {
            // Containers are emptied first; any widget, container or not, is destroyed at the end.
            if (w is Container)
            {
                Container container = w as Container;

                foreach (Widget item in container.Children)
                {
                    // Each child is detached from its parent before recursing into it, so the
                    // destroy order runs from the leaves upward.
                    container.Remove(item);
                    this.RecursiveRemoveWidget(item);
                }
            }

            // Destroy runs after all children have been removed and destroyed.
            w.Destroy();
        }

        /// <summary>
        /// Fallback row for properties without a special RenderProperty. A label of 80 px and an
        /// editor picked from the value's CLR type. Unsupported types add nothing, and the row is
        /// not packed.
        /// </summary>
        private void AddProperty(PropertyVM property, string labelName, IPropertyContainer instance, IConverter converter = null, int tag = 0, string tooltip = "")
        {
            // Name, type and value are read before the check below, so the getter runs even for a
            // row that is then skipped.
            string propertyName = property.Name;
            Type propertyType = property.Type;
            object propertyValue = property.Value;
            if (string.IsNullOrEmpty(propertyName) || propertyType == null)
            {
                return;
            }

            // One horizontal row: the label is packed at the start and the editor is added by the
            // chosen builder.
            HBox hbox = new HBox();
            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            // An 80 px label next to the 150 px editor gives the row layout used by every builder
            // in this class.
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            hbox.PackStart(label);

            Type renderType = propertyType;
            // Cleared only by the unsupported-type branch; the row is packed only while it stays
            // true.
            var isRendered = true;
            // A null Nullable<T> shows a "New" button instead of an editor. Clicking it stores a
            // default T and rebuilds. A non-null Nullable<T> is edited as T.
            if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (propertyValue != null)
                {
                    // Unwrapped so that, for example, an int? holding 5 is edited with the int
                    // spin and written back as an int.
                    renderType = Nullable.GetUnderlyingType(propertyType);
                }
                else
                {
                    // The New button replaces the editor only while the Nullable value is null.
                    var button = new Gtk.Button("New");
                    button.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
                    hbox.PackStart(button);
                    ObjectInfo info = new ObjectInfo
                    {
                        instance = instance,
                        propertyName = propertyName,
                        converter = converter,
                        tag = tag,
                    };
                    // Bound like any editor so NewButton_Clicked can look up the property name.
                    propertyMaps.Add(button, info);
                    // Removing before adding keeps exactly one subscription; on a freshly created
                    // widget the removal finds nothing and has no effect. Every builder here uses
                    // the same pair.
                    button.Clicked -= this.NewButton_Clicked;
                    button.Clicked += this.NewButton_Clicked;
                    // Packed here because this branch returns before the common PackStart at the
                    // end of the method.
                    this.panel.PackStart(hbox, false, false, 2);
                    return;
                }
            }

            // Enums are tested first so an enum whose underlying type is int never reaches the
            // integer spin.
            if (renderType.IsEnum)
            {
                this.BuildEnum(propertyName, renderType, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(byte) ||
                     renderType == typeof(int) ||
                     renderType == typeof(long) ||
                     renderType == typeof(uint) ||
                     renderType == typeof(ulong))
            {
                // byte, int, long, uint and ulong share the integer builder; types such as short
                // or sbyte match no branch and get no row.
                this.BuildIntNumber(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(float) ||
                     renderType == typeof(double) ||
                     renderType == typeof(double))
            {
                // Float and double properties share one builder, which sets its range and the
                // value it writes back from the runtime type of the value.
                this.BuildDoubleNumber(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(bool))
            {
                // Booleans become a check button.
                this.BuildBoolean(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(Vector2))
            {
                // Passing null for the Vector2 attribute gives the ±9999 limits.
                this.BuildVector2Control(propertyName, propertyValue, hbox, instance, null, converter, tag);
            }
            else if (renderType == typeof(Vector3))
            {
                // Vector3 spins share one handler and keep their axis in extra.
                this.BuildVector3Control(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(Vector4))
            {
                this.BuildVector4Control(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(Quaternion))
            {
                // Quaternions get four raw component spins.
                this.BuildQuaternionControl(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(string) ||
                     renderType == typeof(string))
            {
                // Strings become a single-line entry that writes on every change.
                this.BuildString(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(char))
            {
                // Characters become a one-character entry.
                this.BuildChar(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(Color))
            {
                // Colours become a GTK colour button with alpha.
                this.BuildColor(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType.IsGenericType && renderType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                // The dictionary builder needs the PropertyDictionaryVM for its name and declared
                // type.
                this.BuildDictionary(property as PropertyDictionaryVM, hbox, instance, converter, tag);
            }
            else if (renderType.IsGenericType && renderType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Only the element type is passed on; a List<Color> property passes Color.
                var itemType = renderType.GetGenericArguments()[0];
                this.BuildList(propertyName, itemType, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(FloatCurve) ||
                     renderType == typeof(ColorCurve))
            {
                // ColorCurve gets the gradient editor; BuildCurve adds nothing for FloatCurve, so
                // such a row holds only its label.
                this.BuildCurve(propertyName, renderType, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(TimeSpan))
            {
                // TimeSpan values are edited as seconds.
                this.BuildTimeSpan(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(WaveEngine.Common.Graphics.Viewport))
            {
                // Viewports get four spins in two rows.
                this.BuildViewport(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(DepthRange))
            {
                // The depth range builder takes no converter.
                this.BuildDepthRange(propertyName, propertyValue, hbox, instance, tag);
            }
            else if (renderType == typeof(WaveEngine.Common.Math.Rectangle))
            {
                // Integer rectangles get four spins whose values are truncated on write.
                this.BuildRectangle(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else if (renderType == typeof(WaveEngine.Common.Math.RectangleF))
            {
                // Float rectangles get four spins written as floats.
                this.BuildRectangleF(propertyName, propertyValue, hbox, instance, converter, tag);
            }
            else
            {
                // No editor was chosen, so the label-only row is dropped.
                isRendered = false;
            }

            if (isRendered)
            {
                // The row is packed without expand or fill and with 2 px padding, the same spacing
                // the attribute renderers use.
                this.panel.PackStart(hbox, false, false, 2);
            }
        }

        /// <summary>
        /// Creates default(T) for the Nullable&lt;T&gt; property bound to this button, writes it,
        /// then rebuilds so the real editor replaces the button.
        /// </summary>
        private void NewButton_Clicked(object sender, EventArgs e)
        {
            // Only the New button created by AddProperty subscribes to this handler.
            var button = sender as Gtk.Button;
            ObjectInfo objectInfo = this.propertyMaps[button];
            // The declared type is read again from the container, so for an int? property this
            // creates a boxed 0 and for a Vector3? a zero vector.
            var value = Activator.CreateInstance(Nullable.GetUnderlyingType(this.currentInstance.Properties[objectInfo.propertyName].Type));
            // Written through UpdateProperty, so a converter bound to the row is consulted and
            // PropertyChanged is raised as for any edit.
            this.UpdateProperty(button, value);
            // Rebuilds even when the row has no tag, because the row's editor depends on the value
            // no longer being null.
            this.RefreshPanel();
        }

        /// <summary>
        /// Picks a renderer from the concrete RenderProperty subclass. Checks run in this order and
        /// the first match wins, so a subclass must be tested before any base class it derives
        /// from. Anything unmatched falls back to AddProperty with the attribute's label, tooltip,
        /// tag and converter.
        /// </summary>
        private void AddPropertyWithAttribute(RenderProperty renderPropertyAttribute, PropertyVM property, IPropertyContainer instance)
        {
            // The name, type and value are read again here and checked the same way as in
            // AddProperty.
            string propertyName = property.Name;
            Type propertyType = property.Type;
            object propertyValue = property.Value;
            if (string.IsNullOrEmpty(propertyName) || propertyType == null)
            {
                return;
            }

            int tag = renderPropertyAttribute.Tag;
            string tooltip = renderPropertyAttribute.Tooltip;
            string customPropertyName = renderPropertyAttribute.CustomPropertyName;
            // CustomPropertyName changes only the label; bindings still use the real property
            // name.
            string renderName = !string.IsNullOrEmpty(customPropertyName) ? customPropertyName : propertyName;
            Type renderType = propertyType;
            if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // The unwrapped type reaches only the asset renderer; the plain fallback unwraps
                // the declared type itself.
                renderType = Nullable.GetUnderlyingType(propertyType);
            }

            // Stays null when the attribute names no converter type.
            IConverter converter = null;
            if (renderPropertyAttribute.ConverterType != null)
            {
                // ConverterType must have a public parameterless constructor. A new converter
                // instance is made on every rebuild.
                converter = (IConverter)Activator.CreateInstance(renderPropertyAttribute.ConverterType);
            }

            // Each dedicated renderer builds and packs its own row and returns, so no row is built
            // twice.
            var sliderProperty = renderPropertyAttribute as RenderPropertyAsSlider;
            if (sliderProperty != null)
            {
                this.RenderPropertyAsSlider(propertyName, renderName, propertyValue, instance, sliderProperty, tag, tooltip);
                return;
            }

            var inputProperty = renderPropertyAttribute as RenderPropertyAsInput;
            if (inputProperty != null)
            {
                // The integer input renderer gets no converter.
                this.RenderPropertyAsInput(propertyName, renderName, propertyValue, instance, inputProperty, tag, tooltip);
                return;
            }

            var inputVector2Property = renderPropertyAttribute as RenderPropertyAsVector2Input;
            if (inputVector2Property != null)
            {
                // The Vector2 input renderer takes no converter even when ConverterType is set.
                this.RenderPropertyAsVector2Input(propertyName, renderName, propertyValue, instance, inputVector2Property, tag, tooltip);
                return;
            }

            var inputFloatProperty = renderPropertyAttribute as RenderPropertyAsFInput;
            if (inputFloatProperty != null)
            {
                // Among the dedicated renderers only this one receives the converter; the others
                // ignore ConverterType.
                this.RenderPropertyAsFInput(propertyName, renderName, propertyValue, instance, inputFloatProperty, converter, tag, tooltip);
                return;
            }

            var pathProperty = renderPropertyAttribute as RenderPropertyAsPath;
            if (pathProperty != null)
            {
                // Path rows get an entry plus a chooser button.
                this.RenderPropertyAsPath(propertyName, renderName, propertyValue, instance, pathProperty, tag, tooltip);
                return;
            }

            var assetProperty = renderPropertyAttribute as RenderPropertyAsAsset;
            if (assetProperty != null)
            {
                // No tag is passed, so the asset binding has tag 0; OnAssetClicked rebuilds the
                // panel on its own after every pick.
                this.RenderPropertyAsAsset(propertyName, renderName, propertyValue, renderType, instance, assetProperty, tooltip);
                return;
            }

            var entityProperty = renderPropertyAttribute as RenderPropertyAsEntity;
            if (entityProperty != null)
            {
                // Entity rows get a button that opens the entity explorer.
                this.RenderPropertyAsEntity(propertyName, renderName, propertyValue, instance, entityProperty, tag, tooltip);
                return;
            }

            var layerProperty = renderPropertyAttribute as RenderPropertyAsLayer;
            if (layerProperty != null)
            {
                // Layer rows get a combo of the project's render layers.
                this.RenderPropertyAsLayer(propertyName, renderName, propertyValue, instance, layerProperty, tag, tooltip);
                return;
            }

            var squareProperty = renderPropertyAttribute as RenderPropertyAsSquare;
            if (squareProperty != null)
            {
                // Square rows get a combo of fixed integer values.
                this.RenderPropertyAsSquare(propertyName, renderName, propertyValue, instance, squareProperty, tag, tooltip);
                return;
            }

            var animationListProperty = renderPropertyAttribute as RenderPropertyAsAnimationList;
            if (animationListProperty != null)
            {
                // The animation list receives the property name but not renderName or tooltip.
                this.RenderPropertyAsAnimationList(propertyName, propertyValue, instance, animationListProperty, tag);
                return;
            }

            if (renderPropertyAttribute is RenderPropertyAsList)
            {
                // A list attribute on a property that is not a PropertyListVM returns without
                // adding any row.
                if (property is PropertyListVM)
                {
                    var listProperty = renderPropertyAttribute as RenderPropertyAsList;
                    this.RenderPropertyAsList(property as PropertyListVM, instance, listProperty, tag, tooltip);
                }

                return;
            }

            var selectorProperty = renderPropertyAttribute as RenderPropertyAsSelector;
            if (selectorProperty != null)
            {
                // Selector rows read their options from another property of the same container.
                this.RenderPropertyAsSelector(propertyName, renderName, propertyValue, instance, selectorProperty, tag, tooltip);
                return;
            }

            var objectProperty = renderPropertyAttribute as RenderPropertyAsObject;
            if (objectProperty != null)
            {
                var propertyObject = property as PropertyObjectVM;
                if (propertyObject != null)
                {
                    // An object attribute on a property that is not a PropertyObjectVM adds no
                    // row.
                    this.RenderPropertyAsObject(propertyObject, instance, objectProperty, tag);
                }

                return;
            }

            if (renderPropertyAttribute is RenderPropertyAsBitwise)
            {
                var bitwiseProperty = renderPropertyAttribute as RenderPropertyAsBitwise;
                // Bitwise rows show one toggle per bit.
                this.RenderPropertyAsBitwise(propertyName, propertyValue, instance, bitwiseProperty, tag);
                return;
            }

            var timelineProperty = renderPropertyAttribute as RenderPropertyAsTimeline;
            if (timelineProperty != null)
            {
                // Receives the field currentInstance rather than the instance parameter; both are
                // the same object when AddProperties is the caller.
                this.RenderProperyAsTimeline(property, currentInstance, timelineProperty, tag);
                return;
            }

            var profileProperty = renderPropertyAttribute as RenderPropertyAsProfileList;
            if (profileProperty != null)
            {
                // Profile lists get no label, tag or tooltip.
                this.RenderPropertyAsProfileList(propertyName, propertyValue, instance, profileProperty);
                return;
            }

            var textProperty = renderPropertyAttribute as RenderPropertyAsTextBox;
            if (textProperty != null)
            {
                // Text boxes get a multi-line editor.
                this.RenderPropertyAsTextBox(propertyName, renderName, propertyValue, instance, textProperty, tag, tooltip);
                return;
            }

            var typeProperty = renderPropertyAttribute as RenderPropertyAsTypeSelector;
            if (typeProperty != null)
            {
                // Type selectors receive the declared type, not the unwrapped one.
                this.RenderPropertyAsTypeSelector(propertyName, renderName, propertyValue, propertyType, instance, typeProperty, tag, tooltip);
                return;
            }

            // Attributes with no dedicated renderer, such as a plain RenderProperty used only for
            // a tag, label or tooltip, end here with the type-based editors.
            this.AddProperty(property, renderName, instance, converter, tag, tooltip);
        }

        /// <summary>
        /// Common write path for most editors: apply the converter's ConvertBack, set the value,
        /// raise PropertyChanged, and rebuild when the row owns a tag so that dependent rows can
        /// appear or hide. A converted value is used only when it is non-null and exactly the
        /// property's declared type; otherwise the raw widget value is written. Senders that are
        /// not bound are ignored.
        /// </summary>
        private void UpdateProperty(Widget widget, object value)
        {
            // Senders left over from a rebuild are no longer keys and are ignored here.
            if (!this.propertyMaps.ContainsKey(widget))
            {
                return;
            }

            ObjectInfo objectInfo = this.propertyMaps[widget];
            Type type = objectInfo.instance.GetType();
            PropertyVM property;
            // The property is fetched from the current container by name, not from
            // objectInfo.instance.
            if (this.currentInstance.Properties.TryGetValue(objectInfo.propertyName, out property))
            {
                var converter = objectInfo.converter;
                // Read before the write so the event carries the previous value.
                object oldValue = property.Value;
                object newValue = value;
                if (converter != null)
                {
                    // Example: with a converter that shows radians as degrees, a shown 90 would
                    // come back as about 1.5708 and be written as such.
                    object convertedValue = converter.ConvertBack(value);
                    // The exact type match means converters for Nullable<T> properties never take
                    // effect here.
                    if (convertedValue != null && convertedValue.GetType() == property.Type)
                    {
                        newValue = convertedValue;
                    }
                }

                // The setter runs inside a try; a failure is logged and the code continues.
                this.UpdatePropertyValueOnWaveThread(property, newValue);

                if (notifyChangesEnabled && this.PropertyChanged != null)
                {
                    // The event reports newValue even when the setter failed and logged an error.
                    this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = newValue, OldValue = oldValue });
                }

                if (objectInfo.tag != 0)
                {
                    // Rebuilding destroys the sender widget, so the caller must not use it after
                    // this returns.
                    this.RefreshPanel();
                }
            }
        }

        /// <summary>
        /// The initial selection is the first enum member whose name equals the current value's
        /// ToString. A value with no matching name, such as a combined flags value, leaves the
        /// index one past the end.
        /// </summary>
        private void BuildEnum(string propertyName, Type propertyType, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Enum.GetValues returns members sorted by their underlying value, and that order is
            // also the order of the combo entries.
            var defaultValues = Enum.GetValues(propertyType);
            var combobox = Gtk.ComboBox.NewText();

            int activeIndex = 0;
            bool updatingActive = false;
            foreach (var dValue in defaultValues)
            {
                combobox.AppendText(dValue.ToString());
                if (!updatingActive)
                {
                    // Example: for members A, B, C and current value B, A does not match and the
                    // index becomes 1, B matches and counting stops, so Active is 1.
                    if (propertyValue.ToString() != dValue.ToString())
                    {
                        activeIndex++;
                    }
                    else
                    {
                        updatingActive = true;
                    }
                }
            }

            // Active is set before Changed is connected, so choosing the initial entry does not
            // write the value back.
            combobox.Active = activeIndex;
            combobox.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            container.Add(combobox);

            combobox.Changed -= this.combo_Changed;
            combobox.Changed += this.combo_Changed;

            ObjectInfo objectInfo = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            // The converter is stored but combo_Changed writes the parsed enum member through
            // UpdateProperty.
            this.propertyMaps.Add(combobox, objectInfo);
        }

        /// <summary>
        /// Handles combos built by RenderPropertyAsSquare.
        /// </summary>
        private void combo_Square_Changed(object sender, EventArgs e)
        {
            // The square combo lists integers only, so ActiveText always parses as int.
            Gtk.ComboBox combobox = sender as Gtk.ComboBox;
            // The square combo lists integers only, so ActiveText always parses as int.
            this.UpdateProperty(sender as Gtk.ComboBox, int.Parse(combobox.ActiveText));
        }

        /// <summary>
        /// UpdateProperty already rebuilds for tagged rows, so a tagged enum change rebuilds twice.
        /// </summary>
        private void combo_Changed(object sender, EventArgs e)
        {
            Gtk.ComboBox combobox = sender as Gtk.ComboBox;
            if (this.propertyMaps.ContainsKey(combobox))
            {
                ObjectInfo objectInfo = this.propertyMaps[combobox];
                PropertyVM property = this.currentInstance.Properties[objectInfo.propertyName];
                // Enum.Parse turns the combo text back into a member; the text is a member name
                // because BuildEnum appended exactly those names.
                this.UpdateProperty(combobox, Enum.Parse(property.Type, combobox.ActiveText));

                if (objectInfo.tag != 0)
                {
                    // Runs after UpdateProperty has already rebuilt for a tagged row, so the panel
                    // is rebuilt a second time.
                    this.RefreshPanel();
                }
            }
        }

        /// <summary>
        /// The spin range follows the value's runtime type, and extra[0] records that type so the
        /// handler casts back to it. Any type not listed here leaves spinInt null.
        /// </summary>
        private void BuildIntNumber(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            CustomSpinButton spinInt = null;
            string[] extradata = null;
            // Boxing a Nullable<T> that has a value gives a boxed T, so the runtime type here is
            // the underlying integral type even for Nullable properties.
            if (propertyValue.GetType() == typeof(int))
            {
                // Bounds go to the spin as doubles, so the int range is held exactly.
                spinInt = new CustomSpinButton(int.MinValue, int.MaxValue, 1);
                spinInt.Value = (int)propertyValue;
                extradata = new string[] { "int" };
            }
            else if (propertyValue.GetType() == typeof(long))
            {
                spinInt = new CustomSpinButton(long.MinValue, long.MaxValue, 1);
                spinInt.Value = (long)propertyValue;
                extradata = new string[] { "long" };
            }
            else if (propertyValue.GetType() == typeof(ulong))
            {
                // Unsigned types start at 0 so the spin cannot go below zero.
                spinInt = new CustomSpinButton(0, ulong.MaxValue, 1);
                spinInt.Value = (ulong)propertyValue;
                extradata = new string[] { "ulong" };
            }
            else if (propertyValue.GetType() == typeof(uint))
            {
                spinInt = new CustomSpinButton(0, uint.MaxValue, 1);
                spinInt.Value = (uint)propertyValue;
                extradata = new string[] { "uint" };
            }
            else if (propertyValue.GetType() == typeof(byte))
            {
                // byte runs from 0 to 255 with step 1.
                spinInt = new CustomSpinButton(0, byte.MaxValue, 1);
                spinInt.Value = (byte)propertyValue;
                extradata = new string[] { "byte" };
            }

            // Every number spin gets the same width and height as the other editors, so columns
            // line up.
            spinInt.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(spinInt);

            spinInt.ValueChanged -= this.spinInt_ValueChanged;
            // Connected after Value is set, so filling the spin does not write the property back.
            spinInt.ValueChanged += this.spinInt_ValueChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
                extra = extradata,
            };
            // extra[0] holds the type name so the shared handler casts back to the right integral
            // type.
            this.propertyMaps.Add(spinInt, info);
        }

        /// <summary>
        /// Casts the spin's double back to the property's integral type before writing. Large long
        /// and ulong values may not round-trip exactly through a double.
        /// </summary>
        private void spinInt_ValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomSpinButton;
            // The stored type name decides which cast is applied before UpdateProperty.
            var type = this.propertyMaps[widget].extra[0];
            if (type == "int")
            {
                // The cast truncates the double toward zero; example: 2.7 typed into the spin is
                // written as 2.
                this.UpdateProperty(widget, (int)widget.Value);
            }
            else if (type == "long")
            {
                this.UpdateProperty(widget, (long)widget.Value);
            }
            else if (type == "ulong")
            {
                // Example: a spin value of 5 is written as the ulong 5, matching the property's
                // type.
                this.UpdateProperty(widget, (ulong)widget.Value);
            }
            else if (type == "uint")
            {
                this.UpdateProperty(widget, (uint)widget.Value);
            }
            else if (type == "byte")
            {
                // Example: 200 is written as the byte 200; the spin's 0–255 range keeps it within
                // byte.
                this.UpdateProperty(widget, (byte)widget.Value);
            }
        }

        /// <summary>
        /// The converter's Convert is applied for display only. Writing back relies on ConvertBack
        /// in UpdateProperty, using the same converter stored in the binding.
        /// </summary>
        private void BuildDoubleNumber(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            CustomSpinButton spinFloat = null;
            string[] extradata = null;
            if (propertyValue.GetType() == typeof(float))
            {
                // The stored float is converted for display only if the converter gives back a
                // float.
                var floatValue = (float)propertyValue;
                if (converter != null)
                {
                    // Convert maps the stored value to the shown one; a result of any other type
                    // is ignored.
                    var convertedValue = converter.Convert(floatValue);
                    if (convertedValue != null && convertedValue is float)
                    {
                        floatValue = (float)convertedValue;
                    }
                }

                // float range with step 0.1.
                spinFloat = new CustomSpinButton(float.MinValue, float.MaxValue, 0.1f);
                spinFloat.Value = floatValue;
                extradata = new string[] { "float" };
            }
            else if (propertyValue.GetType() == typeof(double))
            {
                var doubleValue = (double)propertyValue;
                if (converter != null)
                {
                    var convertedValue = converter.Convert(doubleValue);
                    if (convertedValue != null && convertedValue is double)
                    {
                        doubleValue = (double)convertedValue;
                    }
                }

                // double range with step 0.1; the spin and handler both treat the value as double.
                spinFloat = new CustomSpinButton(double.MinValue, double.MaxValue, 0.1f);
                spinFloat.Value = doubleValue;
                extradata = new string[] { "double" };
            }

            // Set after the branch because both float and double spins share it.
            spinFloat.Digits = this.decimalDigits;
            spinFloat.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(spinFloat);

            spinFloat.ValueChanged -= this.spinFloat_ValueChanged;
            spinFloat.ValueChanged += this.spinFloat_ValueChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
                extra = extradata,
            };
            // extra[0] is "float" or "double" so the handler writes the matching type.
            this.propertyMaps.Add(spinFloat, info);
        }

        /// <summary>
        /// A float property is written as float. A double is written unchanged.
        /// </summary>
        private void spinFloat_ValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomSpinButton;
            var type = this.propertyMaps[widget].extra[0];
            if (type == "float")
            {
                // Narrowed so the boxed value is a float, matching the float property's type.
                this.UpdateProperty(widget, (float)widget.Value);
            }
            else if (type == "double")
            {
                // The spin's double is written as is for double properties.
                this.UpdateProperty(widget, widget.Value);
            }
        }

        /// <summary>
        /// Builds a check button bound to a bool property.
        /// </summary>
        private void BuildBoolean(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Only rows whose type, after unwrapping, is bool arrive here, so the unboxing holds.
            bool active = (bool)propertyValue;
            CheckButton checkValue = new CheckButton();
            checkValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            // Set before Toggled is connected, so building the row does not write the value back.
            checkValue.Active = active;
            container.PackStart(checkValue);

            checkValue.Toggled -= this.Check_Toggled;
            checkValue.Toggled += this.Check_Toggled;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(checkValue, info);
        }

        /// <summary>
        /// Writes the check button's state as a bool through UpdateProperty.
        /// </summary>
        private void Check_Toggled(object sender, EventArgs e)
        {
            var widget = sender as CheckButton;
            this.UpdateProperty(widget, widget.Active);
        }

        /// <summary>
        /// Two spins sharing one handler, each tagged "X" or "Y" in extra. Limits come from
        /// RenderPropertyAsVector2Input when given, otherwise ±9999. The X/Y label boxes use red
        /// and green to match the usual axis colours.
        /// </summary>
        private void BuildVector2Control(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, RenderPropertyAsVector2Input inputProperty, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Vector2 type; AddProperty and RenderPropertyAsVector2Input
            // route only Vector2 values here.
            WaveEngine.Common.Math.Vector2 vectorValue = (WaveEngine.Common.Math.Vector2)propertyValue;
            if (converter != null)
            {
                // The converter sees the whole vector, so a converter for this row must accept and
                // return a Vector2 to have any effect.
                var convertedValue = converter.Convert(vectorValue);
                if (convertedValue != null && convertedValue is WaveEngine.Common.Math.Vector2)
                {
                    vectorValue = (WaveEngine.Common.Math.Vector2)convertedValue;
                }
            }

            HBox controlValue = new HBox();
            controlValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            // PackEnd places the editor at the right end of the row, after the label packed at the
            // start.
            container.PackEnd(controlValue);

            // Width in pixels of each axis label box.
            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            // An EventBox is used so the background colour has a window to paint on; a plain Label
            // has none of its own.
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValue.PackStart(labelBoxX);

            float minX, minY, maxX, maxY;
            if (inputProperty != null)
            {
                minX = inputProperty.MinX;
                minY = inputProperty.MinY;
                maxX = inputProperty.MaxX;
                maxY = inputProperty.MaxY;
            }
            else
            {
                minX = minY = -9999f;
                maxX = maxY = 9999f;
            }

            // Value is assigned in the initializer, before ValueChanged is connected, so the
            // initial value is not written back.
            CustomSpinButton spinX = new CustomSpinButton(minX, maxX, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.X,
            };

            controlValue.PackStart(spinX);

            spinX.ValueChanged -= this.Vector2_ValueChanged;
            spinX.ValueChanged += this.Vector2_ValueChanged;

            // Both spins bind the same property name and differ only in extra, which the shared
            // handler uses to pick the axis.
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValue.PackStart(labelBoxY);

            // Y limits come from MinY and MaxY of the attribute, or ±9999.
            CustomSpinButton spinY = new CustomSpinButton(minY, maxY, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.Y,
            };

            controlValue.PackStart(spinY);

            spinY.ValueChanged -= this.Vector2_ValueChanged;
            spinY.ValueChanged += this.Vector2_ValueChanged;

            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                converter = converter,
                tag = tag
            };
            this.propertyMaps.Add(spinY, infoY);
        }

        /// <summary>
        /// Three axis spins fixed to ±9999 with step 0.1, all sharing Vector3_ValueChanged. extra
        /// holds the axis name.
        /// </summary>
        private void BuildVector3Control(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Vector3 type; AddProperty routes only Vector3 values here.
            WaveEngine.Common.Math.Vector3 vectorValue = (WaveEngine.Common.Math.Vector3)propertyValue;
            if (converter != null)
            {
                // Example: a rotation converter to degrees would turn a stored (0, 1.5708, 0) into
                // (0, 90, 0) for display.
                var convertedValue = converter.Convert(vectorValue);
                if (convertedValue != null && convertedValue is WaveEngine.Common.Math.Vector3)
                {
                    vectorValue = (WaveEngine.Common.Math.Vector3)convertedValue;
                }
            }

            HBox controlValue = new HBox();
            controlValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackEnd(controlValue);

            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValue.PackStart(labelBoxX);

            // Fixed limits, step 0.1, same digits as every float spin.
            CustomSpinButton spinX = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.X,
            };

            controlValue.PackStart(spinX);

            spinX.ValueChanged -= this.Vector3_ValueChanged;
            spinX.ValueChanged += this.Vector3_ValueChanged;

            // The axis name is the only difference between the three bindings of one Vector3 row.
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                converter = converter,
                tag = tag
            };
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValue.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.Y,
            };

            controlValue.PackStart(spinY);

            spinY.ValueChanged -= this.Vector3_ValueChanged;
            spinY.ValueChanged += this.Vector3_ValueChanged;

            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            EventBox labelBoxZ = new EventBox();
            labelBoxZ.HeightRequest = PropertyPanel.defaultWidgetHeight;
            // Z uses the blue box, completing the red, green, blue axis scheme.
            labelBoxZ.ModifyBg(StateType.Normal, blue);
            Label labelTextZ = new Label("<b>Z</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextZ.ModifyFg(StateType.Normal, white);
            labelBoxZ.Add(labelTextZ);
            controlValue.PackStart(labelBoxZ);

            CustomSpinButton spinZ = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.Z,
            };

            controlValue.PackStart(spinZ);

            spinZ.ValueChanged -= this.Vector3_ValueChanged;
            spinZ.ValueChanged += this.Vector3_ValueChanged;

            ObjectInfo infoZ = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Z" },
                converter = converter,
                tag = tag,
            };
            // After this all three spins of the row are in propertyMaps, which the transform
            // updates search by property name and axis.
            this.propertyMaps.Add(spinZ, infoZ);
        }

        /// <summary>
        /// Four component spins fixed to ±9999. Z and W both use the blue label.
        /// </summary>
        private void BuildVector4Control(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Vector4 type.
            WaveEngine.Common.Math.Vector4 vectorValue = (WaveEngine.Common.Math.Vector4)propertyValue;
            if (converter != null)
            {
                var convertedValue = converter.Convert(vectorValue);
                if (convertedValue != null && convertedValue is WaveEngine.Common.Math.Vector4)
                {
                    vectorValue = (WaveEngine.Common.Math.Vector4)convertedValue;
                }
            }

            HBox controlValue = new HBox();
            controlValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackEnd(controlValue);

            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValue.PackStart(labelBoxX);

            // Each of the four spins has the same ±9999 range and 0.1 step.
            CustomSpinButton spinX = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.X,
            };

            controlValue.PackStart(spinX);

            spinX.ValueChanged -= this.Vector4_ValueChanged;
            spinX.ValueChanged += this.Vector4_ValueChanged;

            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                converter = converter,
                tag = tag,
            };
            // Bound with the axis name "X", which Vector4_ValueChanged turns into a field
            // assignment.
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValue.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.Y,
            };

            controlValue.PackStart(spinY);

            spinY.ValueChanged -= this.Vector4_ValueChanged;
            spinY.ValueChanged += this.Vector4_ValueChanged;

            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            EventBox labelBoxZ = new EventBox();
            labelBoxZ.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxZ.ModifyBg(StateType.Normal, blue);
            Label labelTextZ = new Label("<b>Z</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextZ.ModifyFg(StateType.Normal, white);
            labelBoxZ.Add(labelTextZ);
            controlValue.PackStart(labelBoxZ);

            CustomSpinButton spinZ = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.Z,
            };

            controlValue.PackStart(spinZ);

            spinZ.ValueChanged -= this.Vector4_ValueChanged;
            spinZ.ValueChanged += this.Vector4_ValueChanged;

            ObjectInfo infoZ = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Z" },
                converter = converter,
            };
            // The Z binding is created without a tag, so changing Z never triggers the tag rebuild
            // the other components do.
            this.propertyMaps.Add(spinZ, infoZ);

            EventBox labelBoxW = new EventBox();
            labelBoxW.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxW.ModifyBg(StateType.Normal, blue);
            Label labelTextW = new Label("<b>W</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextW.ModifyFg(StateType.Normal, white);
            labelBoxW.Add(labelTextW);
            controlValue.PackStart(labelBoxW);

            // W spin; its binding carries the tag like X and Y.
            CustomSpinButton spinW = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = vectorValue.W,
            };

            controlValue.PackStart(spinW);

            spinW.ValueChanged -= this.Vector4_ValueChanged;
            spinW.ValueChanged += this.Vector4_ValueChanged;

            ObjectInfo infoW = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "W" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinW, infoW);
        }

        /// <summary>
        /// Shared handler for the two Vector2 spins; the axis comes from the binding.
        /// </summary>
        private void Vector2_ValueChanged(object sender, System.EventArgs e)
        {
            // The lambda gets a copy of the vector, sets one field and returns it; the caller
            // writes the whole vector back.
            this.UpdateVectorComponent<Vector2>(sender, (vector, axis, value) =>
            {
                if (axis == "X")
                {
                    vector.X = value;
                }
                else
                {
                    // Any axis other than "X" goes to Y, since a Vector2 row binds only "X" and
                    // "Y".
                    vector.Y = value;
                }

                return vector;
            });
        }

        /// <summary>
        /// Shared handler for the three Vector3 spins.
        /// </summary>
        private void Vector3_ValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateVectorComponent<Vector3>(sender, (vector, axis, value) =>
            {
                if (axis == "X")
                {
                    vector.X = value;
                }
                else if (axis == "Y")
                {
                    vector.Y = value;
                }
                else
                {
                    // The last branch covers "Z".
                    vector.Z = value;
                }

                return vector;
            });
        }

        /// <summary>
        /// Shared handler for the four Vector4 spins.
        /// </summary>
        private void Vector4_ValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateVectorComponent<Vector4>(sender, (vector, axis, value) =>
            {
                if (axis == "X")
                {
                    vector.X = value;
                }
                else if (axis == "Y")
                {
                    vector.Y = value;
                }
                else if (axis == "Z")
                {
                    vector.Z = value;
                }
                else
                {
                    // The last branch covers "W".
                    vector.W = value;
                }

                return vector;
            });
        }

        /// <summary>
        /// Puts the spin's value into its axis (extra[0]) of the vector as the spins show it, the
        /// converter's value when there is one (e.g. degrees); UpdateProperty converts it back,
        /// writes it and raises PropertyChanged.
        /// </summary>
        private void UpdateVectorComponent<T>(object sender, Func<T, string, float, T> setAxis)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                // The current stored value is read each time, so the other axes keep what the
                // property holds now, not what the spins showed at build time.
                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    object shownValue = property.Value;
                    // With no converter, ?. yields null; null is never a T, so the raw stored
                    // value is used.
                    object convertedValue = objectInfo.converter?.Convert(shownValue);
                    if (convertedValue is T)
                    {
                        shownValue = convertedValue;
                    }

                    // Example: with a degree converter, stored (0, 1.5708, 0) shows as (0, 90, 0);
                    // setting the X spin to 30 gives (30, 90, 0), which UpdateProperty converts
                    // back and writes.
                    this.UpdateProperty(widget, setAxis((T)shownValue, objectInfo.extra[0], (float)widget.Value));
                }
            }
        }

        /// <summary>
        /// Four component spins with plain X/Y/Z/W labels. The raw quaternion is edited with no
        /// conversion to angles, and the converter is stored but never applied by the handler.
        /// </summary>
        private void BuildQuaternionControl(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Quaternion type.
            WaveEngine.Common.Math.Quaternion quaternionValue = (WaveEngine.Common.Math.Quaternion)propertyValue;
            HBox controlValue = new HBox();
            controlValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackEnd(controlValue);

            Label labelX = new Label("X");
            // Plain 15 px text labels, instead of the coloured boxes used for vectors.
            labelX.SetSizeRequest(15, PropertyPanel.defaultWidgetHeight);
            controlValue.PackStart(labelX);

            CustomSpinButton spinX = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = quaternionValue.X,
            };

            controlValue.PackStart(spinX);

            spinX.ValueChanged -= this.Quaternion_ValueChanged;
            spinX.ValueChanged += this.Quaternion_ValueChanged;

            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                converter = converter,
                tag = tag,
            };
            // Each component spin is bound by its letter in extra.
            this.propertyMaps.Add(spinX, infoX);

            Label labelY = new Label("Y");
            labelY.SetSizeRequest(15, PropertyPanel.defaultWidgetHeight);
            controlValue.PackStart(labelY);

            CustomSpinButton spinY = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = quaternionValue.Y,
            };

            controlValue.PackStart(spinY);

            spinY.ValueChanged -= this.Quaternion_ValueChanged;
            spinY.ValueChanged += this.Quaternion_ValueChanged;

            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            Label labelZ = new Label("Z");
            labelZ.SetSizeRequest(15, PropertyPanel.defaultWidgetHeight);
            controlValue.PackStart(labelZ);

            CustomSpinButton spinZ = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = quaternionValue.Z,
            };

            controlValue.PackStart(spinZ);

            spinZ.ValueChanged -= this.Quaternion_ValueChanged;
            spinZ.ValueChanged += this.Quaternion_ValueChanged;

            ObjectInfo infoZ = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Z" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinZ, infoZ);

            Label labelW = new Label("W");
            labelW.SetSizeRequest(15, PropertyPanel.defaultWidgetHeight);
            controlValue.PackStart(labelW);

            CustomSpinButton spinW = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = quaternionValue.W,
            };

            controlValue.PackStart(spinW);

            spinW.ValueChanged -= this.Quaternion_ValueChanged;
            spinW.ValueChanged += this.Quaternion_ValueChanged;

            ObjectInfo infoW = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "W" },
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinW, infoW);
        }

        /// <summary>
        /// Reads the current quaternion, replaces only the changed component, and writes the whole
        /// struct back. Writes bypass UpdateProperty, so the converter is ignored. The result is
        /// not normalized.
        /// </summary>
        private void Quaternion_ValueChanged(object sender, System.EventArgs e)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    // The stored quaternion is unboxed, and a copy is changed below so the old
                    // value stays available for the event.
                    var quaternionValue = (Quaternion)property.Value;
                    Quaternion updateQuaternion = quaternionValue;

                    if (objectInfo.extra[0] == "X")
                    {
                        updateQuaternion.X = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Y")
                    {
                        updateQuaternion.Y = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Z")
                    {
                        updateQuaternion.Z = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "W")
                    {
                        updateQuaternion.W = (float)widget.Value;
                    }

                    // Example: stored (0, 0, 0, 1) with the X spin set to 1 writes (1, 0, 0, 1) as
                    // it is.
                    this.UpdatePropertyValueOnWaveThread(property, updateQuaternion);

                    if (notifyChangesEnabled && this.PropertyChanged != null)
                    {
                        this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = updateQuaternion, OldValue = quaternionValue });
                    }

                    if (objectInfo.tag != 0)
                    {
                        // Tagged quaternion rows rebuild after the write, as UpdateProperty does
                        // for other editors.
                        this.RefreshPanel();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single-line entry for a string property.
        /// </summary>
        private void BuildString(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // The entry starts with the current text.
            Entry entryValue = new Entry((string)propertyValue);
            entryValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(entryValue);

            entryValue.Changed -= this.entryValue_Changed;
            // Connected after the text is set, so building the row does not write the property.
            entryValue.Changed += this.entryValue_Changed;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(entryValue, info);
        }

        /// <summary>
        /// Handles both plain string entries and the entry of a path row.
        /// </summary>
        private void entryValue_Changed(object sender, EventArgs e)
        {
            var widget = sender as Entry;
            // Changed fires on every edit of the text, so each typed character writes the property
            // and raises PropertyChanged.
            this.UpdateProperty(widget, widget.Text);
        }

        /// <summary>
        /// The entry takes at most one character. Clearing it writes '\0', the default of
        /// FirstOrDefault.
        /// </summary>
        private void BuildChar(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // The value must be a boxed char.
            char value = (char)propertyValue;
            Entry entryValue = new Entry(value.ToString());
            // MaxLength 1 keeps the entry to one character.
            entryValue.MaxLength = 1;
            entryValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(entryValue);

            entryValue.Changed -= this.entryChar_Changed;
            entryValue.Changed += this.entryChar_Changed;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(entryValue, info);
        }

        /// <summary>
        /// Writes the entry's first character through UpdateProperty.
        /// </summary>
        private void entryChar_Changed(object sender, EventArgs e)
        {
            var widget = sender as Entry;
            char value = widget.Text.ToCharArray().FirstOrDefault<char>();
            this.UpdateProperty(widget, value);
        }

        /// <summary>
        /// GTK colours use 16-bit channels. Alpha is scaled from 0–255 to 0–65535, so A=128 gives
        /// about 32896. Gdk.Color takes byte channels in its constructor.
        /// </summary>
        private void BuildColor(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            Color color = (Color)propertyValue;
            // The colour button starts from the stored RGB channels.
            var colorButton = new Gtk.ColorButton(new Gdk.Color(color.R, color.G, color.B));
            colorButton.UseAlpha = true;
            colorButton.Alpha = (ushort)((color.A / 255f) * ushort.MaxValue);
            colorButton.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(colorButton);

            // ColorSet is used rather than a per-change signal, so the property is written once
            // the user has picked a colour.
            colorButton.ColorSet -= this.colorButton_ColorSet;
            colorButton.ColorSet += this.colorButton_ColorSet;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            // The converter is kept in the binding so UpdateProperty can apply it on write.
            this.propertyMaps.Add(colorButton, info);
        }

        /// <summary>
        /// Builds an engine Color from the GTK colour and alpha and writes it.
        /// </summary>
        private void colorButton_ColorSet(object sender, EventArgs e)
        {
            var widget = sender as Gtk.ColorButton;
            Gdk.Color color = widget.Color;
            // Converts 16-bit GTK channels back to 0–1 floats. Example: 32768 becomes about 0.5.
            Color newColor = new Color(color.Red / (float)ushort.MaxValue, color.Green / (float)ushort.MaxValue, color.Blue / (float)ushort.MaxValue, widget.Alpha / (float)ushort.MaxValue);
            this.UpdateProperty(widget, newColor);
        }

        /// <summary>
        /// Only Dictionary&lt;string,string&gt; gets an editor (the material map button). Other
        /// dictionaries are logged at debug level and no editor is added.
        /// </summary>
        private void BuildDictionary(PropertyDictionaryVM property, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Generic arguments come from the declared type; Dictionary<string,string> gives
            // string and string.
            var key = property.Type.GetGenericArguments()[0];
            var value = property.Type.GetGenericArguments()[1];

            if (key == typeof(string) && value == typeof(string))
            {
                // The material map button is bound with no tag.
                this.BuildMaterialDictionary(property.Name, instance, container, converter);
            }
            else
            {
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, $"Dictionary {property.Name} don't recognized");
            }
        }

        /// <summary>
        /// Edits the string map in a modal dialog and writes a new dictionary only on Ok, also
        /// marking the project changed. It acts only when the bound instance is a ComponentVM.
        /// </summary>
        private void bDictionaryStringMaterial_Clicked(object sender, EventArgs e)
        {
            // Only the dictionary button created by BuildMaterialDictionary subscribes to this
            // handler.
            var widget = sender as Gtk.Button;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                if (objectInfo.instance is ComponentVM)
                {
                    var property = this.currentInstance.Properties[objectInfo.propertyName];
                    if (property != null)
                    {
                        var dictionaryValue = property.Value as Dictionary<string, string>;
                        // The component's Model is tried as a MaterialsMap; when it is not one,
                        // null is passed to the dialog as the model.
                        InternalModel model = ((objectInfo.instance as ComponentVM).Model as MaterialsMap)?.Model;

                        var dialog = new MaterialsMapDialog(dictionaryValue, model);
                        // Run blocks in a nested main loop until the dialog returns a response.
                        int result = dialog.Run();
                        if (result == (int)ResponseType.Ok)
                        {
                            var dicOld = property.Value as Dictionary<string, string>;
                            var dicNew = dialog.Dictionary as Dictionary<string, string>;

                            // The dialog's dictionary is written as the new value on Ok.
                            this.UpdatePropertyValueOnWaveThread(property, dicNew);

                            if (notifyChangesEnabled && this.PropertyChanged != null)
                            {
                                this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = dicNew, OldValue = dicOld });
                            }

                            // Sets the project's changed flag directly, besides raising
                            // PropertyChanged.
                            WaveEditorServices.ProjectService.MadeChanges = true;
                        }

                        // The dialog is destroyed on every outcome, Ok or not.
                        dialog.Destroy();
                    }
                }
            }
        }

        private void bDictionaryJoints_Clicked(object sender, EventArgs e)
        {
            var widget = sender as Gtk.Button;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();
                var property = this.currentInstance.Properties[objectInfo.propertyName] as PropertyDictionaryVM;

                if (property != null)
                {
                    var dictionaryValue = property.Value;
                }
            }
        }

        /// <summary>
        /// Only List&lt;Color&gt; gets an editor. Other item types add no editor.
        /// </summary>
        private void BuildList(string propertyName, Type itemType, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Only Color items get the gradient editor.
            if (itemType == typeof(Color))
            {
                this.BuildColorGradient(propertyName, propertyValue, itemType, container, instance, converter, tag);
            }
        }

        /// <summary>
        /// Builds the gradient editor for ColorCurve properties.
        /// </summary>
        private void BuildCurve(string propertyName, Type propertyType, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            if (propertyType == typeof(ColorCurve))
            {
                this.BuildColorGradient(propertyName, propertyValue, propertyType, container, instance, converter, tag);
            }
        }

        /// <summary>
        /// Builds a gradient editor for a List&lt;Color&gt; or a ColorCurve and writes the widget's
        /// value back right away, before the widget is added to propertyMaps. UpdateProperty then
        /// finds no binding, so that initial write does nothing.
        /// </summary>
        private void BuildColorGradient(string propertyName, object propertyValue, Type propertyType, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            ColorGradientWidget gradientWidget;
            // propertyType is Color for lists (the item type passed by BuildList) or ColorCurve
            // for curves, which is how the two sources are told apart.
            if (propertyType == typeof(Color))
            {
                gradientWidget = new ColorGradientWidget(propertyValue as List<Color>);
                container.PackStart(gradientWidget);
                gradientWidget.Changed -= this.ColorGradientWidget_ChangedList;
                gradientWidget.Changed += this.ColorGradientWidget_ChangedList;
                // The list form writes ColorList, the curve form below writes Colors.
                this.UpdateProperty(gradientWidget, gradientWidget.ColorList);
            }
            else if (propertyType == typeof(ColorCurve))
            {
                gradientWidget = new ColorGradientWidget(propertyValue as ColorCurve);
                container.PackStart(gradientWidget);
                gradientWidget.Changed -= this.ColorGradientWidget_Changed;
                gradientWidget.Changed += this.ColorGradientWidget_Changed;
                this.UpdateProperty(gradientWidget, gradientWidget.Colors);
            }
            else
            {
                // Any other type returns before a binding is made.
                return;
            }

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            // The binding is added last, after the initial write above.
            this.propertyMaps.Add(gradientWidget, info);
        }

        /// <summary>
        /// List rows write the widget's ColorList on each change.
        /// </summary>
        private void ColorGradientWidget_ChangedList(object sender, EventArgs e)
        {
            var widget = sender as ColorGradientWidget;
            this.UpdateProperty(widget, widget.ColorList);
        }

        /// <summary>
        /// Curve rows write the widget's Colors on each change.
        /// </summary>
        private void ColorGradientWidget_Changed(object sender, EventArgs e)
        {
            var widget = sender as ColorGradientWidget;
            this.UpdateProperty(widget, widget.Colors);
        }

        /// <summary>
        /// Edited as seconds in a float spin from 0 upward, step 1. The converter only takes effect
        /// if its Convert returns a TimeSpan.
        /// </summary>
        private void BuildTimeSpan(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            TimeSpan timeSpanValue = (TimeSpan)propertyValue;
            // Example: 1 minute 30 seconds gives 90.
            float value = (float)timeSpanValue.TotalSeconds;
            if (converter != null)
            {
                // Convert is given the seconds as a float, and its result is used only if it is a
                // TimeSpan.
                var convertedValue = converter.Convert(value);
                if (convertedValue != null && convertedValue is TimeSpan)
                {
                    var timeSpan = (TimeSpan)convertedValue;
                    value = (float)timeSpan.TotalSeconds;
                }
            }

            // Range starts at 0, so negative durations cannot be entered.
            CustomSpinButton spinValue = new CustomSpinButton(0, float.MaxValue, 1);
            spinValue.Digits = this.decimalDigits;
            spinValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            spinValue.Value = value;
            container.PackStart(spinValue);

            spinValue.ValueChanged -= this.spinTimespan_ValueChanged;
            spinValue.ValueChanged += this.spinTimespan_ValueChanged;
            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };

            // The converter is kept in the binding so UpdateProperty can apply ConvertBack.
            this.propertyMaps.Add(spinValue, info);
        }

        /// <summary>
        /// Goes through float, so sub-second precision beyond float is lost.
        /// </summary>
        private void spinTimespan_ValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomSpinButton;
            // Example: 2.5 in the spin becomes a TimeSpan of 2.5 seconds.
            TimeSpan timeValue = TimeSpan.FromSeconds((float)widget.Value);
            this.UpdateProperty(widget, timeValue);
        }

        /// <summary>
        /// Viewport in normalized units: each spin is limited to 0–1. It is laid out in two rows,
        /// X/Y then W/H, and no converter is kept.
        /// </summary>
        private void BuildViewport(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Viewport type.
            WaveEngine.Common.Graphics.Viewport viewportValue = (WaveEngine.Common.Graphics.Viewport)propertyValue;

            VBox vboxValue = new VBox();
            vboxValue.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            // The VBox holds the two rows of spins and takes the editor width.
            container.PackEnd(vboxValue);

            HBox controlValueLeft = new HBox();
            controlValueLeft.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueLeft);
            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValueLeft.PackStart(labelBoxX);
            // Range 0–1 with step 0.1.
            CustomSpinButton spinX = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = viewportValue.X,
            };
            controlValueLeft.PackStart(spinX);

            spinX.ValueChanged -= this.Viewport_ValueChanged;
            spinX.ValueChanged += this.Viewport_ValueChanged;
            // The binding carries the tag, though Viewport_ValueChanged does not read it.
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                tag = tag,
            };
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValueLeft.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = viewportValue.Y,
            };
            controlValueLeft.PackStart(spinY);

            spinY.ValueChanged -= this.Viewport_ValueChanged;
            spinY.ValueChanged += this.Viewport_ValueChanged;
            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            HBox controlValueRight = new HBox();
            controlValueRight.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueRight);

            EventBox labelBoxW = new EventBox();
            labelBoxW.HeightRequest = PropertyPanel.defaultWidgetHeight;
            // W reuses red and H reuses green, pairing width with X and height with Y.
            labelBoxW.ModifyBg(StateType.Normal, red);
            Label labelTextW = new Label("<b>W</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextW.ModifyFg(StateType.Normal, white);
            labelBoxW.Add(labelTextW);
            controlValueRight.PackStart(labelBoxW);

            CustomSpinButton spinW = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = viewportValue.Width,
            };
            controlValueRight.PackStart(spinW);

            spinW.ValueChanged -= this.Viewport_ValueChanged;
            spinW.ValueChanged += this.Viewport_ValueChanged;
            ObjectInfo infoW = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "W" },
                tag = tag,
            };
            this.propertyMaps.Add(spinW, infoW);

            EventBox labelBoxZ = new EventBox();
            labelBoxZ.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxZ.ModifyBg(StateType.Normal, green);
            Label labelTextZ = new Label("<b>H</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextZ.ModifyFg(StateType.Normal, white);
            labelBoxZ.Add(labelTextZ);
            controlValueRight.PackStart(labelBoxZ);

            CustomSpinButton spinZ = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = viewportValue.Height,
            };
            controlValueRight.PackStart(spinZ);

            spinZ.ValueChanged -= this.Viewport_ValueChanged;
            spinZ.ValueChanged += this.Viewport_ValueChanged;
            ObjectInfo infoZ = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "H" },
                tag = tag,
            };
            // All four spins share one handler and differ only in extra.
            this.propertyMaps.Add(spinZ, infoZ);
        }

        /// <summary>
        /// Replaces only the changed field and writes the whole viewport. It never triggers a tag
        /// rebuild.
        /// </summary>
        private void Viewport_ValueChanged(object sender, EventArgs e)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                var property = this.currentInstance.Properties[objectInfo.propertyName];
                // Checks the declared type exactly, so only Viewport properties are handled.
                if (property != null && property.Type == typeof(WaveEngine.Common.Graphics.Viewport))
                {
                    WaveEngine.Common.Graphics.Viewport viewportValue = (WaveEngine.Common.Graphics.Viewport)property.Value;
                    WaveEngine.Common.Graphics.Viewport updateViewport = viewportValue;

                    if (objectInfo.extra[0] == "X")
                    {
                        updateViewport.X = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Y")
                    {
                        updateViewport.Y = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "W")
                    {
                        updateViewport.Width = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "H")
                    {
                        updateViewport.Height = (float)widget.Value;
                    }

                    // Example: a stored (0, 0, 1, 1) with the W spin set to 0.5 writes (0, 0, 0.5,
                    // 1).
                    this.UpdatePropertyValueOnWaveThread(property, updateViewport);

                    if (notifyChangesEnabled && this.PropertyChanged != null)
                    {
                        this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = updateViewport, OldValue = viewportValue });
                    }
                }
            }
        }

        /// <summary>
        /// Min and max depth, each limited to 0–1. The two are not checked against each other.
        /// </summary>
        private void BuildDepthRange(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, int tag = 0)
        {
            // Unboxing needs the exact DepthRange type.
            DepthRange depthRangeValue = (DepthRange)propertyValue;
            HBox controlValue = new HBox();
            controlValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackEnd(controlValue);

            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>Min</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValue.PackStart(labelBoxX);
            // Both spins run 0–1 with step 0.1.
            CustomSpinButton spinX = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = depthRangeValue.MinDepth,
            };
            controlValue.PackStart(spinX);

            spinX.ValueChanged -= this.DepthRange_ValueChanged;
            spinX.ValueChanged += this.DepthRange_ValueChanged;
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Min" },
                tag = tag,
            };
            // extra holds "Min" or "Max" for the handler.
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Max</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValue.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(0, 1, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = depthRangeValue.MaxDepth,
            };
            controlValue.PackStart(spinY);

            spinY.ValueChanged -= this.DepthRange_ValueChanged;
            spinY.ValueChanged += this.DepthRange_ValueChanged;
            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Max" },
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);
        }

        private void DepthRange_ValueChanged(object sender, EventArgs e)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    // The stored range is read again on each change, so only the edited end
                    // changes.
                    var depthRangeValue = (DepthRange)property.Value;
                    var updateDepthRange = depthRangeValue;

                    if (objectInfo.extra[0] == "Min")
                    {
                        // Example: a stored range (0, 1) with the Min spin at 0.2 writes (0.2, 1).
                        updateDepthRange.MinDepth = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Max")
                    {
                        updateDepthRange.MaxDepth = (float)widget.Value;
                    }

                    // Writes and notifies only when the range actually changed.
                    if (depthRangeValue != updateDepthRange)
                    {
                        this.UpdatePropertyValueOnWaveThread(property, updateDepthRange);

                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = updateDepthRange, OldValue = depthRangeValue });
                        }

                        if (objectInfo.tag != 0)
                        {
                            // Tagged rows rebuild only when a change was written.
                            this.RefreshPanel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rectangle fields are ints but edited in decimal spins; the handler truncates with an
        /// (int) cast, so 3.9 becomes 3.
        /// </summary>
        private void BuildRectangle(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact Rectangle type; AddProperty unwraps Nullable<Rectangle>
            // before routing here.
            WaveEngine.Common.Math.Rectangle rectValue = (WaveEngine.Common.Math.Rectangle)propertyValue;
            VBox vboxValue = new VBox();
            vboxValue.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            container.PackEnd(vboxValue);

            HBox controlValueLeft = new HBox();
            controlValueLeft.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueLeft);
            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValueLeft.PackStart(labelBoxX);
            // Same two-row layout as the viewport, with ±9999 limits for all four fields.
            CustomSpinButton spinX = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.X,
            };
            controlValueLeft.PackStart(spinX);

            spinX.ValueChanged -= this.Rectangle_ValueChanged;
            spinX.ValueChanged += this.Rectangle_ValueChanged;
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                tag = tag,
            };
            // extra holds "X", "Y", "W" or "H", read by Rectangle_ValueChanged.
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValueLeft.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Y,
            };
            controlValueLeft.PackStart(spinY);

            spinY.ValueChanged -= this.Rectangle_ValueChanged;
            spinY.ValueChanged += this.Rectangle_ValueChanged;
            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            HBox controlValueRight = new HBox();
            controlValueRight.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueRight);

            EventBox labelBoxW = new EventBox();
            labelBoxW.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxW.ModifyBg(StateType.Normal, red);
            Label labelTextW = new Label("<b>W</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextW.ModifyFg(StateType.Normal, white);
            labelBoxW.Add(labelTextW);
            controlValueRight.PackStart(labelBoxW);

            CustomSpinButton spinW = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Width,
            };
            controlValueRight.PackStart(spinW);

            spinW.ValueChanged -= this.Rectangle_ValueChanged;
            spinW.ValueChanged += this.Rectangle_ValueChanged;
            ObjectInfo infoW = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "W" },
                tag = tag,
            };
            this.propertyMaps.Add(spinW, infoW);

            EventBox labelBoxH = new EventBox();
            labelBoxH.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxH.ModifyBg(StateType.Normal, green);
            Label labelTextH = new Label("<b>H</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextH.ModifyFg(StateType.Normal, white);
            labelBoxH.Add(labelTextH);
            controlValueRight.PackStart(labelBoxH);

            CustomSpinButton spinH = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Height,
            };
            controlValueRight.PackStart(spinH);

            spinH.ValueChanged -= this.Rectangle_ValueChanged;
            spinH.ValueChanged += this.Rectangle_ValueChanged;
            ObjectInfo infoH = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "H" },
                tag = tag,
            };
            this.propertyMaps.Add(spinH, infoH);
        }

        /// <summary>
        /// Writes one field of an integer rectangle from the spin that changed.
        /// </summary>
        private void Rectangle_ValueChanged(object sender, EventArgs e)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                var property = this.currentInstance.Properties[objectInfo.propertyName];
                // Also accepts Nullable<Rectangle>, which AddProperty renders as Rectangle when it
                // is non-null.
                if (property != null && (property.Type == typeof(WaveEngine.Common.Math.Rectangle) || Nullable.GetUnderlyingType(property.Type) == typeof(WaveEngine.Common.Math.Rectangle)))
                {
                    // Unboxing a non-null Nullable<Rectangle> value gives the Rectangle directly,
                    // since a boxed Nullable is boxed as its underlying type.
                    WaveEngine.Common.Math.Rectangle rectValue = (WaveEngine.Common.Math.Rectangle)property.Value;
                    WaveEngine.Common.Math.Rectangle updateRect = rectValue;

                    if (objectInfo.extra[0] == "X")
                    {
                        updateRect.X = (int)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Y")
                    {
                        updateRect.Y = (int)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "W")
                    {
                        // Truncation goes toward zero, so -2.5 becomes -2.
                        updateRect.Width = (int)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "H")
                    {
                        updateRect.Height = (int)widget.Value;
                    }

                    // The whole rectangle is written back even though only one field changed.
                    this.UpdatePropertyValueOnWaveThread(property, updateRect);

                    if (notifyChangesEnabled && this.PropertyChanged != null)
                    {
                        this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = updateRect, OldValue = rectValue });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the float rectangle editor, laid out like the integer one.
        /// </summary>
        private void BuildRectangleF(string propertyName, object propertyValue, HBox container, IPropertyContainer instance, IConverter converter, int tag = 0)
        {
            // Unboxing needs the exact RectangleF type.
            WaveEngine.Common.Math.RectangleF rectValue = (WaveEngine.Common.Math.RectangleF)propertyValue;
            VBox vboxValue = new VBox();
            vboxValue.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            container.PackEnd(vboxValue);

            HBox controlValueLeft = new HBox();
            controlValueLeft.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueLeft);
            var labelX = 30;
            EventBox labelBoxX = new EventBox();
            labelBoxX.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxX.ModifyBg(StateType.Normal, red);
            Label labelTextX = new Label("<b>X</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextX.ModifyFg(StateType.Normal, white);
            labelBoxX.Add(labelTextX);
            controlValueLeft.PackStart(labelBoxX);
            CustomSpinButton spinX = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.X,
            };
            controlValueLeft.PackStart(spinX);

            spinX.ValueChanged -= this.RectangleF_ValueChanged;
            spinX.ValueChanged += this.RectangleF_ValueChanged;
            ObjectInfo infoX = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "X" },
                tag = tag,
            };
            // Bound with axis "X"; the other spins use "Y", "W" and "H".
            this.propertyMaps.Add(spinX, infoX);

            EventBox labelBoxY = new EventBox();
            labelBoxY.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxY.ModifyBg(StateType.Normal, green);
            Label labelTextY = new Label("<b>Y</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextY.ModifyFg(StateType.Normal, white);
            labelBoxY.Add(labelTextY);
            controlValueLeft.PackStart(labelBoxY);

            CustomSpinButton spinY = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Y,
            };
            controlValueLeft.PackStart(spinY);

            spinY.ValueChanged -= this.RectangleF_ValueChanged;
            spinY.ValueChanged += this.RectangleF_ValueChanged;
            ObjectInfo infoY = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "Y" },
                tag = tag,
            };
            this.propertyMaps.Add(spinY, infoY);

            HBox controlValueRight = new HBox();
            controlValueRight.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            vboxValue.PackStart(controlValueRight);

            EventBox labelBoxW = new EventBox();
            labelBoxW.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxW.ModifyBg(StateType.Normal, red);
            Label labelTextW = new Label("<b>W</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };
            labelTextW.ModifyFg(StateType.Normal, white);
            labelBoxW.Add(labelTextW);
            controlValueRight.PackStart(labelBoxW);

            CustomSpinButton spinW = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Width,
            };
            controlValueRight.PackStart(spinW);

            spinW.ValueChanged -= this.RectangleF_ValueChanged;
            spinW.ValueChanged += this.RectangleF_ValueChanged;
            ObjectInfo infoW = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "W" },
                tag = tag,
            };
            this.propertyMaps.Add(spinW, infoW);

            EventBox labelBoxH = new EventBox();
            labelBoxH.HeightRequest = PropertyPanel.defaultWidgetHeight;
            labelBoxH.ModifyBg(StateType.Normal, green);
            Label labelTextH = new Label("<b>H</b>")
            {
                UseMarkup = true,
                WidthRequest = labelX,
            };

            labelTextH.ModifyFg(StateType.Normal, white);
            labelBoxH.Add(labelTextH);
            controlValueRight.PackStart(labelBoxH);

            CustomSpinButton spinH = new CustomSpinButton(-9999, 9999, 0.1f)
            {
                Digits = this.decimalDigits,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = rectValue.Height,
            };
            controlValueRight.PackStart(spinH);

            spinH.ValueChanged -= this.RectangleF_ValueChanged;
            spinH.ValueChanged += this.RectangleF_ValueChanged;
            ObjectInfo infoH = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = new string[] { "H" },
                tag = tag,
            };
            this.propertyMaps.Add(spinH, infoH);
        }

        /// <summary>
        /// Writes one field of a float rectangle from the spin that changed.
        /// </summary>
        private void RectangleF_ValueChanged(object sender, EventArgs e)
        {
            CustomSpinButton widget = sender as CustomSpinButton;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                Type type = objectInfo.instance.GetType();

                var property = this.currentInstance.Properties[objectInfo.propertyName];
                // Also accepts Nullable<RectangleF>, which AddProperty renders as RectangleF when
                // it is non-null.
                if (property != null && (property.Type == typeof(WaveEngine.Common.Math.RectangleF) || Nullable.GetUnderlyingType(property.Type) == typeof(WaveEngine.Common.Math.RectangleF)))
                {
                    // Unboxing works for the Nullable case as well, since its boxed form is the
                    // RectangleF itself.
                    WaveEngine.Common.Math.RectangleF rectValue = (WaveEngine.Common.Math.RectangleF)property.Value;
                    WaveEngine.Common.Math.RectangleF updateSize = rectValue;
                    if (objectInfo.extra[0] == "X")
                    {
                        updateSize.X = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "Y")
                    {
                        updateSize.Y = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "W")
                    {
                        updateSize.Width = (float)widget.Value;
                    }
                    else if (objectInfo.extra[0] == "H")
                    {
                        updateSize.Height = (float)widget.Value;
                    }

                    // Written as a float rectangle, so no truncation happens here.
                    this.UpdatePropertyValueOnWaveThread(property, updateSize);

                    if (notifyChangesEnabled && this.PropertyChanged != null)
                    {
                        this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = updateSize, OldValue = rectValue });
                    }
                }
            }
        }

        /// <summary>
        /// The slider shows as many decimals as the step has in its ToString form. Example: step
        /// 0.05 shows 2 decimals, and step 1 shows 1. The value must be a float.
        /// </summary>
        private void RenderPropertyAsSlider(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsSlider sliderProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            // The row is packed into panel before it is filled, so rows keep the order in which
            // their renderers run.
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            float value = (float)propertyValue;
            var splittedStep = sliderProperty.Step.ToString().Split('.');
            var decimales = 1;
            if (splittedStep.Length > 1)
            {
                decimales = splittedStep.Last().Length;
            }

            // Min, Max and Step come from the attribute; Value is set in the initializer, before
            // ValueChanged is connected.
            CustomHScale sliderValue = new CustomHScale(sliderProperty.Min, sliderProperty.Max, sliderProperty.Step)
            {
                Digits = decimales,
                DrawValue = true,
                ValuePos = PositionType.Left,
                WidthRequest = PropertyPanel.defaultWidgetValueWidth,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = value,
            };

            container.PackStart(sliderValue);

            sliderValue.ValueChanged -= this.sliderValue_ValueChanged;
            sliderValue.ValueChanged += this.sliderValue_ValueChanged;

            // No converter is stored for sliders.
            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(sliderValue, info);
        }

        /// <summary>
        /// The value is unboxed as int, so the property must be an int. NBits sets how many bits
        /// the widget shows.
        /// </summary>
        private void RenderPropertyAsBitwise(string propertyName, object propertyValue, object instance, RenderPropertyAsBitwise bitwiseProperty, int tag = 0)
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            // Uses the raw property name; CustomPropertyName and tooltip are not applied to
            // bitwise rows.
            Label label = new Label(propertyName);
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            // Unboxing as int requires an int property.
            var bitwiseWidget = new BitWiseWidget((int)propertyValue, bitwiseProperty.NBits);
            bitwiseWidget.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            bitwiseWidget.ValueChanged -= this.bitwiseWidget_ValueChanged;
            bitwiseWidget.ValueChanged += this.bitwiseWidget_ValueChanged;
            container.PackStart(bitwiseWidget);

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(bitwiseWidget, info);
        }

        /// <summary>
        /// The widget passes the new int directly, and it is written through UpdateProperty.
        /// </summary>
        private void bitwiseWidget_ValueChanged(object sender, int newValue)
        {
            this.UpdateProperty(sender as BitWiseWidget, newValue);
        }

        /// <summary>
        /// Combo of the allowed integer values. The current value is matched by its string form.
        /// </summary>
        private void RenderPropertyAsSquare(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsSquare inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            var combobox = Gtk.ComboBox.NewText();

            int activeIndex = 0;
            bool updatingActive = false;
            // Values are enumerated as ints in the attribute's order, which is also the combo
            // order.
            foreach (int dValue in inputProperty.Values)
            {
                combobox.AppendText(dValue.ToString());
                if (!updatingActive)
                {
                    if (propertyValue.ToString() != dValue.ToString())
                    {
                        activeIndex++;
                    }
                    else
                    {
                        updatingActive = true;
                    }
                }
            }

            // If the current value is not among Values, the index ends one past the last entry.
            combobox.Active = activeIndex;
            combobox.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(combobox);
            container.Add(combobox);

            combobox.Changed -= this.combo_Square_Changed;
            combobox.Changed += this.combo_Square_Changed;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(combobox, info);
        }

        /// <summary>
        /// Narrows the slider's double to float to match the property's type.
        /// </summary>
        private void sliderValue_ValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomHScale;
            this.UpdateProperty(widget, (float)widget.Value);
        }

        /// <summary>
        /// Integer spin bounded by MinLimit and MaxLimit. The value must be a boxed int.
        /// </summary>
        private void RenderPropertyAsInput(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsInput inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);
            int value = (int)propertyValue;
            // Digits 0 hides decimals; MinLimit and MaxLimit bound the spin.
            CustomSpinButton spinValue = new CustomSpinButton(inputProperty.MinLimit, inputProperty.MaxLimit, 1)
            {
                Digits = 0,
                WidthRequest = PropertyPanel.defaultWidgetValueWidth,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = value,
            };
            container.PackStart(spinValue);

            spinValue.ValueChanged -= this.spinValue_ValueChanged;
            spinValue.ValueChanged += this.spinValue_ValueChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(spinValue, info);
        }

        /// <summary>
        /// Passes the attribute's limits through. No converter is used for this row.
        /// </summary>
        private void RenderPropertyAsVector2Input(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsVector2Input inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            // The label uses the property name, not renderName.
            Label label = new Label(propertyName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            // The attribute's limits flow into BuildVector2Control; the converter argument is
            // null.
            this.BuildVector2Control(propertyName, propertyValue, container, instance, inputProperty, null, tag);
        }

        /// <summary>
        /// Casts to int because this handler serves only RenderPropertyAsInput rows.
        /// </summary>
        private void spinValue_ValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomSpinButton;
            this.UpdateProperty(widget, (int)widget.Value);
        }

        /// <summary>
        /// Float spin bounded by the attribute limits. The converter is used both to display the
        /// value and, through UpdateProperty, to write it back.
        /// </summary>
        private void RenderPropertyAsFInput(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsFInput inputProperty, IConverter converter = null, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);
            // Unboxing as float requires a float property.
            float value = (float)propertyValue;
            if (converter != null)
            {
                var convertedValue = converter.Convert(value);
                if (convertedValue != null && convertedValue is float)
                {
                    value = (float)convertedValue;
                }
            }

            // Limits from the attribute, step 0.1, digits from the preference.
            CustomSpinButton spinValue = new CustomSpinButton(inputProperty.MinLimit, inputProperty.MaxLimit, 0.1f)
            {
                Digits = this.decimalDigits,
                WidthRequest = PropertyPanel.defaultWidgetValueWidth,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                Value = value,
            };

            container.PackStart(spinValue);

            spinValue.ValueChanged -= this.spinValue_FValueChanged;
            spinValue.ValueChanged += this.spinValue_FValueChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(spinValue, info);
        }

        /// <summary>
        /// Narrows the spin's double to float and writes through UpdateProperty, where the
        /// converter applies.
        /// </summary>
        private void spinValue_FValueChanged(object sender, EventArgs e)
        {
            var widget = sender as CustomSpinButton;
            this.UpdateProperty(widget, (float)widget.Value);
        }

        /// <summary>
        /// Multi-line text. Every buffer change is written at once through UpdateProperty.
        /// </summary>
        private void RenderPropertyAsTextBox(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsTextBox inputProperty, int tag = 0, string tooltip = "")
        {
            var container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            var labelContainer = new Label(labelName);
            labelContainer.TooltipText = tooltip;
            labelContainer.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            labelContainer.SetAlignment(0, 0.5f);

            container.PackStart(labelContainer);
            // as leaves textValue null when the value is not a string.
            var textValue = propertyValue as string;

            var scrolledWindow = new ScrolledWindow();
            scrolledWindow.VscrollbarPolicy = PolicyType.Automatic;
            scrolledWindow.HscrollbarPolicy = PolicyType.Automatic;

            var textViewValue = new TextView();
            // Buffer.Text is set before the Changed handler is attached, so the initial text is
            // not written back.
            textViewValue.Buffer.Text = textValue;
            textViewValue.BorderWidth = 1;
            textViewValue.Editable = true;
            textViewValue.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, 60);

            scrolledWindow.Add(textViewValue);

            container.PackStart(scrolledWindow);

            // The handler is a lambda, so it cannot be removed by name like the others; it goes
            // away with the buffer.
            textViewValue.Buffer.Changed += ((e, a) => this.UpdateProperty(textViewValue, textViewValue.Buffer.Text));
            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(textViewValue, info);
        }

        /// <summary>
        /// Text entry plus a chooser button. The button handlers find the entry as the first child
        /// of the button's parent box, so the entry must stay packed first.
        /// </summary>
        private void RenderPropertyAsPath(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsPath inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            HBox entryContainer = new HBox();
            entryContainer.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            container.PackStart(entryContainer);

            // The entry uses entryValue_Changed, so typed text and picked paths both write through
            // UpdateProperty.
            Entry entryValue = new Entry((string)propertyValue);
            entryContainer.PackStart(entryValue);

            var buttonFile = new Gtk.Button("Choose");
            entryContainer.PackStart(buttonFile, false, false, 0);

            entryValue.Changed -= this.entryValue_Changed;
            entryValue.Changed += this.entryValue_Changed;

            // Folder paths open the folder chooser; every other path type opens the file chooser.
            if (inputProperty.Type == WaveEngine.Common.Attributes.RenderPropertyAsPath.PathType.Folder)
            {
                buttonFile.Clicked -= this.folderButton_Clicked;
                buttonFile.Clicked += this.folderButton_Clicked;
            }
            else
            {
                buttonFile.Clicked -= this.fileButton_Clicked;
                buttonFile.Clicked += this.fileButton_Clicked;
            }
            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            // Only the entry is bound; the button reaches the value by setting the entry's text.
            this.propertyMaps.Add(entryValue, info);
        }

        /// <summary>
        /// Opens a modal file chooser and puts the picked file into the row's entry.
        /// </summary>
        private void fileButton_Clicked(object sender, EventArgs e)
        {
            var widget = sender as Gtk.Button;

            // Toplevel is cast to a Window so the dialog is parented to the editor window.
            FileChooserDialog fileDialog = new FileChooserDialog("Choose file", (Gtk.Window)this.Toplevel, FileChooserAction.Open);

            fileDialog.AddButton("Cancel", (int)Gtk.ResponseType.Cancel);
            fileDialog.AddButton("Open", (int)Gtk.ResponseType.Ok);

            fileDialog.SelectMultiple = false;

            // Run blocks until the user responds.
            int response = fileDialog.Run();

            if (response == (int)Gtk.ResponseType.Ok && !string.IsNullOrEmpty(fileDialog.Filename))
            {
                var vbox = ((Gtk.Widget)widget).Parent as HBox;
                if (vbox != null)
                {
                    var entryValue = vbox.Children[0] as Entry;
                    if (entryValue != null)
                    {
                        // Setting Text fires the entry's Changed handler, which performs the
                        // actual write.
                        entryValue.Text = fileDialog.Filename;
                    }
                }
            }

            // The dialog is destroyed whether or not a file was picked.
            fileDialog.Destroy();
        }

        /// <summary>
        /// Same flow as the file chooser, in SelectFolder mode.
        /// </summary>
        private void folderButton_Clicked(object sender, EventArgs e)
        {
            var widget = sender as Gtk.Button;

            FileChooserDialog fileDialog = new FileChooserDialog("Choose file", (Gtk.Window)this.Toplevel, FileChooserAction.SelectFolder);

            fileDialog.AddButton("Cancel", (int)Gtk.ResponseType.Cancel);
            fileDialog.AddButton("Open", (int)Gtk.ResponseType.Ok);

            fileDialog.SelectMultiple = false;

            int response = fileDialog.Run();

            if (response == (int)Gtk.ResponseType.Ok && !string.IsNullOrEmpty(fileDialog.Filename))
            {
                var vbox = ((Gtk.Widget)widget).Parent as HBox;
                if (vbox != null)
                {
                    var entryValue = vbox.Children[0] as Entry;
                    if (entryValue != null)
                    {
                        // The chosen folder path reaches the property through the entry's Changed
                        // handler.
                        entryValue.Text = fileDialog.Filename;
                    }
                }
            }

            fileDialog.Destroy();
        }

        /// <summary>
        /// Label height 58 fits the thumbnail buttons. Strings become asset pickers; a material
        /// Dictionary&lt;string,string&gt; becomes the map button. Any other combination leaves
        /// only the label.
        /// </summary>
        private void RenderPropertyAsAsset(string propertyName, string labelName, object propertyValue, Type propertyType, IPropertyContainer instance, RenderPropertyAsAsset inputProperty, string tooltip)
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, 58);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            // Compares the declared type, so only exact string and dictionary types match these
            // branches.
            if (propertyType == typeof(string))
            {
                this.BuildAssetPath(propertyName, propertyValue, instance, inputProperty, container);
            }
            else if (propertyType == typeof(Dictionary<string, string>) && inputProperty.Type == AssetType.Material)
            {
                // The material map button is bound without a converter.
                this.BuildMaterialDictionary(propertyName, instance, container, null);
            }
        }

        /// <summary>
        /// Builds a thumbnail button for an asset path. extra[0] holds the attribute's OutputIndex,
        /// which picks the chosen asset's export path. A type not listed leaves bAssetName null.
        /// </summary>
        private void BuildAssetPath(string propertyName, object propertyValue, IPropertyContainer instance, RenderPropertyAsAsset inputProperty, HBox container, int tag = 0)
        {
            string name = "< Empty >";
            string path = string.Empty;
            IconTextButton bAssetName = null;
            Pixbuf icon = null;
            // The value must be a string; a null path keeps the "< Empty >" name.
            path = (string)propertyValue;
            if (!string.IsNullOrEmpty(path))
            {
                // Example: "Content/Models/ship.fbx" shows as "ship".
                name = System.IO.Path.GetFileNameWithoutExtension(path);
            }

            switch (inputProperty.Type)
            {
                case AssetType.Model:
                    // Models without a found asset or thumbnail fall back to the shared model
                    // icon.
                    var modelVM = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    if (modelVM != null && modelVM.Model.Thumbnail != null)
                    {
                        icon = PixbufHelper.FromColorArray(modelVM.Model.Thumbnail, 0.5f);
                    }
                    else
                    {
                        icon = PropertyPanel.modelIcon;
                    }

                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    // The lambda captures bAssetName and the attribute, so the click handler has
                    // the filter and output index at hand.
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.Material:
                    var materialVM = WaveEditorServices.ProjectService.GetMaterialByPath(path, true);
                    if (materialVM != null && materialVM.Model.Thumbnail != null)
                    {
                        icon = PixbufHelper.FromColorArray(materialVM.Model.Thumbnail, 0.5f);
                    }

                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    // Materials use OnMaterialClicked, which writes the material's ExportPath
                    // instead of an ExportPaths entry.
                    bAssetName.Clicked += this.OnMaterialClicked;
                    break;
                case AssetType.Texture2D:
                    // Texture thumbnails are read when the asset is found; otherwise the button
                    // has no icon.
                    var texture2D = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    if (texture2D != null)
                    {
                        icon = PixbufHelper.FromColorArray(texture2D.Model.Thumbnail, 0.5f);
                    }

                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.CubeTexture:
                case AssetType.SpriteSheet:
                    var cubeTexture = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    if (cubeTexture != null)
                    {
                        icon = PixbufHelper.FromColorArray(cubeTexture.Model.Thumbnail, 0.5f);
                    }

                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.RenderTexture:
                    var renderTextVM = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    if (renderTextVM != null)
                    {
                        icon = PixbufHelper.FromColorArray(renderTextVM.Thumbnail, 0.5f);
                    }

                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.Sound:
                    var sounModel = WaveEditorServices.ProjectService.GetAssetByPath(path);

                    // Sound, font, prefab and unknown assets always show their fixed icon; the
                    // asset lookup does not change the image.
                    icon = PropertyPanel.soundIcon;
                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.Font:
                    var fontModel = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    icon = PropertyPanel.fontIcon;
                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.Prefab:
                    var prefabModel = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    icon = PropertyPanel.prefabIcon;
                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
                case AssetType.Unknown:
                    var unknowModel = WaveEditorServices.ProjectService.GetAssetByPath(path);
                    icon = PropertyPanel.unknowIcon;
                    bAssetName = new IconTextButton(icon, name);
                    bAssetName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
                    container.PackStart(bAssetName);
                    bAssetName.Clicked += (a, e) => this.OnAssetClicked(bAssetName, inputProperty);
                    break;
            }

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
                extra = new string[] { inputProperty.OutputIndex.ToString() },
            };
            this.propertyMaps.Add(bAssetName, info);
        }

        /// <summary>
        /// Builds the "&lt; dictionary &gt;" button bound to a string map property.
        /// </summary>
        private void BuildMaterialDictionary(string propertyName, IPropertyContainer instance, HBox container, IConverter converter, int tag = 0)
        {
            var button = new Gtk.Button("< dictionary >");
            button.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(button);

            button.Clicked -= this.bDictionaryStringMaterial_Clicked;
            button.Clicked += this.bDictionaryStringMaterial_Clicked;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                converter = converter,
                tag = tag,
            };
            this.propertyMaps.Add(button, info);
        }

        /// <summary>
        /// Opens a material explorer and writes the chosen material's export path.
        /// </summary>
        private void OnMaterialClicked(object sender, EventArgs e)
        {
            var bAssetName = sender as IconTextButton;
            // A new explorer is created on every click; its CurrentSelected handler does the write
            // and then destroys it.
            FloatingExplorerDialog floatingExplorer = new FloatingExplorerDialog(AssetType.Material, this.Toplevel as Gtk.Window, null);
            floatingExplorer.CurrentSelected += (s, o) =>
            {
                var materialAsset = o as MaterialVM;
                ObjectInfo objectInfo = this.propertyMaps[bAssetName];
                Type type = objectInfo.instance.GetType();
                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    var oldPath = property.Value as string;
                    string newPath = null;
                    // A material whose file no longer exists on disk clears the value, like an
                    // empty pick.
                    if (materialAsset != null && File.Exists(materialAsset.FullPath))
                    {
                        if (this.propertyMaps.ContainsKey(bAssetName))
                        {
                            // The ExportPath is stored, not the source file path.
                            newPath = materialAsset.ExportPath;
                            bAssetName.Text = materialAsset.Name;

                            var bytes = materialAsset.Model.Thumbnail;
                            bAssetName.Icon = PixbufHelper.FromColorArray(bytes, 0.5f);
                        }
                    }
                    else
                    {
                        bAssetName.Text = "< Empty >";
                        bAssetName.Icon = null;
                    }

                    // newPath stays null when nothing valid was picked, which clears the property.
                    this.UpdatePropertyValueOnWaveThread(property, newPath);

                    if (notifyChangesEnabled && this.PropertyChanged != null)
                    {
                        this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = newPath, OldValue = oldPath });
                    }
                }

                // The explorer is destroyed after the write, whatever was picked.
                floatingExplorer.Destroy();
            };
            floatingExplorer.ShowAll();
        }

        /// <summary>
        /// Picks an asset in a floating explorer. ExtensionFilter uses '|' as separator. The chosen
        /// item decides what is written: a ModelType goes into the instance's "ModelType" property,
        /// a prefab writes its relative path, and any other asset writes ExportPaths[OutputIndex].
        /// A missing or short asset clears the value. The panel is rebuilt afterwards.
        /// </summary>
        private void OnAssetClicked(IconTextButton sender, RenderPropertyAsAsset inputProperty)
        {
            var bAssetName = sender;

            string[] filter = null;
            if (!string.IsNullOrEmpty(inputProperty.ExtensionFilter))
            {
                try
                {
                    // Example: "*.png|*.jpg" becomes two filters.
                    filter = inputProperty.ExtensionFilter.Split('|');
                }
                catch (Exception e)
                {
                    WaveEditorServices.LogService.TraceError("FileFilter", e.Message);
                }
            }

            FloatingExplorerDialog floatingExplorer = new FloatingExplorerDialog(inputProperty.Type, this.Toplevel as Gtk.Window, filter);
            floatingExplorer.CurrentSelected += (s, o) =>
            {
                // The binding is checked again because the panel may have been rebuilt while the
                // explorer was open.
                if (this.propertyMaps.ContainsKey(bAssetName))
                {
                    ObjectInfo objectInfo = this.propertyMaps[bAssetName];
                    var property = this.currentInstance.Properties[objectInfo.propertyName];
                    if (property != null)
                    {
                        var oldPath = property.Value as string;
                        string newPath = null;

                        if (o is ModelType)
                        {
                            var modelTypeProperty = this.currentInstance.Properties["ModelType"];
                            if (modelTypeProperty != null)
                            {
                                this.UpdatePropertyValueOnWaveThread(modelTypeProperty, o);
                            }

                            bAssetName.Text = o.ToString();
                            bAssetName.Icon = modelIcon;
                        }
                        else if (o is PrefabVM)
                        {
                            var prefabVM = o as PrefabVM;
                            if (prefabVM != null && !string.IsNullOrEmpty(prefabVM.RelativePath))
                            {
                                this.UpdatePropertyValueOnWaveThread(property, prefabVM.RelativePath);
                            }

                            bAssetName.Text = o.ToString();
                            bAssetName.Icon = prefabIcon;
                        }
                        else
                        {
                            var assetVM = o as AssetVM;

                            // Example: OutputIndex 1 with two export paths picks the second; with
                            // only one path the value is cleared.
                            var index = int.Parse(objectInfo.extra[0]);
                            if (assetVM != null && assetVM.ExportPaths.Count > index)
                            {
                                newPath = assetVM.ExportPaths[index].Path;
                                this.UpdatePropertyValueOnWaveThread(property, assetVM.ExportPaths[index].Path);

                                bAssetName.Text = assetVM.Name;
                                // Thumbnail errors are swallowed so the pick still succeeds with
                                // the previous icon.
                                try
                                {
                                    bAssetName.Icon = PixbufHelper.FromColorArray(assetVM.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                this.UpdatePropertyValueOnWaveThread(property, null);
                                bAssetName.Text = "< Empty >";
                                bAssetName.Icon = null;
                            }
                        }

                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = newPath, OldValue = oldPath });
                        }
                    }
                }

                floatingExplorer.Destroy();
                // Rebuilt after the explorer is gone so the new value shows everywhere, including
                // rows tied to it.
                this.RefreshPanel();
            };
            floatingExplorer.ShowAll();
        }

        /// <summary>
        /// The button shows a string path, an Entity's path, or "&lt; Empty &gt;". extra holds
        /// ComponentsFilter so the explorer lists only matching entities.
        /// </summary>
        private void RenderPropertyAsEntity(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsEntity inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, 58);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);
            string name;
            if (propertyValue is string)
            {
                // String entity properties show their stored path as is.
                name = propertyValue as string;
            }
            else if (propertyValue is Entity)
            {
                // Entities show their EntityPath.
                name = (propertyValue as Entity).EntityPath;
            }
            else
            {
                name = "< Empty >";
            }

            var bEntityName = new IconTextButton(PropertyPanel.modelIcon, name);
            bEntityName.Text = name;
            bEntityName.SetSizeRequest(PropertyPanel.defaultWidgetValueWidth, PropertyPanel.defaultWidgetHeight);
            container.PackStart(bEntityName);

            bEntityName.Clicked -= this.bEntity_Clicked;
            bEntityName.Clicked += this.bEntity_Clicked;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                extra = inputProperty.ComponentsFilter,
                tag = tag,
            };
            // extra carries the ComponentsFilter for the explorer.
            this.propertyMaps.Add(bEntityName, info);
        }

        /// <summary>
        /// Entity properties store the entity itself. String properties store a path, relative to
        /// the owning component's entity when the selection belongs to a component, and absolute
        /// otherwise.
        /// </summary>
        private void bEntity_Clicked(object sender, EventArgs e)
        {
            var bEntityName = sender as IconTextButton;
            if (this.propertyMaps.ContainsKey(bEntityName))
            {
                var objectInfo = this.propertyMaps[bEntityName];
                // The component filter in extra restricts which entities the explorer lists.
                FloatingExplorerDialog floatingExplorer = new FloatingExplorerDialog(AssetType.Entity, this.Toplevel as Gtk.Window, objectInfo.extra);
                floatingExplorer.CurrentSelected += (s, o) =>
                {
                    if (this.propertyMaps.ContainsKey(bEntityName))
                    {
                        ObjectInfo currentInfo = this.propertyMaps[bEntityName];
                        Type type = currentInfo.instance.GetType();
                        // as gives null for rows that are not entity properties, and then nothing
                        // is written.
                        var property = this.currentInstance.Properties[currentInfo.propertyName] as PropertyEntityVM;
                        if (property != null)
                        {
                            var entity = o as EntityVM;
                            if (entity != null)
                            {
                                var oldValue = property.Value;
                                object newValue = null;
                                string newValueName;
                                // The declared type decides: Entity stores the object itself,
                                // anything else a string path.
                                if (property.Type == typeof(Entity))
                                {
                                    newValue = entity.Model.Entity;
                                    newValueName = entity.EntityPath;
                                }
                                else
                                {
                                    ComponentVM componentVM = null;
                                    if (this.currentInstance is ComponentVM)
                                    {
                                        componentVM = this.currentInstance as ComponentVM;
                                    }
                                    else if (this.currentInstance is IRootContent)
                                    {
                                        // For nested containers, IRootContent gives the root
                                        // ComponentVM whose owner is the base entity.
                                        componentVM = (this.currentInstance as IRootContent).RootContainer as ComponentVM;
                                    }

                                    if (componentVM != null)
                                    {
                                        var ownerEntityVM = componentVM.Owner;
                                        // Relative to the owner entity; with no owner the value
                                        // becomes null.
                                        newValue = ownerEntityVM != null ? EntityPathHelper.RelativePathFromEntity(entity.Model.Entity, ownerEntityVM.Model.Entity) : null;
                                    }
                                    else
                                    {
                                        newValue = entity.EntityPath;
                                    }

                                    newValueName = newValue as string;
                                }

                                this.UpdatePropertyValueOnWaveThread(property, newValue);

                                if (notifyChangesEnabled && this.PropertyChanged != null)
                                {
                                    this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = newValue, OldValue = oldValue });
                                }

                                // Path.GetFileName keeps only the text after the last directory
                                // separator.
                                bEntityName.Text = System.IO.Path.GetFileName(newValueName);
                                bEntityName.Icon = modelIcon;
                            }
                            else
                            {
                                // A pick that is not an entity clears the value; no
                                // PropertyChanged is raised for that.
                                this.UpdatePropertyValueOnWaveThread(property, null);
                                bEntityName.Text = "< Empty >";
                                bEntityName.Icon = null;
                            }
                        }
                    }

                    floatingExplorer.Destroy();
                };
                floatingExplorer.ShowAll();
            }
        }

        /// <summary>
        /// Only lists of reference types are handled. The attribute names public methods on the
        /// instance that are bound into delegates for selecting, adding, removing, updating and
        /// selection changes. Each method must take a single item of the list's item type.
        /// </summary>
        private void RenderPropertyAsList(PropertyListVM property, IPropertyContainer instance, RenderPropertyAsList input, int tag, string tooltip = null)
        {
            var itemsType = property.Type.GetGenericArguments()[0];

            // Lists of value types, such as List<int>, get no row.
            if (!itemsType.IsClass)
            {
                return;
            }

            VBox buttonsContainer = new VBox();
            this.panel.PackStart(buttonsContainer, false, false, 2);

            Label label = new Label(property.Name);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            buttonsContainer.PackStart(label);

            Func<IEnumerable<object>> itemsToSelect = null;
            if (!string.IsNullOrEmpty(input.ItemsToSelect))
            {
                // ItemsToSelect must be a public instance method with no parameters that returns
                // IEnumerable<object>.
                MethodInfo itemsToSelectMethodInfo = this.currentInstance.Instance.GetType().GetMethod(input.ItemsToSelect, BindingFlags.Public | BindingFlags.Instance);
                // Compiled into a delegate bound to the current instance object, so later calls
                // query it live.
                itemsToSelect = Expression.Lambda<Func<IEnumerable<object>>>(Expression.Call(Expression.Constant(this.currentInstance.Instance), itemsToSelectMethodInfo)).Compile();
            }

            Delegate addItemAction = null;
            if (!string.IsNullOrEmpty(input.AddItemAction))
            {
                MethodInfo addItemMethodInfo = this.currentInstance.Instance.GetType().GetMethod(input.AddItemAction);
                // Example: for List<Light> the delegate type is Action<Light>, and the named
                // method must take one Light.
                Type addDelegateType = typeof(Action<>).MakeGenericType(itemsType);
                // ?. leaves the add action null when no method of that name is found.
                addItemAction = addItemMethodInfo?.CreateDelegate(addDelegateType, this.currentInstance.Instance);
            }

            Delegate removeItemAction = null;
            if (!string.IsNullOrEmpty(input.RemoveItemAction))
            {
                MethodInfo removeItemMethodInfo = this.currentInstance.Instance.GetType().GetMethod(input.RemoveItemAction);
                Type removeDelegateType = typeof(Action<>).MakeGenericType(itemsType);
                removeItemAction = removeItemMethodInfo.CreateDelegate(removeDelegateType, this.currentInstance.Instance);
            }

            Delegate updateItemAction = null;
            if (!string.IsNullOrEmpty(input.UpdateItemAction))
            {
                MethodInfo updateItemMethodInfo = this.currentInstance.Instance.GetType().GetMethod(input.UpdateItemAction);
                Type updateDelegateType = typeof(Action<>).MakeGenericType(itemsType);
                updateItemAction = updateItemMethodInfo.CreateDelegate(updateDelegateType, this.currentInstance.Instance);
            }

            Delegate selectionChangedItemAction = null;
            if (!string.IsNullOrEmpty(input.SelectionChangedItemAction))
            {
                MethodInfo selectionChangedItemMethodInfo = this.currentInstance.Instance.GetType().GetMethod(input.SelectionChangedItemAction);
                Type updateDelegateType = typeof(Action<>).MakeGenericType(itemsType);
                selectionChangedItemAction = selectionChangedItemMethodInfo.CreateDelegate(updateDelegateType, this.currentInstance.Instance);
            }

            var widget = new ListWidget(
                                     property,
                                     itemsType,
                                     input.IsReorderable,
                                     input.IsItemEditable,
                                     input.UseNameKey,
                                     input.ShowOrder,
                                     input.Legend,
                                     input.SelectItemTitle,
                                     this.currentInstance,
                                     itemsToSelect,
                                     input.CanDeleteItem,
                                     addItemAction,
                                     removeItemAction,
                                     updateItemAction,
                                     selectionChangedItemAction);

            buttonsContainer.PackStart(widget);

            widget.Changed -= this.ListWidget_Changed;
            widget.Changed += this.ListWidget_Changed;

            widget.PropertyChanged -= this.Cascade_PropertyChanged;
            // Nested edits inside the list widget are passed on through this panel's event.
            widget.PropertyChanged += this.Cascade_PropertyChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = property.Name,
                tag = tag,
            };
            // Bound with tag; ListWidget_Changed writes the widget's Model through UpdateProperty.
            this.propertyMaps.Add(widget, info);
        }

        /// <summary>
        /// Passes PropertyChanged from nested editors up with the original sender, under the same
        /// notify flag.
        /// </summary>
        private void Cascade_PropertyChanged(object sender, PropertyChangedHandler e)
        {
            // Forwards under the same flag as the panel's own notifications.
            if (notifyChangesEnabled && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Writes the list widget's Model as the new property value.
        /// </summary>
        private void ListWidget_Changed(object sender, EventArgs e)
        {
            var widget = sender as ListWidget;
            this.UpdateProperty(widget, widget.Model);
        }

        private void RenderPropertyAsAnimationList(string propertyName, object propertyValue, IPropertyContainer instance, RenderPropertyAsAnimationList inputProperty, int tag = 0)
        {
            Widget widget = null;
            // Only dictionaries of SpriteSheetAnimation get a widget, and the instance is cast to
            // SpriteSheetModel; otherwise nothing is added.
            if (propertyValue is Dictionary<string, WaveEngine.Framework.Graphics.SpriteSheetAnimation>)
            {
                var animationListWidget2D = new AnimationList2D(propertyValue as Dictionary<string, WaveEngine.Framework.Graphics.SpriteSheetAnimation>, instance.Instance as SpriteSheetModel);
                // Subscribed with += only; each rebuild makes a new widget, so subscriptions do
                // not pile up on one object.
                animationListWidget2D.ValueChanged += this.OnAnimationListChanged2D;
                widget = animationListWidget2D;
            }

            if (widget != null)
            {
                this.panel.PackStart(widget, false, false, 2);

                ObjectInfo info = new ObjectInfo
                {
                    instance = instance,
                    propertyName = propertyName,
                    tag = tag,
                };
                this.propertyMaps.Add(widget, info);
            }
        }

        /// <summary>
        /// Writes the animation widget's Model through UpdateProperty.
        /// </summary>
        private void OnAnimationListChanged2D(object sender, EventArgs e)
        {
            AnimationList2D widget = sender as AnimationList2D;
            this.UpdateProperty(widget, widget.Model);
        }

        /// <summary>
        /// Matches layers by Id to set the initial selection. The change handler maps the chosen
        /// name back to an Id, so layer names should be unique.
        /// </summary>
        private void RenderPropertyAsLayer(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsLayer inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            var layers = PropertyPanel.GetCurrentsLayers();

            var combobox = Gtk.ComboBox.NewText();

            int activeIndex = 0;
            bool updatingActive = false;
            // The stored value is a layer Id, unboxed as int.
            var layer = (int)propertyValue;
            foreach (RenderLayerDescription l in layers)
            {
                combobox.AppendText(l.Name);
                if (!updatingActive)
                {
                    if (layer != l.Id)
                    {
                        activeIndex++;
                    }
                    else
                    {
                        updatingActive = true;
                    }
                }
            }

            // A value matching no layer Id leaves the index one past the last entry.
            combobox.Active = activeIndex;
            combobox.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
            container.Add(combobox);

            combobox.Changed -= this.comboLayers_Changed;
            combobox.Changed += this.comboLayers_Changed;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(combobox, info);
        }

        /// <summary>
        /// Reads the render layers from the current project's settings.
        /// </summary>
        private static List<RenderLayerDescription> GetCurrentsLayers()
        {
            var currentProject = WaveEditorServices.ProjectService.CurrentProject;
            if (currentProject != null)
            {
                // Returns the project's own list, not a copy.
                return currentProject.GameInfo.Settings.RenderLayers;
            }

            // No project gives an empty list, so the combo has no entries.
            return new List<RenderLayerDescription>();
        }

        private void comboLayers_Changed(object sender, EventArgs e)
        {
            Gtk.ComboBox combobox = sender as Gtk.ComboBox;
            var layers = PropertyPanel.GetCurrentsLayers();
            var selectedLayer = combobox.ActiveText;
            // Example: if two layers are named "UI", the first one's Id is always written.
            var newLayer = layers.Where(l => l.Name == selectedLayer).FirstOrDefault();
            // No match, as with an empty combo, writes nothing.
            if (newLayer != null)
            {
                this.UpdateProperty(combobox, newLayer.Id);
            }
        }

        /// <summary>
        /// Options come from the instance property named by CollectionSource, which must be an
        /// IEnumerable&lt;string&gt;. A leading empty entry is selected when the value is null.
        /// </summary>
        private void RenderPropertyAsSelector(string propertyName, string labelName, object propertyValue, IPropertyContainer instance, RenderPropertyAsSelector inputProperty, int tag = 0, string tooltip = "")
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);

            // The source property must belong to the shown container.
            var collectionVM = this.currentInstance.Properties[inputProperty.CollectionSource] as PropertyVM;
            if (collectionVM != null)
            {
                var collection = collectionVM.Value;

                if (collection is IEnumerable<string>)
                {
                    var items = (collection as IEnumerable<string>).ToList();
                    // The empty first entry lets the user clear the choice; choosing it writes an
                    // empty string, not null.
                    items.Insert(0, string.Empty);
                    var combobox = Gtk.ComboBox.NewText();

                    int activeIndex = 0;
                    bool updatingActive = false;
                    foreach (string dValue in items)
                    {
                        combobox.AppendText(dValue);
                        if (!updatingActive)
                        {
                            // A null value stops at index 0 on the first pass; a value missing
                            // from the list ends one past the last entry.
                            if (propertyValue != null && propertyValue.ToString() != dValue)
                            {
                                activeIndex++;
                            }
                            else
                            {
                                updatingActive = true;
                            }
                        }
                    }

                    combobox.Active = activeIndex;
                    combobox.WidthRequest = PropertyPanel.defaultWidgetValueWidth;
                    container.Add(combobox);

                    combobox.Changed -= this.selector_Changed;
                    combobox.Changed += this.selector_Changed;

                    ObjectInfo info = new ObjectInfo
                    {
                        instance = instance,
                        propertyName = propertyName,
                        extra = new string[] { inputProperty.CollectionSource },
                        tag = tag
                    };
                    this.propertyMaps.Add(combobox, info);
                }
            }
        }

        /// <summary>
        /// Writes the selected text through UpdateProperty.
        /// </summary>
        private void selector_Changed(object sender, EventArgs e)
        {
            Gtk.ComboBox combobox = sender as Gtk.ComboBox;
            this.UpdateProperty(combobox, combobox.ActiveText);
        }

        private void RenderPropertyAsObject(PropertyObjectVM property, IPropertyContainer instance, RenderPropertyAsObject inputProperty, int tag = 0)
        {
            var widget = new ObjectFieldWidget(property);

            // RefreshInstance reports a replaced object, which OnObjectChanged writes back.
            widget.RefreshInstance += this.OnObjectChanged;

            this.panel.PackStart(widget, false, false, 2);

            widget.PropertyChanged -= this.Cascade_PropertyChanged;
            widget.PropertyChanged += this.Cascade_PropertyChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = property.Name,
                tag = tag,
            };
            this.propertyMaps.Add(widget, info);
        }

        /// <summary>
        /// Writes the new object, then notifies and rebuilds only when it differs from the old
        /// value by Equals, or when exactly one of the two is null.
        /// </summary>
        private void OnObjectChanged(object sender, object obj)
        {
            var widget = sender as ObjectFieldWidget;
            if (this.propertyMaps.ContainsKey(widget))
            {
                ObjectInfo objectInfo = this.propertyMaps[widget];
                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    var oldValue = property.Value;
                    var newValue = obj;
                    // Written before comparing, so the setter runs even when the value is
                    // unchanged.
                    this.UpdatePropertyValueOnWaveThread(property, newValue);

                    if (((newValue != null) && (oldValue != null) && (!newValue.Equals(oldValue)))
                        || (((newValue == null) || (oldValue == null)) && (newValue != oldValue)))
                    {
                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = newValue, OldValue = oldValue });
                        }

                        // Rebuilding lets the nested rows be recreated for the new object.
                        this.RefreshPanel();
                    }
                }
            }
        }

        private void RenderPropertyAsProfileList(string propertyName, object propertyValue, IPropertyContainer instance, RenderPropertyAsProfileList input)
        {
            HBox container = new HBox();
            // This row expands and fills, unlike the others.
            this.panel.PackStart(container, true, true, 0);

            var pListWidget = new ProfileListWidget(propertyValue as List<ProfileModel>);

            pListWidget.profileAdded -= this.ProfileListWidget_profileAdded;
            pListWidget.profileAdded += this.ProfileListWidget_profileAdded;

            pListWidget.profileRemoved -= this.ProfileListWidget_profileRemoved;
            pListWidget.profileRemoved += this.ProfileListWidget_profileRemoved;

            pListWidget.profileChanged -= this.ProfileListWidget_profileChanged;
            pListWidget.profileChanged += this.ProfileListWidget_profileChanged;

            container.PackStart(pListWidget);

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName
            };
            // No tag is stored for profile lists.
            this.propertyMaps.Add(pListWidget, info);
        }

        private void ProfileListWidget_profileAdded(object sender, ProfileModel addedProfile)
        {
            // The project list is updated before the panel reads the widget's profiles again.
            WaveEditorServices.ProjectService.CurrentProject.AddProfile(addedProfile);

            var widget = sender as ProfileListWidget;
            this.RefreshProfileList(widget);
        }

        private void ProfileListWidget_profileRemoved(object sender, ProfileModel removedProfile)
        {
            // Removed from the project before the property is reassigned.
            WaveEditorServices.ProjectService.CurrentProject.RemoveProfile(removedProfile);

            var widget = sender as ProfileListWidget;
            this.RefreshProfileList(widget);
        }

        /// <summary>
        /// Reassigns the property after a profile is edited inside the widget.
        /// </summary>
        private void ProfileListWidget_profileChanged(object sender, EventArgs e)
        {
            var widget = sender as ProfileListWidget;
            this.RefreshProfileList(widget);
        }

        /// <summary>
        /// The project profiles are already updated by the add and remove handlers. Here the
        /// property is reassigned, and a notification is sent only when the list instance itself
        /// changed.
        /// </summary>
        private void RefreshProfileList(ProfileListWidget widget)
        {
            if (this.propertyMaps.ContainsKey(widget))
            {
                var objectInfo = this.propertyMaps[widget];
                var property = this.currentInstance.Properties[objectInfo.propertyName];
                if (property != null)
                {
                    var oldValue = property.Value;
                    var listValue = widget.Profiles;

                    // The widget's list is written even when it is the same object as before.
                    this.UpdatePropertyValueOnWaveThread(property, listValue);

                    if (!object.ReferenceEquals(listValue, oldValue))
                    {
                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(this, new PropertyChangedHandler { Container = this.currentInstance, Property = property, NewValue = listValue, OldValue = oldValue });
                        }
                    }
                }
            }
        }

        private void RenderPropertyAsTypeSelector(string propertyName, string labelName, object propertyValue, Type propertyType, IPropertyContainer instance, RenderPropertyAsTypeSelector inputProperty, int tag, string tooltip)
        {
            HBox container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(labelName);
            label.TooltipText = tooltip;
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);
            // The value must be a Type or null.
            var typeValue = (Type)propertyValue;
            var typeSelector = new TypeSelector(inputProperty.Filter)
            {
                WidthRequest = PropertyPanel.defaultWidgetValueWidth,
                HeightRequest = PropertyPanel.defaultWidgetHeight,
                SelectedType = typeValue
            };

            container.PackStart(typeSelector);

            typeSelector.TypeChanged -= this.typeSelectorChanged;
            typeSelector.TypeChanged += this.typeSelectorChanged;

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = propertyName,
                tag = tag,
            };
            this.propertyMaps.Add(typeSelector, info);
        }

        /// <summary>
        /// Writes the selector's SelectedType through UpdateProperty.
        /// </summary>
        private void typeSelectorChanged(object sender, EventArgs e)
        {
            var widget = sender as TypeSelector;
            this.UpdateProperty(widget, widget.SelectedType);
        }

        /// <summary>
        /// Start, end, end-frame and framerate come from float properties named by the attribute.
        /// Missing ones default to 0, 1, 100 and 30. The timeline sets the values directly on the
        /// property and reports the panel as the container.
        /// </summary>
        private void RenderProperyAsTimeline(PropertyVM property, IPropertyContainer instance, RenderPropertyAsTimeline inputProperty, int tag = 0)
        {
            // Each member name must name a float property of the same container; anything else
            // counts as missing.
            PropertyVM startProperty = this.GetTimelineProperty(instance, inputProperty.StartMember);
            PropertyVM endProperty = this.GetTimelineProperty(instance, inputProperty.EndMember);

            PropertyVM endFrameProperty = this.GetTimelineProperty(instance, inputProperty.EndFrame);
            PropertyVM framerateProperty = this.GetTimelineProperty(instance, inputProperty.FramerateMember);

            float startValue = startProperty != null ? (float)startProperty.Value : 0f;
            float endValue = endProperty != null ? (float)endProperty.Value : 1f;

            var newTimelineWidget = new WaveEditor.GTK.Controls.TimeLineControl
            {
                Fps = framerateProperty != null ? (float)framerateProperty.Value : 30f,
                NumberOfFrames = endFrameProperty != null ? (float)endFrameProperty.Value : 100f,
                SelectionRange = new Range<float>(startValue, endValue),
                KeyframeEnabled = false,
                SnapFrames = inputProperty.SnapFrames
            };

            // Start and end are compared separately, so a drag that moves only the end writes and
            // reports only the end.
            newTimelineWidget.SelectionRangeChanged += (e, a) =>
            {
                if (startProperty != null)
                {
                    var oldValue = (float)startProperty.Value;
                    if (oldValue != a.Start)
                    {
                        // Written straight to the PropertyVM, not through
                        // UpdatePropertyValueOnWaveThread.
                        startProperty.Value = a.Start;

                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(e, new PropertyChangedHandler { Container = this, Property = startProperty, NewValue = a.Start, OldValue = oldValue });
                        }
                    }
                }

                if (endProperty != null)
                {
                    var oldValue = (float)endProperty.Value;
                    if (oldValue != a.End)
                    {
                        endProperty.Value = a.End;
                        if (notifyChangesEnabled && this.PropertyChanged != null)
                        {
                            this.PropertyChanged.Invoke(e, new PropertyChangedHandler { Container = this, Property = endProperty, NewValue = a.End, OldValue = oldValue });
                        }
                    }
                }
            };
            this.panel.PackStart(newTimelineWidget, false, false, 2);

            ObjectInfo info = new ObjectInfo
            {
                instance = instance,
                propertyName = property.Name,
                tag = tag,
            };

            // Bound under the property's own name with its tag.
            this.propertyMaps.Add(newTimelineWidget, info);
        }

        /// <summary>
        /// Returns the named property only when it is declared exactly float; a double property
        /// returns null.
        /// </summary>
        private PropertyVM GetTimelineProperty(IPropertyContainer instance, string member)
        {
            if (instance.Properties.ContainsKey(member))
            {
                PropertyVM propertyVM = instance.Properties[member];
                if (propertyVM.Type == typeof(float))
                {
                    return propertyVM;
                }
            }

            return null;
        }

        /// <summary>
        /// Packs a given control after an 80 px label in a new row; nothing is added to
        /// propertyMaps.
        /// </summary>
        private void CreateProperty(string propertyName, RenderProperty inputProperty, Widget control)
        {
            var container = new HBox();
            this.panel.PackStart(container, false, false, 2);

            Label label = new Label(propertyName);
            label.SetSizeRequest(80, PropertyPanel.defaultWidgetHeight);
            label.SetAlignment(0, 0.5f);

            container.PackStart(label);
            container.Add(control);
        }

        /// <summary>
        /// Copies the transform's local position into the bound spins on the GTK thread.
        /// Notification stays off while doing so, so the writes are not echoed back as user edits.
        /// </summary>
        private void UpdatePosition()
        {
            Gtk.Application.Invoke((a, e) =>
            {
                // Notifications are off, but setting a spin's Value can still run its handler,
                // which writes the same value back into the property.
                notifyChangesEnabled = false;
                // Transform2D is tested first; a Transform3D goes to the second branch.
                if (this.currentInstance.Instance is Transform2D)
                {
                    Transform2D transform = this.currentInstance.Instance as Transform2D;
                    if (transform != null)
                    {
                        WaveEngine.Common.Math.Vector2 position = transform.LocalPosition;

                        // ToList snapshots the keys because a spin's handler may rebuild the panel
                        // for tagged rows, changing propertyMaps during the loop.
                        foreach (Widget item in this.propertyMaps.Keys.Where((k) => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalPosition").ToList())
                        {
                            ObjectInfo objectInfo = this.propertyMaps[item];
                            if (objectInfo.extra[0] == "X")
                            {
                                this.spinXPosition = item as CustomSpinButton;
                                this.spinXPosition.Value = position.X;
                            }
                            else if (objectInfo.extra[0] == "Y")
                            {
                                this.spinYPosition = item as CustomSpinButton;
                                this.spinYPosition.Value = position.Y;
                            }
                        }
                    }
                }
                else if (this.currentInstance.Instance is Transform3D)
                {
                    Transform3D transform = this.currentInstance.Instance as Transform3D;
                    if (transform != null)
                    {
                        WaveEngine.Common.Math.Vector3 position = transform.LocalPosition;

                        // Only spins bound to the shown instance's LocalPosition are updated.
                        IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalPosition");
                        foreach (Widget item in childrenWidgets.ToList())
                        {
                            ObjectInfo objectInfo = this.propertyMaps[item];
                            if (objectInfo.extra[0] == "X")
                            {
                                this.spinXPosition = item as CustomSpinButton;
                                this.spinXPosition.Value = position.X;
                            }
                            else if (objectInfo.extra[0] == "Y")
                            {
                                this.spinYPosition = item as CustomSpinButton;
                                this.spinYPosition.Value = position.Y;
                            }
                            else if (objectInfo.extra[0] == "Z")
                            {
                                this.spinZPosition = item as CustomSpinButton;
                                this.spinZPosition.Value = position.Z;
                            }
                        }
                    }
                }

                // Turned back on inside the queued lambda, so notifications stay off only for
                // these writes.
                notifyChangesEnabled = true;
            });
        }

        /// <summary>
        /// Rotation is stored in radians and shown in degrees, so π/2 shows as 90. Transform2D has
        /// only one angle, placed in every LocalRotation spin.
        /// </summary>
        private void UpdateRotation()
        {
            Gtk.Application.Invoke((a, e) =>
            {
                notifyChangesEnabled = false;
                Transform2D transform2D = this.currentInstance.Instance as Transform2D;
                if (transform2D != null)
                {
                    float rotation = transform2D.LocalRotation;

                    IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalRotation");
                    foreach (Widget item in childrenWidgets.ToList())
                    {
                        ObjectInfo objectInfo = this.propertyMaps[item];
                        this.spinZRotation = item as CustomSpinButton;
                        // Every LocalRotation spin gets the single angle; example: 0.7854 rad
                        // shows as 45.
                        this.spinZRotation.Value = MathHelper.ToDegrees(rotation);
                    }
                }
                else
                {
                    Transform3D transform3D = this.currentInstance.Instance as Transform3D;
                    if (transform3D != null)
                    {
                        WaveEngine.Common.Math.Vector3 rotation = transform3D.LocalRotation;

                        IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalRotation");
                        foreach (Widget item in childrenWidgets.ToList())
                        {
                            ObjectInfo objectInfo = this.propertyMaps[item];
                            if (objectInfo.extra[0] == "X")
                            {
                                this.spinXRotation = item as CustomSpinButton;
                                // Example: a rotation of 1.5708 rad on X shows as 90.
                                this.spinXRotation.Value = MathHelper.ToDegrees(rotation.X);
                            }
                            else if (objectInfo.extra[0] == "Y")
                            {
                                this.spinYRotation = item as CustomSpinButton;
                                this.spinYRotation.Value = MathHelper.ToDegrees(rotation.Y);
                            }
                            else if (objectInfo.extra[0] == "Z")
                            {
                                this.spinZRotation = item as CustomSpinButton;
                                this.spinZRotation.Value = MathHelper.ToDegrees(rotation.Z);
                            }
                        }
                    }
                }

                notifyChangesEnabled = true;
            });
        }

        /// <summary>
        /// Copies LocalScale into the bound spins on the GTK thread with notifications paused.
        /// </summary>
        private void UpdateScale()
        {
            Gtk.Application.Invoke((a, e) =>
            {
                notifyChangesEnabled = false;
                Transform2D transform2D = this.currentInstance.Instance as Transform2D;
                if (transform2D != null)
                {
                    WaveEngine.Common.Math.Vector2 scale = transform2D.LocalScale;
                    IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalScale");
                    foreach (Widget item in childrenWidgets.ToList())
                    {
                        ObjectInfo objectInfo = this.propertyMaps[item];
                        if (objectInfo.extra[0] == "X")
                        {
                            this.spinXScale = item as CustomSpinButton;
                            // Example: a LocalScale of (2, 0.5) shows 2 in X and 0.5 in Y.
                            this.spinXScale.Value = scale.X;
                        }
                        else if (objectInfo.extra[0] == "Y")
                        {
                            this.spinYScale = item as CustomSpinButton;
                            this.spinYScale.Value = scale.Y;
                        }
                    }
                }
                else
                {
                    Transform3D transform3D = this.currentInstance.Instance as Transform3D;
                    if (transform3D != null)
                    {
                        WaveEngine.Common.Math.Vector3 scale = transform3D.LocalScale;

                        IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "LocalScale");
                        foreach (Widget item in childrenWidgets.ToList())
                        {
                            ObjectInfo objectInfo = this.propertyMaps[item];
                            if (objectInfo.extra[0] == "X")
                            {
                                this.spinXScale = item as CustomSpinButton;
                                this.spinXScale.Value = scale.X;
                            }
                            else if (objectInfo.extra[0] == "Y")
                            {
                                this.spinYScale = item as CustomSpinButton;
                                this.spinYScale.Value = scale.Y;
                            }
                            else if (objectInfo.extra[0] == "Z")
                            {
                                this.spinZScale = item as CustomSpinButton;
                                // Z is set only for 3D transforms.
                                this.spinZScale.Value = scale.Z;
                            }
                        }
                    }
                }

                notifyChangesEnabled = true;
            });
        }

        /// <summary>
        /// Refreshes the Origin spins. It reuses the scale spin fields and, unlike the other
        /// updates, leaves notification on.
        /// </summary>
        private void PivotEntity(PivotEntity2DMessage message)
        {
            Gtk.Application.Invoke((a, e) =>
            {
                Transform2D transform2D = this.currentInstance.Instance as Transform2D;
                if (transform2D != null)
                {
                    WaveEngine.Common.Math.Vector2 pivot = transform2D.Origin;
                    // Only spins bound to Origin of the shown instance are updated.
                    IEnumerable<Widget> childrenWidgets = this.propertyMaps.Keys.Where(k => this.propertyMaps[k].instance == this.currentInstance && this.propertyMaps[k].propertyName == "Origin");
                    foreach (Widget item in childrenWidgets.ToList())
                    {
                        ObjectInfo objectInfo = this.propertyMaps[item];
                        if (objectInfo.extra[0] == "X")
                        {
                            this.spinXScale = item as CustomSpinButton;
                            this.spinXScale.Value = pivot.X;
                        }
                        else if (objectInfo.extra[0] == "Y")
                        {
                            this.spinYScale = item as CustomSpinButton;
                            this.spinYScale.Value = pivot.Y;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Setter failures are logged and swallowed, so one bad setter does not break the editor.
        /// Callers still raise PropertyChanged afterwards.
        /// </summary>
        private void UpdatePropertyValueOnWaveThread(PropertyVM property, object newValue)
        {
            try
            {
                // The setter runs directly, on whichever thread called this method.
                property.Value = newValue;
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, with the property name in the message.
                WaveEditorServices.LogService.TraceError($"Set property {property.Name} exception ", e.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes so the messenger no longer calls into a destroyed panel.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Called after the base destroy so messages stop reaching this panel.
            this.UnregisterMessages();
        }

        /// <summary>
        /// Unregisters every message type RegisterMessages can subscribe, including the transform
        /// ones registered only for Transform3D.
        /// </summary>
        private void UnregisterMessages()
        {
            WaveEditorServices.MessengerService.Unregister<MoveEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<MoveEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RotateEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RotateEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ScaleEntity3DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ScaleEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<UpdatePositionMessage>(this);
            WaveEditorServices.MessengerService.Unregister<UpdateRotationMessage>(this);
            WaveEditorServices.MessengerService.Unregister<UpdateScaleMessage>(this);
            WaveEditorServices.MessengerService.Unregister<PivotEntity2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshPropertyInstanceMessage>(this);
        }
    }
}
