using System;
using System.Windows.Forms;

namespace CommonCtrl
{
    /// <summary>
    /// A labelled drop-down list of a wizard step: a label beside a list ("ddlValue") of the
    /// <see cref="Items"/>; valid once an item is chosen.
    /// </summary>
    public class DropDownFieldCtrl : UserControl, ISupportsValidation, IFocusControl
    {
        private readonly TableLayoutPanel _layout = new TableLayoutPanel();
        private readonly Label _label = new Label();
        private readonly ComboBox _ddlValue = new ComboBox();
        private readonly ErrorProvider _errorProvider = new ErrorProvider();
        private float _splitDistance = 50F;
        private SizeType _splitSizeType = SizeType.Percent;

        /// <summary>
        /// An empty list.
        /// </summary>
        public DropDownFieldCtrl()
        {
            _layout.Dock = DockStyle.Fill;
            _layout.ColumnCount = 2;
            _layout.RowCount = 1;
            _layout.Margin = new Padding(0);
            _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _label.Dock = DockStyle.Fill;
            _label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _ddlValue.Name = "ddlValue";
            _ddlValue.Dock = DockStyle.Fill;
            _ddlValue.DropDownStyle = ComboBoxStyle.DropDownList;
            _ddlValue.SelectedIndexChanged += (s, e) => OnTextChanged(e);
            _layout.Controls.Add(_label, 0, 0);
            _layout.Controls.Add(_ddlValue, 1, 0);
            _errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            Controls.Add(_layout);
            Size = new System.Drawing.Size(250, 27);
            ApplySplit();
        }

        /// <summary>
        /// The caption beside the list.
        /// </summary>
        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// The texts offered; null empties the list.
        /// </summary>
        public string[] Items
        {
            get
            {
                string[] items = new string[_ddlValue.Items.Count];
                _ddlValue.Items.CopyTo(items, 0);
                return items;
            }
            set
            {
                _ddlValue.Items.Clear();
                if (value != null)
                {
                    _ddlValue.Items.AddRange(value);
                }
            }
        }

        /// <summary>
        /// The text chosen, or null when none is; setting a text not in the list clears the choice.
        /// </summary>
        public string Value
        {
            get { return (string)_ddlValue.SelectedItem; }
            set { _ddlValue.SelectedIndex = value == null ? -1 : _ddlValue.Items.IndexOf(value); }
        }

        /// <summary>
        /// The error shown when nothing is chosen.
        /// </summary>
        public string ValidationErrorMessage { get; set; }

        /// <summary>
        /// The width of the label column, in the unit of <see cref="SplitSizeType"/>.
        /// </summary>
        public float SplitDistance
        {
            get { return _splitDistance; }
            set
            {
                _splitDistance = value;
                ApplySplit();
            }
        }

        /// <summary>
        /// Whether <see cref="SplitDistance"/> is a percentage or pixels; the list takes the rest.
        /// </summary>
        public SizeType SplitSizeType
        {
            get { return _splitSizeType; }
            set
            {
                _splitSizeType = value;
                ApplySplit();
            }
        }

        /// <summary>
        /// True once an item is chosen; otherwise shows <see cref="ValidationErrorMessage"/>.
        /// </summary>
        public bool IsValid()
        {
            bool valid = _ddlValue.SelectedIndex >= 0;
            _errorProvider.SetError(_ddlValue, valid ? "" : ValidationErrorMessage ?? "");
            return valid;
        }

        /// <summary>
        /// Puts the input focus on the list.
        /// </summary>
        public void SetFormFieldFocus()
        {
            _ddlValue.Focus();
        }

        private void ApplySplit()
        {
            _layout.ColumnStyles.Clear();
            _layout.ColumnStyles.Add(new ColumnStyle(_splitSizeType, _splitDistance));
            _layout.ColumnStyles.Add(_splitSizeType == SizeType.Percent
                ? new ColumnStyle(SizeType.Percent, Math.Max(0F, 100F - _splitDistance))
                : new ColumnStyle(SizeType.Percent, 100F));
        }
    }
}
