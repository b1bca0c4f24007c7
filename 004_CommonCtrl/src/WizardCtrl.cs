using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace CommonCtrl
{
    /// <summary>
    /// The frame of the payment wizard: a banner with the branding image and the step title,
    /// the steps (one shown at a time) and the Back, Next, Submit and Cancel buttons with the
    /// help and support links. The buttons only raise their events (Next once the shown step is
    /// valid); the host moves between the steps.
    /// </summary>
    public class WizardCtrl : UserControl
    {
        /// <summary>
        /// The help pages <see cref="GetHelpUrl"/> knows.
        /// </summary>
        public enum HelpUrlTypes
        {
            SaleUrl,
            AuthUrl,
            CaptureUrl,
            ForceUrl,
            CreditByReferenceUrl,
            CreditUrl,
            MultiPaymentUrl,
            VaultHelpUrl,
            Settings
        }

        private readonly List<Control> _steps = new List<Control>();
        private readonly PictureBox _branding = new PictureBox();
        private readonly Label _title = new Label();
        private readonly Panel _content = new Panel();
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel();
        private readonly Button _btnBack = new Button();
        private readonly Button _btnNext = new Button();
        private readonly Button _btnSubmit = new Button();
        private readonly Button _btnCancel = new Button();
        private readonly LinkLabel _lnkHelp = new LinkLabel();
        private readonly LinkLabel _lnkSupport = new LinkLabel();
        private readonly Label _lblBusy = new Label();
        private int _activeStepIndex = -1;

        /// <summary>
        /// Raised by the Submit button.
        /// </summary>
        public event EventHandler SubmitClicked;

        /// <summary>
        /// Raised by the Cancel button.
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Raised by the Next button once the shown step is valid.
        /// </summary>
        public event EventHandler NextClicked;

        /// <summary>
        /// Raised by the Back button.
        /// </summary>
        public event EventHandler BackClicked;

        /// <summary>
        /// A wizard without steps, filling its parent.
        /// </summary>
        public WizardCtrl()
        {
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Font = new Font("Verdana", 8.25F);

            Panel banner = new Panel { Dock = DockStyle.Top, Height = 70 };
            _branding.Dock = DockStyle.Left;
            _branding.Width = 180;
            _branding.SizeMode = PictureBoxSizeMode.Zoom;
            _title.Dock = DockStyle.Fill;
            _title.TextAlign = ContentAlignment.MiddleLeft;
            _title.Font = new Font("Verdana", 12F, FontStyle.Bold);
            banner.Controls.Add(_title);
            banner.Controls.Add(_branding);

            _buttons.Dock = DockStyle.Bottom;
            _buttons.Height = 40;
            _buttons.FlowDirection = FlowDirection.RightToLeft;
            _buttons.Padding = new Padding(8);
            AddButton(_btnCancel, "btnCancel", FieldNames.Cancel, (s, e) => CancelClicked?.Invoke(this, e));
            AddButton(_btnSubmit, "btnSubmit", FieldNames.Submit, (s, e) => SubmitClicked?.Invoke(this, e));
            AddButton(_btnNext, "btnNext", FieldNames.Next, btnNext_Click);
            AddButton(_btnBack, "btnBack", FieldNames.Back, (s, e) => BackClicked?.Invoke(this, e));
            _btnBack.Enabled = false;
            AddLink(_lnkSupport, FieldNames.Support, () => SupportUrl);
            AddLink(_lnkHelp, FieldNames.Help, () => HelpUrl);
            _lblBusy.Text = FieldNames.Processing;
            _lblBusy.AutoSize = true;
            _lblBusy.Visible = false;
            _lblBusy.Margin = new Padding(3, 6, 3, 3);
            _buttons.Controls.Add(_lblBusy);

            _content.Dock = DockStyle.Fill;
            _content.Padding = new Padding(20, 10, 20, 0);
            Controls.Add(_content);
            Controls.Add(_buttons);
            Controls.Add(banner);
        }

        /// <summary>
        /// The merchant's logo shown in the banner.
        /// </summary>
        public Image BrandingImage
        {
            get { return _branding.Image; }
            set { _branding.Image = value; }
        }

        /// <summary>
        /// The page the support link opens; the link shows only when set.
        /// </summary>
        public string SupportUrl { get; set; }

        /// <summary>
        /// The page the help link opens; the link shows only when set.
        /// </summary>
        public string HelpUrl { get; set; }

        public bool SubmitButtonEnabled { get { return _btnSubmit.Enabled; } set { _btnSubmit.Enabled = value; } }
        public bool SubmitButtonVisible { get { return _btnSubmit.Visible; } set { _btnSubmit.Visible = value; } }
        public bool NextButtonEnabled { get { return _btnNext.Enabled; } set { _btnNext.Enabled = value; } }
        public bool NextButtonVisible { get { return _btnNext.Visible; } set { _btnNext.Visible = value; } }
        public bool BackButtonEnabled { get { return _btnBack.Enabled; } set { _btnBack.Enabled = value; } }
        public bool BackButtonVisible { get { return _btnBack.Visible; } set { _btnBack.Visible = value; } }

        /// <summary>
        /// The number of steps.
        /// </summary>
        public int StepCount
        {
            get { return _steps.Count; }
        }

        /// <summary>
        /// The step shown, or null when there is none.
        /// </summary>
        public Control ActiveStep
        {
            get { return _activeStepIndex >= 0 && _activeStepIndex < _steps.Count ? _steps[_activeStepIndex] : null; }
        }

        /// <summary>
        /// The index of the step shown; setting it shows that step under its title (the step's
        /// Text) and focuses its first field.
        /// </summary>
        public int ActiveStepIndex
        {
            get { return _activeStepIndex; }
            set
            {
                _activeStepIndex = value;
                for (int i = 0; i < _steps.Count; i++)
                {
                    _steps[i].Visible = i == value;
                }
                Control step = ActiveStep;
                if (step != null)
                {
                    _title.Text = step.Text;
                    (step as IFocusControl)?.SetFormFieldFocus();
                }
            }
        }

        /// <summary>
        /// Adds a step after the others; the first step added is shown.
        /// </summary>
        public void AddWizardStep(Control step)
        {
            step.Location = new Point(_content.Padding.Left, _content.Padding.Top);
            step.Visible = false;
            _steps.Add(step);
            _content.Controls.Add(step);
            if (_activeStepIndex < 0)
            {
                ActiveStepIndex = 0;
            }
        }

        /// <summary>
        /// Removes (and disposes) the step at <paramref name="index"/>.
        /// </summary>
        public void RemoveWizardStepAt(int index)
        {
            Control step = _steps[index];
            _steps.RemoveAt(index);
            _content.Controls.Remove(step);
            step.Dispose();
            if (_activeStepIndex >= _steps.Count)
            {
                ActiveStepIndex = _steps.Count - 1;
            }
        }

        /// <summary>
        /// Validates the steps in order; the first invalid one is shown and false returned.
        /// </summary>
        public bool IsValid()
        {
            for (int i = 0; i < _steps.Count; i++)
            {
                ISupportsValidation step = _steps[i] as ISupportsValidation;
                if (step != null && !step.IsValid())
                {
                    ActiveStepIndex = i;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// While busy, the steps and the buttons are disabled and "Processing..." is shown.
        /// </summary>
        public void ShowBusy(bool busy)
        {
            _content.Enabled = !busy;
            foreach (Control control in _buttons.Controls)
            {
                control.Enabled = !busy || control == _lblBusy;
            }
            _lblBusy.Visible = busy;
            Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// The address of a help page (the resource FieldNames.HelpUrl with the page's name).
        /// </summary>
        public static string GetHelpUrl(HelpUrlTypes type)
        {
            return string.Format(FieldNames.HelpUrl, type);
        }

        /// <summary>
        /// Shows the help and support links that have an address.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            _lnkHelp.Visible = !string.IsNullOrEmpty(HelpUrl);
            _lnkSupport.Visible = !string.IsNullOrEmpty(SupportUrl);
            base.OnLoad(e);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            ISupportsValidation step = ActiveStep as ISupportsValidation;
            if (step == null || step.IsValid())
            {
                NextClicked?.Invoke(this, e);
            }
        }

        private void AddButton(Button button, string name, string text, EventHandler click)
        {
            button.Name = name;
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            _buttons.Controls.Add(button);
        }

        private void AddLink(LinkLabel link, string text, Func<string> url)
        {
            link.Text = text;
            link.AutoSize = true;
            link.Margin = new Padding(3, 6, 3, 3);
            link.LinkClicked += (s, e) => Process.Start(url());
            _buttons.Controls.Add(link);
        }
    }
}
