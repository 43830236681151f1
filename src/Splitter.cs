/*
 * Lists the TIFF files of a chosen input folder in a form and splits each selected multi-page TIFF
 * into one file per page in a chosen output folder, saving each page with CCITT Group 4
 * compression. The input button sets targDir, fills the list and enables the output button. The
 * output button sets outDir and enables the split button. The split button passes both folders to
 * fncSave. Both folder fields end with a directory separator, so file paths are built by plain
 * string concatenation.
 */
namespace Compact_Suite
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;

	public class Splitter : Form
    {
        private ListView lvw1;
        private Button btnSplit;
        private StatusBar stb1;
        private ColumnHeader colFiles;
        private ColumnHeader colSize;
        private ColumnHeader colDate;
        /// <summary>
        /// Both end with a separator once set, e.g. "C:\scans\", and stay null until their button's
        /// dialog is confirmed.
        /// </summary>
        private string targDir, outDir;
        /// <summary>
        /// Holds the files found by the last listing; the list view keeps its own copy of the
        /// names.
        /// </summary>
        private FileInfo[] files;
        private Label lblDocs;
        private int docs;
        private FolderBrowserDialog fbd1;
        private Button btnInput;
        private Label lblInput;
        private Button btnOutput;
        private Label lblOutput;
        private Button btnSelectAll;
        private Compact.CompactLibrary CL = new Compact.CompactLibrary();
        private System.ComponentModel.Container components = null;

        public Splitter()
        {
            InitializeComponent();
        }

        private void fncPopulateListView()
        {
            try
            {
                this.lvw1.Clear();
                DirectoryInfo di = new DirectoryInfo(targDir);
                // The pattern matches ".tif" and ".tiff" files alike.
                this.files = di.GetFiles("*.tif*");

                foreach (FileInfo file in files)
                {
                    ListViewItem item = new ListViewItem(Path.GetFileName(file.Name), 0);
                    // Size is whole kilobytes, truncated: 1500 bytes gives "1 KB", and anything
                    // under 1024 bytes gives "0 KB".
                    string strInt = (file.Length / 1024).ToString();                   
                    item.SubItems.Add(strInt + " KB");
                    item.SubItems.Add(file.LastWriteTime.ToShortDateString());
                    this.lvw1.Items.Add(item);
                }
                // Counts the items just added, so an empty folder shows "0 files".
                this.docs = this.lvw1.Items.Count;
                this.lblDocs.Text = (this.docs) + " files";
            }
            catch (Exception ex)
            {
                this.CL.msg("Error populating ListView: " + ex.ToString());
            }
        }

        /// <summary>
        /// Scans the installed encoders in order and returns the first whose MIME type matches
        /// exactly, or null if none does.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
         {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for(j = 0; j < encoders.Length; ++j)
            {
                if(encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        private void fncSave(string dir, string outdir)
        {
            Image img = null;
            try
            {
                // With nothing selected, indexing the first selected item throws, and the catch
                // below reports it.
                this.stb1.Text = dir + lvw1.SelectedItems[0].Text;

                string spage;

                for (int i = 0; i < lvw1.SelectedItems.Count; i++)
                {
                
                    // Image.FromFile keeps the source file open until the image is disposed, which
                    // is why each branch below disposes it.
                    img = Image.FromFile(dir + lvw1.SelectedItems[i].Text);
                    Encoder enc = new Encoder(Encoder.Compression.Guid);
                    EncoderParameter e;
                    EncoderParameters ps;

                    ImageCodecInfo codecinf;

                    codecinf = GetEncoderInfo("image/tiff");
                          
                    e = new EncoderParameter(enc, (long)EncoderValue.CompressionCCITT4);
                    ps = new EncoderParameters(1);
                    ps.Param[0] = e;
                          
                            
                    // Counts pages, not time frames, so a single-page TIFF gives 1.
                    int count = img.GetFrameCount(FrameDimension.Page);

                    if (count > 1)
                    {

                        for (int j = 0; j < count; j++)
                        {

                            // save each frame to its own file
                            img.SelectActiveFrame(FrameDimension.Page, j);

                            // For "scan.tif" and page index 1, this yields the output folder
                            // followed by "scan-2.tif", so page numbers start at 1.
                            spage = "" + outdir + Path.GetFileNameWithoutExtension(lvw1.SelectedItems[i].Text) + "-" + (j + 1).ToString() + ".tif";                    
                            this.stb1.Text = CL.fncFitString(spage, (int)(this.stb1.Width/5.5));

                            // A single-frame copy of the frame made active above is saved, with the
                            // same Group 4 fax compression for every page.
                            Image page = ((Bitmap)img).Clone(new Rectangle(0, 0, img.Width, img.Height), img.PixelFormat);
                            page.Save(spage, codecinf, ps);
                            page.Dispose();
                        }
                        
                        // Released only after every page is cloned, since each clone reads from
                        // the active frame of this image.
                        img.Dispose();
                    }
                    else if (count == 1 & dir != outDir)
                    {
                        // Released before the copy so the source file is no longer held open; the
                        // copy overwrites any file of the same name in the output folder.
                        img.Dispose();
                        File.Copy(dir + lvw1.SelectedItems[i].Text, outDir + lvw1.SelectedItems[i].Text, true);
                    }   
                    else
                    {
                        // A single-page file already in the output folder is skipped, and released.
                        img.Dispose();
                    }
                }    
            
                // Reports the number of selected files, including ones that were only copied or
                // skipped.
                this.stb1.Text = "" + lvw1.SelectedItems.Count + " Files Split.";
                
            }
            catch (Exception ex)
            {
                // The image being split when the error came is released, so its file is not left open.
                if (img != null) img.Dispose();
                this.CL.msg("Error in saving: ", ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Splitter));
            this.fbd1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnInput = new System.Windows.Forms.Button();
            this.lvw1 = new System.Windows.Forms.ListView();
            this.colFiles = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colDate = new System.Windows.Forms.ColumnHeader();
            this.btnSplit = new System.Windows.Forms.Button();
            this.lblInput = new System.Windows.Forms.Label();
            this.stb1 = new System.Windows.Forms.StatusBar();
            this.lblDocs = new System.Windows.Forms.Label();
            this.btnOutput = new System.Windows.Forms.Button();
            this.lblOutput = new System.Windows.Forms.Label();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // fbd1
            // 
            this.fbd1.Description = "Pick Your Folder";
            // 
            // btnInput
            // 
            this.btnInput.Location = new System.Drawing.Point(8, 8);
            this.btnInput.Name = "btnInput";
            this.btnInput.Size = new System.Drawing.Size(112, 24);
            this.btnInput.TabIndex = 0;
            this.btnInput.Text = "Input Folder";
            this.btnInput.Click += new System.EventHandler(this.btnInput_Click);
            // 
            // lvw1
            // 
            this.lvw1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.lvw1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                    this.colFiles,
                                                                                    this.colSize,
                                                                                    this.colDate});
            this.lvw1.GridLines = true;
            this.lvw1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvw1.HideSelection = false;
            this.lvw1.Location = new System.Drawing.Point(8, 104);
            this.lvw1.Name = "lvw1";
            this.lvw1.Size = new System.Drawing.Size(368, 288);
            this.lvw1.TabIndex = 1;
            this.lvw1.View = System.Windows.Forms.View.List;
            // 
            // btnSplit
            // 
            this.btnSplit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSplit.Enabled = false;
            this.btnSplit.Location = new System.Drawing.Point(264, 72);
            this.btnSplit.Name = "btnSplit";
            this.btnSplit.Size = new System.Drawing.Size(112, 24);
            this.btnSplit.TabIndex = 2;
            this.btnSplit.Text = "Split Tiffs!";
            this.btnSplit.Click += new System.EventHandler(this.btnSplit_Click);
            // 
            // lblInput
            // 
            this.lblInput.Location = new System.Drawing.Point(128, 8);
            this.lblInput.Name = "lblInput";
            this.lblInput.Size = new System.Drawing.Size(248, 24);
            this.lblInput.TabIndex = 3;
            this.lblInput.Text = "Please Select Input Folder";
            this.lblInput.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // stb1
            // 
            this.stb1.Location = new System.Drawing.Point(0, 397);
            this.stb1.Name = "stb1";
            this.stb1.Size = new System.Drawing.Size(384, 16);
            this.stb1.TabIndex = 4;
            this.stb1.Text = "Waiting";
            // 
            // lblDocs
            // 
            this.lblDocs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDocs.Location = new System.Drawing.Point(8, 72);
            this.lblDocs.Name = "lblDocs";
            this.lblDocs.Size = new System.Drawing.Size(112, 16);
            this.lblDocs.TabIndex = 5;
            this.lblDocs.Text = "Files";
            this.lblDocs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnOutput
            // 
            this.btnOutput.Enabled = false;
            this.btnOutput.Location = new System.Drawing.Point(8, 40);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(112, 24);
            this.btnOutput.TabIndex = 6;
            this.btnOutput.Text = "Output Folder";
            this.btnOutput.Click += new System.EventHandler(this.btnOutput_Click);
            // 
            // lblOutput
            // 
            this.lblOutput.Location = new System.Drawing.Point(128, 40);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new System.Drawing.Size(248, 24);
            this.lblOutput.TabIndex = 7;
            this.lblOutput.Text = "Please Select Output Folder";
            this.lblOutput.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(136, 72);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(112, 24);
            this.btnSelectAll.TabIndex = 8;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // Splitter
            // 
            this.AcceptButton = this.btnSplit;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(384, 413);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.lblOutput);
            this.Controls.Add(this.btnOutput);
            this.Controls.Add(this.lblDocs);
            this.Controls.Add(this.stb1);
            this.Controls.Add(this.lblInput);
            this.Controls.Add(this.btnSplit);
            this.Controls.Add(this.lvw1);
            this.Controls.Add(this.btnInput);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Splitter";
            this.Text = "Tiff Splitter";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            // Runs the form's message loop on this STA thread until the form closes.
            Application.Run(new Splitter());
        }

        private void btnInput_Click(object sender, System.EventArgs e)
        {
            if (this.fbd1.ShowDialog() == DialogResult.OK)
            {
                // Enabling output only after an input folder is chosen keeps the buttons in their
                // required order.
                this.btnOutput.Enabled = true;
                targDir = fbd1.SelectedPath;

                // The trailing separator lets the file name be appended directly when paths are
                // built.
                if (!targDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    targDir += Path.DirectorySeparatorChar;

                this.lblInput.Text = targDir;
                this.fncPopulateListView();
            }
        }

        private void btnOutput_Click(object sender, System.EventArgs e)
        {
            if (this.fbd1.ShowDialog() == DialogResult.OK)
            {
                // Split becomes available only here, so both folders are set before fncSave runs.
                this.btnSplit.Enabled = true;
                outDir = fbd1.SelectedPath;

                if (!outDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    outDir += Path.DirectorySeparatorChar;
                this.lblOutput.Text = outDir;
            }
        }

        private void btnSplit_Click(object sender, System.EventArgs e)
        {
            try
            {
                // fncSave catches its own errors, so this handler only sees failures outside that
                // method's try block.
                this.fncSave(this.targDir, this.outDir);

            }
            catch (Exception ex)
            {
                this.CL.msg("Error in split button", ex);
            }
        }

        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            // An empty list is left alone; otherwise every item is marked selected with layout
            // suspended during the loop.
            if(this.lvw1.Items.Count > 0)
            {
                this.lvw1.SuspendLayout();
                foreach(ListViewItem lvi in lvw1.Items)
                    lvi.Selected = true;
                this.lvw1.ResumeLayout();
            }
        }
    }
}
