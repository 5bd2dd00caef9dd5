/*
 * Builds the widget tree of the cube map editor: a table of six 110-pixel buttons, one per cube
 * face, each with a text label on its left. Every button starts with the same placeholder preview
 * image loaded from the application's base directory. RefreshThumbnail and SelectImage later swap
 * in a scaled thumbnail of the face image stored in AssetPath. Build must run before anything
 * touches the button fields, and the constructor calls it first. Its last step connects each
 * button's Clicked signal to the handler that opens a file chooser for that face's file name, posx
 * through negz.
 */
namespace WaveAssetViewer
{
    public partial class CubeMapWidget
    {
        /// <summary>
        /// Grid holding all label and button pairs; it becomes the widget's only child at the end
        /// of Build.
        /// </summary>
        private global::Gtk.Table table2;

        /// <summary>
        /// Each face button shows the thumbnail of its face image and, once a file is chosen or
        /// found, carries that file path as its tooltip; the click handlers read the button back
        /// from the event sender.
        /// </summary>
        private global::Gtk.Button backButton;

        private global::Gtk.Button bottomButton;

        private global::Gtk.Button frontButton;

        /// <summary>
        /// Labels only name the faces: label2 to label7 read Left, Right, Bottom, Back, Top and
        /// Front, each placed in the column just before its button.
        /// </summary>
        private global::Gtk.Label label2;

        private global::Gtk.Label label3;

        private global::Gtk.Label label4;

        private global::Gtk.Label label5;

        private global::Gtk.Label label6;

        private global::Gtk.Label label7;

        private global::Gtk.Button leftButton;

        private global::Gtk.Button rightButton;

        private global::Gtk.Button topButton;

        protected virtual void Build()
        {
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.CubeMapWidget";

            // Container table2
            this.table2 = new global::Gtk.Table(4u, 6u, false);
            this.table2.Name = "table2";
            // Six pixels between rows and between columns keep the 110-pixel buttons from touching
            // each other or their labels.
            this.table2.RowSpacing = 6u;
            this.table2.ColumnSpacing = 6u;

            // Container backButton
            this.backButton = new global::Gtk.Button();
            // Width and height requests of 110 give every face the same square slot, wider than
            // the 80-pixel labels; a thumbnail placed later is scaled to
            // PixbufHelper.ThumbnailSize, not to this size.
            this.backButton.WidthRequest = 110;
            this.backButton.HeightRequest = 110;
            this.backButton.CanFocus = true;
            this.backButton.Name = "backButton";
            this.backButton.UseUnderline = true;
            global::Gtk.Image backImage = new global::Gtk.Image();
            // Placeholder shown until a stored face file replaces it; the relative segment is
            // appended to the base directory, so the resource must be present there for the Pixbuf
            // to load while the constructor runs.
            backImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.backButton.Image = backImage;
            this.table2.Add(this.backButton);
            // The cast reads the packing record GTK created on Add. Attach values are cell edges,
            // so TopAttach 2 with BottomAttach 3 and LeftAttach 4 with RightAttach 5 put the back
            // button in the single cell at row 2, column 4, right of the Back label.
            global::Gtk.Table.TableChild backChild = (global::Gtk.Table.TableChild)this.table2[this.backButton];
            backChild.TopAttach = 2u;
            backChild.BottomAttach = 3u;
            backChild.LeftAttach = 4u;
            backChild.RightAttach = 5u;
            // Fill lets the button take the whole cell without asking the table for extra space;
            // every child below uses the same options.
            backChild.XOptions = global::Gtk.AttachOptions.Fill;
            backChild.YOptions = global::Gtk.AttachOptions.Fill;

            // Container bottomButton
            this.bottomButton = new global::Gtk.Button();
            this.bottomButton.WidthRequest = 110;
            this.bottomButton.HeightRequest = 110;
            this.bottomButton.CanFocus = true;
            this.bottomButton.Name = "bottomButton";
            this.bottomButton.UseUnderline = true;
            global::Gtk.Image bottomImage = new global::Gtk.Image();
            bottomImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.bottomButton.Image = bottomImage;
            this.table2.Add(this.bottomButton);
            global::Gtk.Table.TableChild bottomChild = (global::Gtk.Table.TableChild)this.table2[this.bottomButton];
            // Row 1, column 4: beside the Bottom label, under the Left face.
            bottomChild.TopAttach = 1u;
            bottomChild.BottomAttach = 2u;
            bottomChild.LeftAttach = 4u;
            bottomChild.RightAttach = 5u;
            bottomChild.XOptions = global::Gtk.AttachOptions.Fill;
            bottomChild.YOptions = global::Gtk.AttachOptions.Fill;

            // Container frontButton
            this.frontButton = new global::Gtk.Button();
            this.frontButton.WidthRequest = 110;
            this.frontButton.HeightRequest = 110;
            this.frontButton.CanFocus = true;
            this.frontButton.Name = "frontButton";
            this.frontButton.UseUnderline = true;
            global::Gtk.Image frontImage = new global::Gtk.Image();
            frontImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.frontButton.Image = frontImage;
            this.table2.Add(this.frontButton);
            global::Gtk.Table.TableChild frontChild = (global::Gtk.Table.TableChild)this.table2[this.frontButton];
            // Row 2, column 2: beside the Front label and to the left of the Back pair.
            frontChild.TopAttach = 2u;
            frontChild.BottomAttach = 3u;
            frontChild.LeftAttach = 2u;
            frontChild.RightAttach = 3u;
            frontChild.XOptions = global::Gtk.AttachOptions.Fill;
            frontChild.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label2
            this.label2 = new global::Gtk.Label();
            this.label2.WidthRequest = 80;
            this.label2.Name = "label2";
            // Catalog.GetString returns the translated text for the current locale and falls back
            // to the given English word.
            this.label2.LabelProp = global::Mono.Unix.Catalog.GetString("Left");
            this.table2.Add(this.label2);
            global::Gtk.Table.TableChild label2Child = (global::Gtk.Table.TableChild)this.table2[this.label2];
            // No TopAttach is set, so the defaults 0 and 1 place the Left label in row 0, at
            // column 3, just before leftButton.
            label2Child.LeftAttach = 3u;
            label2Child.RightAttach = 4u;
            label2Child.XOptions = global::Gtk.AttachOptions.Fill;
            label2Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label3
            this.label3 = new global::Gtk.Label();
            this.label3.WidthRequest = 80;
            this.label3.Name = "label3";
            this.label3.LabelProp = global::Mono.Unix.Catalog.GetString("Right");
            this.table2.Add(this.label3);
            global::Gtk.Table.TableChild label3Child = (global::Gtk.Table.TableChild)this.table2[this.label3];
            // Row 0, column 1: the first column holds the Right, Top and Front labels, and the
            // third holds Left, Bottom and Back.
            label3Child.LeftAttach = 1u;
            label3Child.RightAttach = 2u;
            label3Child.XOptions = global::Gtk.AttachOptions.Fill;
            label3Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label4
            this.label4 = new global::Gtk.Label();
            this.label4.WidthRequest = 80;
            this.label4.Name = "label4";
            this.label4.LabelProp = global::Mono.Unix.Catalog.GetString("Bottom");
            this.table2.Add(this.label4);
            global::Gtk.Table.TableChild label4Child = (global::Gtk.Table.TableChild)this.table2[this.label4];
            label4Child.TopAttach = 1u;
            label4Child.BottomAttach = 2u;
            label4Child.LeftAttach = 3u;
            label4Child.RightAttach = 4u;
            label4Child.XOptions = global::Gtk.AttachOptions.Fill;
            label4Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label5
            this.label5 = new global::Gtk.Label();
            this.label5.WidthRequest = 80;
            this.label5.Name = "label5";
            this.label5.LabelProp = global::Mono.Unix.Catalog.GetString("Back");
            this.table2.Add(this.label5);
            global::Gtk.Table.TableChild label5Child = (global::Gtk.Table.TableChild)this.table2[this.label5];
            label5Child.TopAttach = 2u;
            label5Child.BottomAttach = 3u;
            label5Child.LeftAttach = 3u;
            label5Child.RightAttach = 4u;
            label5Child.XOptions = global::Gtk.AttachOptions.Fill;
            label5Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label6
            this.label6 = new global::Gtk.Label();
            this.label6.WidthRequest = 80;
            this.label6.Name = "label6";
            this.label6.LabelProp = global::Mono.Unix.Catalog.GetString("Top");
            this.table2.Add(this.label6);
            global::Gtk.Table.TableChild label6Child = (global::Gtk.Table.TableChild)this.table2[this.label6];
            label6Child.TopAttach = 1u;
            label6Child.BottomAttach = 2u;
            label6Child.LeftAttach = 1u;
            label6Child.RightAttach = 2u;
            label6Child.XOptions = global::Gtk.AttachOptions.Fill;
            label6Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container label7
            this.label7 = new global::Gtk.Label();
            this.label7.WidthRequest = 80;
            this.label7.Name = "label7";
            this.label7.LabelProp = global::Mono.Unix.Catalog.GetString("Front");
            this.table2.Add(this.label7);
            global::Gtk.Table.TableChild label7Child = (global::Gtk.Table.TableChild)this.table2[this.label7];
            label7Child.TopAttach = 2u;
            label7Child.BottomAttach = 3u;
            label7Child.LeftAttach = 1u;
            label7Child.RightAttach = 2u;
            label7Child.XOptions = global::Gtk.AttachOptions.Fill;
            label7Child.YOptions = global::Gtk.AttachOptions.Fill;

            // Container leftButton
            this.leftButton = new global::Gtk.Button();
            this.leftButton.WidthRequest = 110;
            this.leftButton.HeightRequest = 110;
            this.leftButton.CanFocus = true;
            this.leftButton.Name = "leftButton";
            this.leftButton.UseUnderline = true;
            global::Gtk.Image leftImage = new global::Gtk.Image();
            leftImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.leftButton.Image = leftImage;
            this.table2.Add(this.leftButton);
            global::Gtk.Table.TableChild leftChild = (global::Gtk.Table.TableChild)this.table2[this.leftButton];
            // Row 0 by default, column 4: the Left face, whose file name is posx, sits at the
            // right edge of the grid next to its label.
            leftChild.LeftAttach = 4u;
            leftChild.RightAttach = 5u;
            leftChild.XOptions = global::Gtk.AttachOptions.Fill;
            leftChild.YOptions = global::Gtk.AttachOptions.Fill;

            // Container rightButton
            this.rightButton = new global::Gtk.Button();
            this.rightButton.WidthRequest = 110;
            this.rightButton.HeightRequest = 110;
            this.rightButton.CanFocus = true;
            this.rightButton.Name = "rightButton";
            this.rightButton.UseUnderline = true;
            global::Gtk.Image rightImage = new global::Gtk.Image();
            rightImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.rightButton.Image = rightImage;
            this.table2.Add(this.rightButton);
            global::Gtk.Table.TableChild rightChild = (global::Gtk.Table.TableChild)this.table2[this.rightButton];
            // Row 0, column 2: the Right face, file name negx, opens the grid, left of the Left
            // pair.
            rightChild.LeftAttach = 2u;
            rightChild.RightAttach = 3u;
            rightChild.XOptions = global::Gtk.AttachOptions.Fill;
            rightChild.YOptions = global::Gtk.AttachOptions.Fill;

            // Container topButton
            this.topButton = new global::Gtk.Button();
            this.topButton.WidthRequest = 110;
            this.topButton.HeightRequest = 110;
            this.topButton.CanFocus = true;
            this.topButton.Name = "topButton";
            this.topButton.UseUnderline = true;
            global::Gtk.Image topImage = new global::Gtk.Image();
            topImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Preview/cubeMap.png"));
            this.topButton.Image = topImage;
            this.table2.Add(this.topButton);
            global::Gtk.Table.TableChild topChild = (global::Gtk.Table.TableChild)this.table2[this.topButton];
            // Row 1, column 2: the Top face, file name posy, beside its label.
            topChild.TopAttach = 1u;
            topChild.BottomAttach = 2u;
            topChild.LeftAttach = 2u;
            topChild.RightAttach = 3u;
            topChild.XOptions = global::Gtk.AttachOptions.Fill;
            topChild.YOptions = global::Gtk.AttachOptions.Fill;

            // A Bin holds a single child, so the table becomes the whole content of the widget.
            this.Add(this.table2);
            if (this.Child != null)
            {
                // ShowAll makes the table and every button and label visible, while the Hide below
                // keeps the widget itself hidden, so nothing appears until the owner shows this
                // widget.
                this.Child.ShowAll();
            }

            this.Hide();
            // Handlers are connected last, so the property setup above raises no handler calls.
            // Each face handler passes its own file name to SelectImage, which copies the chosen
            // image into AssetPath and refreshes this button.
            this.topButton.Clicked += new global::System.EventHandler(this.OnTopButtonClicked);
            this.rightButton.Clicked += new global::System.EventHandler(this.OnRightButtonClicked);
            this.leftButton.Clicked += new global::System.EventHandler(this.OnLeftButtonClicked);
            this.frontButton.Clicked += new global::System.EventHandler(this.OnFrontButtonClicked);
            this.bottomButton.Clicked += new global::System.EventHandler(this.OnBottomButtonClicked);
            this.backButton.Clicked += new global::System.EventHandler(this.OnBackButtonClicked);
        }
    }
}
