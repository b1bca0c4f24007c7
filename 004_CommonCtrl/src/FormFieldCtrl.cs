using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CommonCtrl
{
    /// <summary>
    /// A labelled text field of a wizard step: a label beside a text box ("txtValue"), with its
    /// own validation (required, regular expression) and error mark.
    /// </summary>
    public class FormFieldCtrl : UserControl, ISupportsValidation, IFocusControl
    {
        private readonly TableLayoutPanel _layout = new TableLayoutPanel();
        private readonly Label _label = new Label();
        private readonly TextBox _txtValue = new TextBox();
        private readonly ErrorProvider _errorProvider = new ErrorProvider();
        private string _textWhenDisabledAndEmpty;
        private bool _showingHint;
        private float _splitDistance = 50F;
        private SizeType _splitSizeType = SizeType.Percent;

        /// <summary>
        /// An empty field.
        /// </summary>
        public FormFieldCtrl()
        {
            _layout.Dock = DockStyle.Fill;
            _layout.ColumnCount = 2;
            _layout.RowCount = 1;
            _layout.Margin = new Padding(0);
            _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _label.Name = "lblLabel";
            _label.Dock = DockStyle.Fill;
            _label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _txtValue.Name = "txtValue";
            _txtValue.Dock = DockStyle.Fill;
            _txtValue.TextChanged += (s, e) => OnTextChanged(e);
            _layout.Controls.Add(_label, 0, 0);
            _layout.Controls.Add(_txtValue, 1, 0);
            _errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            Controls.Add(_layout);
            Size = new System.Drawing.Size(250, 27);
            ApplySplit();
        }

        /// <summary>
        /// The caption beside the field.
        /// </summary>
        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// The text entered; never null (null sets an empty field).
        /// </summary>
        public string Value
        {
            get { return _showingHint ? "" : _txtValue.Text; }
            set
            {
                _showingHint = false;
                _txtValue.Text = value ?? "";
                UpdateHint();
            }
        }

        /// <summary>
        /// The most characters the field takes.
        /// </summary>
        public int MaxLength
        {
            get { return _txtValue.MaxLength; }
            set { _txtValue.MaxLength = value; }
        }

        /// <summary>
        /// The pattern a non-empty value must match as a whole; null or empty for none.
        /// </summary>
        public string RegularExpression { get; set; }

        /// <summary>
        /// True when an empty value is invalid.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// The error shown when the value is invalid.
        /// </summary>
        public string ValidationErrorMessage { get; set; }

        /// <summary>
        /// The text shown (not the value) while the field is disabled and empty.
        /// </summary>
        public string TextWhenDisabledAndEmpty
        {
            get { return _textWhenDisabledAndEmpty; }
            set
            {
                _textWhenDisabledAndEmpty = value;
                UpdateHint();
            }
        }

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
        /// Whether <see cref="SplitDistance"/> is a percentage or pixels; the field takes the rest.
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
        /// Checks the value: an empty one is valid unless <see cref="Required"/>; a non-empty one
        /// must match <see cref="RegularExpression"/> as a whole. An invalid value shows
        /// <see cref="ValidationErrorMessage"/>.
        /// </summary>
        public bool IsValid()
        {
            SetError(null);
            string value = Value;
            bool valid;
            if (value.Length == 0)
            {
                valid = !Required;
            }
            else if (string.IsNullOrEmpty(RegularExpression))
            {
                valid = true;
            }
            else
            {
                Match match = Regex.Match(value, RegularExpression);
                valid = match.Success && match.Index == 0 && match.Length == value.Length;
            }
            if (!valid)
            {
                SetError(ValidationErrorMessage);
            }
            return valid;
        }

        /// <summary>
        /// Marks the field with <paramref name="message"/>; null or empty clears the mark.
        /// </summary>
        public void SetError(string message)
        {
            _errorProvider.SetError(_txtValue, message ?? "");
        }

        /// <summary>
        /// Puts the input focus into the field.
        /// </summary>
        public void SetFormFieldFocus()
        {
            _txtValue.Focus();
        }

        /// <summary>
        /// Shows or hides <see cref="TextWhenDisabledAndEmpty"/> as the field is disabled or enabled.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            UpdateHint();
            base.OnEnabledChanged(e);
        }

        private void UpdateHint()
        {
            bool hint = !Enabled && !string.IsNullOrEmpty(_textWhenDisabledAndEmpty) && Value.Length == 0;
            if (hint)
            {
                _showingHint = true;
                _txtValue.Text = _textWhenDisabledAndEmpty;
            }
            else if (_showingHint)
            {
                _showingHint = false;
                _txtValue.Text = "";
            }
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
