/*
 * Lets the user keep a list of gateway accounts, each an ID and a key, and mark at most one of
 * them as the default through the check boxes. On load, the serialized account array in
 * Settings.GatewayAccounts is read into _accounts and shown in clbAccounts. The add, remove and
 * check actions change _accounts and the list box together. Save writes the whole array back into
 * the same Settings field. Settings must be assigned before the control loads, because the load
 * handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonCL;

namespace SettingsCtrlCL
{
    public partial class ctrlGatewayAccounts : UserControl, ISettings
    {
        /// <summary>
        /// Working copy of the accounts. The list box shows only each GatewayID, so entries are
        /// matched back to this list by their ID text.
        /// </summary>
        private List<CommonCL.GatewayAccountSetting> _accounts = new List<CommonCL.GatewayAccountSetting>();

        public ctrlGatewayAccounts()
        {
            InitializeComponent();
        }

        private void ctrlGatewayAccounts_Load(object sender, EventArgs e)
        {
            this.groupBox1.Text = FieldNames.GatewayAccounts;
            this.btnAdd.Text = Buttons.Add;
            this.btnRemove.Text = Buttons.Remove;
            // A null or empty string leaves the list empty instead of being passed to the
            // deserializer.
            if (this.Settings.GatewayAccounts != null && this.Settings.GatewayAccounts.Length > 0) {
                this._accounts.AddRange(
                    CommonCL.Serializer<CommonCL.GatewayAccountSetting[]>.FromString(this.Settings.GatewayAccounts));
            }

            this.PopulateAcocunts();
        }

        public void Save()
        {
            // Replaces the stored string with the current list, including the IsDefault flags.
            // Nothing reaches Settings until this runs.
            this.Settings.GatewayAccounts =
                CommonCL.Serializer<CommonCL.GatewayAccountSetting[]>.ToString(this._accounts.ToArray());
        }

        public Settings Settings {
            get;
            set;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            frmGatewayAccount frm = new frmGatewayAccount();
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                CommonCL.GatewayAccountSetting setting = new CommonCL.GatewayAccountSetting();
                setting.GatewayID = frm.GatewayID;
                setting.GatewayKey = frm.GatewayKey;
                // New accounts start unchecked. The item is appended to the list box directly
                // instead of rebuilding the list.
                setting.IsDefault = false;
                this._accounts.Add(setting);

                this.clbAccounts.Items.Add(setting.GatewayID);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (this.clbAccounts.SelectedItem == null) {
                return;
            }

            CommonCL.GatewayAccountSetting removeSetting = null;
            // The loop does not stop at a match, so if two accounts share an ID, only the last of
            // them is removed.
            for(int i=0; i<this._accounts.Count; i++) {
                if (this._accounts[i].GatewayID == this.clbAccounts.GetItemText(this.clbAccounts.SelectedItem)) {
                    removeSetting = this._accounts[i];
                }
            }

            if (removeSetting != null) {
                this._accounts.Remove(removeSetting);
            }

            this.PopulateAcocunts();
        }

        private void PopulateAcocunts()
        {
            // Rebuilds the list from _accounts. Checking an item here raises ItemCheck, which
            // clears every other IsDefault flag, including flags on accounts not shown yet. The
            // first account flagged as default therefore stays the only one.
            this.clbAccounts.Items.Clear();
            foreach (CommonCL.GatewayAccountSetting setting in this._accounts) {
                this.clbAccounts.Items.Add(setting.GatewayID);
                if (setting.IsDefault) {
                    this.clbAccounts.SetItemChecked(this.clbAccounts.FindStringExact(setting.GatewayID), true);
                }
            }
        }

        private void clbAccounts_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so e.NewValue is the state about to
            // be applied.
            string gatewayId = this.clbAccounts.GetItemText(this.clbAccounts.Items[e.Index]);
            if (e.NewValue == CheckState.Checked) {
                // Checking makes this account the only default. Every flag is cleared, the
                // matching account is set, and every other item is unchecked. Each item whose
                // state changes raises this handler again through the else branch.
                var old = this._accounts.Where(p => p.IsDefault == true);
                for (int i = 0; i < old.ToArray().Length; i++) {
                    old.ToArray()[i].IsDefault = false;
                }

                var enableSetting = this._accounts.Where(p => p.GatewayID == gatewayId);
                if (enableSetting.ToArray().Length > 0) {
                    enableSetting.ToArray()[0].IsDefault = true;
                }
                
                for(int i=0; i<this.clbAccounts.Items.Count; i++) {
                    if (i != e.Index) {
                        this.clbAccounts.SetItemCheckState(i, CheckState.Unchecked);
                    }
                }
            } else {
                // Unchecking clears the flag on the first account with this ID.
                var old = this._accounts.Where(p => p.GatewayID == gatewayId);
                if (old.ToArray().Length > 0) {
                    old.ToArray()[0].IsDefault = false;
                }
            }
        }
    }
}
