/*
 * Lists the drives for which USB vendor and product ids can be found, and writes a chosen pair
 * into the Info.plist of the ifd_tsecscv3.bundle driver. check() fills the grid: for each drive,
 * getVIDandPID returns the vendor id, product id and display name, and that array is kept in the
 * row's Tag. A double-click, or toolStripButton3 replaying the row last entered, reads the Tag and
 * writes the first six characters of each id into the ifdVendorID and ifdProductID values. It then
 * colours the row green or red. RunningPlatform() is consulted throughout to choose between the
 * macOS paths and the fixed paths used on other systems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace libSmartCard.UI
{
    [ComVisible(true)]
    public partial class frmMacIfdInstaller : Form
    {
    /// <summary>
    /// Result of RunningPlatform(). check(), getVIDandPID and the double-click handler only
    /// separate MacOS from all other values.
    /// </summary>
    public enum Platform
	{
		Windows,
		Linux,
		MacOS,
		Unknown
	}

        /// <summary>
        /// Column and row of the cell last entered in the grid, set by dgvDrives_RowEnter. -1 means
        /// no row has been entered since the last check(), and then toolStripButton3_Click does
        /// nothing.
        /// </summary>
        int col = -1, row = -1;

        public frmMacIfdInstaller()
        {
            InitializeComponent();

            // Font-based autoscaling is set per platform after InitializeComponent. Linux and
            // Unknown get no AutoScaleDimensions here.
            if (RunningPlatform() == Platform.MacOS)
            {
                this.AutoScaleDimensions = new System.Drawing.SizeF(4F, 11F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ResumeLayout();
            }
            else if (RunningPlatform() == Platform.Windows)
            {
                this.SuspendLayout();
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ResumeLayout();
            }

            // The detected platform name is appended to the title, for example "... | MacOS".
            this.Text = this.Text + " | " + RunningPlatform().ToString();
            toolStripButton1.Text = UIlanguage.get("uiMacIfdts1");
            toolStripButton2.Text = UIlanguage.get("uiMacIfdts2");
            toolStripButton3.Text = UIlanguage.get("uiMacIfdts3");
            dgvDrives.Columns[0].HeaderText = UIlanguage.get("uiMacIfddgvDrive");
            dgvDrives.Columns[1].HeaderText = UIlanguage.get("uiMacIfddgvComment");
            // The grid is filled once at construction; toolStripButton1 repeats the same scan.
            check();
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            check();
        }

        /// <summary>
        /// Wraps a string as an XPath 1.0 literal, which has no escape for quotes. It uses single
        /// quotes when the value has none, else double quotes, else a concat() of pieces. For a'b"c
        /// the result is concat('a',"'",'b"c'), where the single quote travels in its own
        /// double-quoted piece. Null is treated as empty and gives ''.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            value = value ?? "";
            if (value.IndexOf('\'') == -1)
                return "'" + value + "'";
            if (value.IndexOf('"') == -1)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Returns {vendor id, product id, display name}. All three stay empty when a lookup fails,
        /// and check() skips a drive whose first entry is empty.
        /// </summary>
        private string[] getVIDandPID(DriveInfo d)
        {
            string[] sDevice = new string[3] {"","",""};
            if (RunningPlatform() == Platform.MacOS)
            {
                // On MacOS load the SPUSBDataType
                ProcessStartInfo p = new ProcessStartInfo("system_profiler", " SPUSBDataType -xml");
                // Output is redirected so the XML from system_profiler can be read straight from
                // its standard output.
                p.UseShellExecute = false;
                p.RedirectStandardOutput = true;
                // Execute SP command
                Process proc = Process.Start(p);
                XmlDocument x = new XmlDocument();
                // With no resolver, loading never fetches external DTDs or entities referenced by
                // the profiler output.
                x.XmlResolver = null;
                // Read Output to XML object
                x.Load(proc.StandardOutput);
                // Load has already consumed the whole output, so waiting here only ends the
                // finished process.
                proc.WaitForExit();
                proc.Dispose();
                // search for Volume name
                XmlNode n = x.SelectSingleNode("//*[text()[contains(.," + XPathLiteral(d.VolumeLabel) + ")]]");
                
                try
                {
                    // Five ParentNode steps climb from the element whose text matched to an
                    // ancestor whose key children are searched. The value is taken from the
                    // element right after the key, as in plist XML. Product id is read before
                    // vendor id, so a non-empty vendor id means both were found. If nothing
                    // matched, n is null and the resulting NullReferenceException is caught below.
                    sDevice[1] = n.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.SelectSingleNode("./key[text()[contains(.,'product_id')]]").NextSibling.InnerText;
                    sDevice[0] = n.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.SelectSingleNode("./key[text()[contains(.,'vendor_id')]]").NextSibling.InnerText;
                    // Display name is the drive name alone when the label is empty; otherwise a
                    // label CARD on drive name X gives "CARD (X)".
                    sDevice[2] = d.VolumeLabel == "" ? d.Name : d.VolumeLabel + " (" + d.Name + ")";
                }
                catch (Exception)
                {
                    // Any failure in the lookup ends here with the vendor id still empty, so the
                    // drive gets no row.
                    return sDevice;
                }
                x = null;
            }
            else
            {
                XmlDocument x = new XmlDocument();
                x.XmlResolver = null;
                // On other platforms the ids come from a saved USB device list at a fixed path,
                // taken from the first element containing "SD_TCOS". The drive only supplies the
                // display name, so whenever the lookup succeeds every drive returns the same ids.
                // A missing or unreadable file is caught and yields empty ids.
                try
                {
                    // Read exported USB device list to XML object; without it no drive is listed
                    x.Load(@"C:\temp\usb.xml");
                    // search for the card device name
                    XmlNode n = x.SelectSingleNode("//*[text()[contains(.,'" + "SD_TCOS" + "')]]");
                    // select Product id
                    sDevice[1] = n.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.SelectSingleNode("./key[text()[contains(.,'product_id')]]").NextSibling.InnerText;
                    // select vendor id
                    sDevice[0] = n.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.SelectSingleNode("./key[text()[contains(.,'vendor_id')]]").NextSibling.InnerText;
                    sDevice[2] = d.VolumeLabel == "" ? d.Name : d.VolumeLabel + " (" + d.Name + ")";
                }
                catch (Exception)
                {
                    return sDevice;
                }
                x = null;
            }
            return sDevice;
        }

        /// <summary>
        /// Rebuilds the grid. On macOS without the driver bundle directory it shows a single
        /// message row and disables the grid and the save button. Otherwise it adds one row per
        /// drive whose ids were found.
        /// </summary>
        private void check()
        {
            // Rows are rebuilt on every check, so earlier green or red marks and the entered row
            // are lost.
            dgvDrives.Rows.Clear();
            // Reset so a save cannot replay a row index from the previous grid contents.
            col = row = -1;
            if ((RunningPlatform() == Platform.MacOS) && !Directory.Exists("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle"))
            {
                // Detaching the handler makes double-clicks on the message row do nothing.
                dgvDrives.CellDoubleClick -= new DataGridViewCellEventHandler(dgvDrives_CellDoubleClick);
                dgvDrives.Rows.Insert(0, new object[] { "", UIlanguage.get("uiMacIfdNoIFD") });
                dgvDrives.Rows[0].Cells[1].ToolTipText = UIlanguage.get("uiMacIfdNoIFD");
                dgvDrives.Enabled = false;
                toolStripButton3.Enabled = false;
            }
            else
            {
                // Each drive triggers a separate getVIDandPID call, so on macOS system_profiler
                // runs once per drive.
                DriveInfo[] info = DriveInfo.GetDrives();
                foreach (DriveInfo d in info)
                {
                    if (RunningPlatform() == Platform.MacOS)
                    {
                        string[] sDevice = getVIDandPID(d);
                        // The id array is kept in Tag so the double-click handler can read it back
                        // without another lookup.
                        if (sDevice[0] != "")
                        {
                            dgvDrives.Rows.Add(new object[] { sDevice[2], "vid: " + sDevice[0] + " pid: " + sDevice[1] });
                            dgvDrives.Rows[dgvDrives.Rows.Count - 1].Tag = sDevice;
                        }
                    }
                    else
                    {
                         string[] sDevice = getVIDandPID(d);
                        if (sDevice[0] != "")
                        {
                            // The row is cloned from RowTemplate, filled and tagged before it is
                            // added. The macOS branch above adds by values and then tags the last
                            // row instead.
                            DataGridViewRow r = (DataGridViewRow)dgvDrives.RowTemplate.Clone();
                            r.CreateCells(dgvDrives);
                            r.Cells[0].Value = sDevice[2];
                            r.Cells[1].Value = "vid: " + sDevice[0] + " pid: " + sDevice[1];
                            r.Tag = sDevice;
                            dgvDrives.Rows.Add(r);
                        }
                    }
                }
                // toolStripButton3 starts disabled and is enabled only while at least one row
                // exists.
                toolStripButton3.Enabled = dgvDrives.Rows.Count > 0;
            }
            // Sizes the columns and the visible rows to the new contents.
            dgvDrives.AutoResizeColumns();
            dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
            dgvDrives.Refresh();
        }

        /// <summary>
        /// Maps Environment.OSVersion.Platform to Platform. Mono reports macOS as Unix, so a Unix
        /// system counts as MacOS when /Applications, /System, /Users and /Volumes all exist, and
        /// as Linux otherwise.
        /// </summary>
        public static Platform RunningPlatform()
        {
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.Unix:
					// The single & evaluates all four Directory.Exists calls even after one is
					// false; the result is the same as with &&.
					if (Directory.Exists("/Applications")
						& Directory.Exists("/System")
						& Directory.Exists("/Users")
						& Directory.Exists("/Volumes"))
					{
						return Platform.MacOS;
					}
					else
					{
						return Platform.Linux;
					}						
				case PlatformID.MacOSX:
					return Platform.MacOS;

				case PlatformID.Win32NT:
					return Platform.Windows;
					
				// Any other PlatformID, such as WinCE, gives Unknown, which outside the
				// constructor takes the same paths as Windows.
				default:
					return Platform.Unknown;
			}
		}

        /// <summary>
        /// Writes the ids stored in the clicked row into the driver's Info.plist. It sets the two
        /// values through XmlDocument and saves over the same stream, then reopens the file as text
        /// to remove the first "[" and the first "]" and writes the text back. Finally it marks the
        /// row green and detaches itself from the double-click event. Missing ids or a missing
        /// plist mark the row red.
        /// </summary>
        private void dgvDrives_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header arrives with RowIndex -1.
            if (e.RowIndex < 0)
                return;

            // The bundle may have disappeared since check(); if so, the row turns red and the grid
            // is disabled.
            if ((RunningPlatform() == Platform.MacOS) && !Directory.Exists("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle"))
            {
                dgvDrives.Rows[e.RowIndex].Selected = false;
                dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                dgvDrives.Rows[e.RowIndex].Cells[1].Value = UIlanguage.get("uiMacIfdNoIFD");
                dgvDrives.Rows[e.RowIndex].Cells[1].ToolTipText = UIlanguage.get("uiMacIfdNoIFD");
                dgvDrives.Enabled = false;
                dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
                dgvDrives.Refresh();
                return;
            }

            if (RunningPlatform() == Platform.MacOS)
            {
                #region MAC System
                try
                {
                    // The array stored by check(): {vendor, product, display name}.
                    string[] sDevice = (string[])dgvDrives.Rows[e.RowIndex].Tag;

                    if (sDevice[0] != "" && File.Exists("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle/Contents/Info.plist"))
                    {
                        XmlDocument x = new XmlDocument();
                        x.XmlResolver = null;
                        // FileShare.None keeps other processes from opening the plist while it is
                        // rewritten.
                        FileStream fs = new FileStream("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle/Contents/Info.plist", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        x.Load(fs);

                        // Takes the first element whose text contains ifdVendorID and writes into
                        // its next sibling. Only the first six characters of each id are written
                        // and the rest is dropped. A value shorter than six throws
                        // ArgumentOutOfRangeException, which the catch below turns into a red
                        // error row.
                        x.SelectSingleNode("//*[text()[contains(.,'ifdVendorID')]]").NextSibling.InnerText = sDevice[0].Substring(0, 6);
                        x.SelectSingleNode("//*[text()[contains(.,'ifdProductID')]]").NextSibling.InnerText = sDevice[1].Substring(0, 6);

                        // Rewinding and truncating before Save overwrites the file in place
                        // instead of appending after the old content.
                        fs.Seek(0, SeekOrigin.Begin);
                        fs.SetLength(0);
                        x.Save(fs);
                        fs.Flush();
                        fs.Close();
                        x = null;

                        fs = new FileStream("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle/Contents/Info.plist", FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        StreamReader sr = new StreamReader(fs);
                        String file = sr.ReadToEnd();
                        sr.Close();
                        // Only the first "[" and the first "]" are removed: "a[b]c[d]" becomes
                        // "abc[d]".
                        if (file.IndexOf("[") != -1)
                            file = file.Remove(file.IndexOf("["), 1);
                        if (file.IndexOf("]") != -1)
                            file = file.Remove(file.IndexOf("]"), 1);
                        // FileMode.Truncate empties the existing file before the cleaned text is
                        // written.
                        fs = new FileStream("/usr/local/libexec/SmartCardServices/drivers/ifd_tsecscv3.bundle/Contents/Info.plist", FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite);
                        StreamWriter sw = new StreamWriter(fs);
                        sw.Write(file);
                        sw.Flush();
                        sw.Close();

                        dgvDrives.Rows[e.RowIndex].Selected = false;
                        dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Green;
                        // Once one row is written, double-clicks no longer reach this handler;
                        // toolStripButton3 still calls it directly.
                        dgvDrives.CellDoubleClick -= new DataGridViewCellEventHandler(dgvDrives_CellDoubleClick);
                        dgvDrives.Rows[e.RowIndex].Cells[1].Value = UIlanguage.get("uiMacIfdSuccess");
                        dgvDrives.Rows[e.RowIndex].Cells[1].ToolTipText = UIlanguage.get("uiMacIfdSuccess");
                    }
                    else
                    {
                        dgvDrives.Rows[e.RowIndex].Selected = false;
                        dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                        dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
                        dgvDrives.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is appended to the localized error text in the comment
                    // cell.
                    dgvDrives.Rows[e.RowIndex].Selected = false;
                    dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                    dgvDrives.Rows[e.RowIndex].Cells[1].Value = UIlanguage.get("uiMacIfdError") + ex.Message;
                    dgvDrives.Rows[e.RowIndex].Cells[1].ToolTipText = UIlanguage.get("uiMacIfdError");
                    dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
                    dgvDrives.Refresh();
                }
                #endregion
            }
            else
            {
                #region Windows
                // This branch has no try block, so a failure opening or parsing the file, or a
                // short id in Substring, leaves the handler as an exception.
                string[] sDevice = (string[])dgvDrives.Rows[e.RowIndex].Tag;

                // Outside macOS the plist is read from a fixed path on drive Z: instead of the
                // installed bundle location.
                if (sDevice[0] != "" && File.Exists(@"Z:\tg\ifd_tsecscv3.bundle\Contents\Info.plist"))
                {
                    XmlDocument x = new XmlDocument();
                    x.XmlResolver = null;
                    FileStream fs = new FileStream(@"Z:\tg\ifd_tsecscv3.bundle\Contents\Info.plist", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    x.Load(fs);

                    x.SelectSingleNode("//*[text()[contains(.,'ifdVendorID')]]").NextSibling.InnerText = sDevice[0].Substring(0, 6);
                    x.SelectSingleNode("//*[text()[contains(.,'ifdProductID')]]").NextSibling.InnerText = sDevice[1].Substring(0, 6);

                    fs.Seek(0, SeekOrigin.Begin);
                    fs.SetLength(0);
                    // Unlike the macOS branch, saving goes through an XmlWriter with UTF-8
                    // encoding and indentation.
                    XmlWriterSettings writerSettings = new XmlWriterSettings();
                    writerSettings.Encoding = Encoding.UTF8;
                    writerSettings.CheckCharacters = true;
                    writerSettings.ConformanceLevel = ConformanceLevel.Document;
                    writerSettings.Indent = true; //--Indentation occurs
                    // With CloseOutput set, disposing the writer also closes fs, so the stream is
                    // closed before the file is reopened below.
                    writerSettings.CloseOutput = true;

                    using (XmlWriter writer = XmlWriter.Create(fs, writerSettings))
                    {
                        x.Save(writer);
                        writer.Flush();
                    }
                    x = null;

                    fs = new FileStream(@"Z:\tg\ifd_tsecscv3.bundle\Contents\Info.plist", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(fs);
                    String file = sr.ReadToEnd();
                    sr.Close();
                    if (file.IndexOf("[") != -1)
                        file = file.Remove(file.IndexOf("["), 1);
                    if (file.IndexOf("]") != -1)
                        file = file.Remove(file.IndexOf("]"), 1);
              
                    fs = new FileStream(@"Z:\tg\ifd_tsecscv3.bundle\Contents\Info.plist", FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    StreamWriter sw = new StreamWriter(fs);                   
                    sw.Write(file);
                    sw.Close();

                    dgvDrives.Rows[e.RowIndex].Selected = false;
                    dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Green;
                    // Same as the macOS success path, except no tool tip is set and the grid is
                    // not refreshed.
                    dgvDrives.CellDoubleClick -= new DataGridViewCellEventHandler(dgvDrives_CellDoubleClick);
                    dgvDrives.Rows[e.RowIndex].Cells[1].Value = UIlanguage.get("uiMacIfdSuccess");
                    dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
                }
                else
                {
                    dgvDrives.Rows[e.RowIndex].Selected = false;
                    dgvDrives.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                    dgvDrives.AutoResizeRows(DataGridViewAutoSizeRowsMode.DisplayedCells);
                    dgvDrives.Refresh();
                }
               #endregion 
            }
           
        }


        /// <summary>
        /// Fires whenever a row becomes current, by mouse or keyboard, and records it for
        /// toolStripButton3.
        /// </summary>
        private void dgvDrives_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            col = e.ColumnIndex;
            row = e.RowIndex;
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            // Both values are -1 until a row is entered after the latest check().
            if (row != -1 && col != -1)
            {
                // Calling the handler directly rather than through the event means saving still
                // works after the double-click subscription was removed.
                dgvDrives_CellDoubleClick(sender, new DataGridViewCellEventArgs(col, row));
        }
        }
    }
}
