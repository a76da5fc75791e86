/*
 * Lists key/value pairs in a two-column read-only grid under a localized header. The pairs are
 * kept in myValues, and every grid row is rebuilt from that list whenever a pair is added or the
 * language changes. The context menu copies the selected value to the clipboard, saves it as text,
 * or decodes it from hex and saves the bytes. Its items are enabled only when exactly one row is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace libInterface
{
    public partial class ucParamsView : ucLanguage
    {
        /// <summary>
        /// Holds the language key of the header, not its text; updateLanguage looks it up each time
        /// it runs.
        /// </summary>
        string myHeaderLink;

        public ucParamsView(string sDescription, libSmartCard.UI.mL Language) : base(Language)
        {
            InitializeComponent();
            myHeaderLink = sDescription;
            // Applies the initial language right away; myValues is already an empty list from its
            // initializer, so no rows are added yet.
            updateLanguage(Language.Language);
        }

		public ucParamsView(string sDescription, libSmartCard.UI.mL Language, KeyValuePair<string, string>[] Values) : this(sDescription, Language)
        {
            addKeys(Values);
        }

        List<KeyValuePair<string, string>> myValues = new List<KeyValuePair<string, string>>();

        public override void updateLanguage(libSmartCard.UI.Languages l)
        {
            // The language is set on myLanguage before any lookup, so every label, menu item and
            // row uses the new one.
            myLanguage.Language = l;
            lHeader.Text = myLanguage.get(myHeaderLink);           
            dgvData.Columns[0].HeaderText = myLanguage.get("params_iColHeader1");
            dgvData.Columns[1].HeaderText = myLanguage.get("params_iColHeader2");
            mCopyValue.Text = myLanguage.get("params_menu_copy");
            mSaveValue.Text = myLanguage.get("params_menu_save");
            mBinarySaveValue.Text = myLanguage.get("params_menu_saveBinary");
            saveFileDialog1.Title = myLanguage.get("mSaveFile");
            updateRows();
        }

        /// <summary>
        /// GridView dem lesefähigem Schlüssel/Wertepaar hinzufügen
        /// </summary>
        public void updateRows()
        {
            
            // Rows are rebuilt from scratch: the key goes through myLanguage.getOrNot, and the
            // value is shown as stored.
            dgvData.Rows.Clear();
            foreach (KeyValuePair<string, string> kv in myValues)
            {
                dgvData.Rows.Add(new object[] { myLanguage.getOrNot(kv.Key), kv.Value });
            }
        }

        /// <summary>
        /// Nimmt einen Key auf
        /// </summary>
        public void addKey(string sKey, string sValue)
        {
            myValues.Add(new KeyValuePair<string, string>(sKey, sValue));
            // Each addition rebuilds the whole grid, so addKeys with n pairs rebuilds it n times.
            updateRows();

        }

        /// <summary>
        /// nimmt Boolean Value als Value auf
        /// </summary>
        public void addKey(string sKey, bool bChecked)
        {
            // bool.ToString stores True or False as the value text.
            addKey(sKey, bChecked.ToString());
        }

        public void addKeys(KeyValuePair <string, string>[] Values)
        {
            foreach(KeyValuePair <string, string> k in Values)
            {
                addKey(k);
            }
        }

        /// <summary>
        /// nimmt einen Key als Value auf
        /// </summary>
        public void addKey(KeyValuePair<string, string> k)
        {
            addKey(k.Key, k.Value);
        }

        public void Clear()
        {
            // Only the list is emptied; rows stay in the grid until updateRows runs, for example
            // through the next addKey or a language change.
            myValues.Clear();
        }

        private void cmParamsView_Opening(object sender, CancelEventArgs e)
        {
			// One chained assignment enables all three items only when exactly one row is
			// selected.
			mSaveValue.Enabled = mCopyValue.Enabled = mBinarySaveValue.Enabled = dgvData.SelectedRows.Count == 1;
          
			if (mBinarySaveValue.Enabled)
			{
				// Binary save stays enabled only if HexStringToByte returns a non-null array for
				// the cell text.
				mBinarySaveValue.Enabled = libPCSC.HelperClass.HexStringToByte(dgvData.SelectedRows[0].Cells[1].Value.ToString()) != null;
			}

        }

        private void mCopyValue_Click(object sender, EventArgs e)
        {
			if (dgvData.SelectedRows.Count == 1)
            {
                Clipboard.SetText(dgvData.SelectedRows[0].Cells[1].Value.ToString());
            }
           
        }

        private void mBinarySaveValue_Click(object sender, EventArgs e)
        {
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // SelectedRows[0] relies on the menu item having been enabled only for a single
                // selected row; the null check repeats the parse test made when the menu opened.
                byte[] buffer = libPCSC.HelperClass.HexStringToByte(dgvData.SelectedRows[0].Cells[1].Value.ToString());
                if (buffer != null)
                {
                    System.IO.File.WriteAllBytes(saveFileDialog1.FileName, buffer);
                }
            }
        }

        private void mSaveValue_Click(object sender, EventArgs e)
        {
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The value is written as text exactly as the grid shows it; the dialog appends
                // its dat default extension when the user types a name without one.
                System.IO.File.WriteAllText(saveFileDialog1.FileName, dgvData.SelectedRows[0].Cells[1].Value.ToString());
            }
        }
    }
}
