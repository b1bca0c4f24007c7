/*
 * A topmost window keeps a running text log of terminal commands, responses and status messages.
 * ShowTrace builds one shared instance on its own background STA thread, which runs the form's
 * message loop. CloseTrace and WriteLine marshal onto that thread with Invoke when they are called
 * from elsewhere. On load the form restores its saved position, and it saves its position again
 * each time it moves. The buttons add a bookmark line, copy the selected text, clear the log or
 * open the settings form.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using TORDALOR.CardPresent.Terminals;
using EquinoxL5300EMV.API.Models;

namespace EquinoxL5300EMV.API
{
    public partial class frmTrace : Form
    {
        /// <summary>
        /// The shared instance. It is assigned on the trace thread, so it can still be null for a
        /// short time after ShowTrace returns.
        /// </summary>
        private static Form _traceForm = null;

        private TextBox txtTrace;
        private Button btnAddBookmark;
        private Button btnCopy;
        private Button btnClearAll;
        private Button btnTerminalDiagnostic;

        private System.ComponentModel.IContainer components = null;

        public frmTrace()
        {
            InitializeComponent();            
        }

        private void frmTrace_Load(object sender, EventArgs e)
        {
            this.Subscribe();

            var data= ConfigHelper.RestoreFormPosition(this.Name.ToUpper());
            this.Location = data.Location;
            this.WindowState = data.WindowState;
            // The handler is attached only after the saved location is applied, so restoring the
            // position does not trigger a save.
            this.LocationChanged += frmTrace_LocationChanged;
        }

        public static void ShowTrace()
        {

            if (_traceForm == null || _traceForm.IsDisposed)
            {
                Thread consoleThread = new Thread(() =>
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    _traceForm = new frmTrace();
                    Application.Run(_traceForm);

                });

                // As a background thread, it does not keep the process running. WinForms needs STA
                // for features such as the clipboard used by Copy.
                consoleThread.IsBackground = true;
                consoleThread.SetApartmentState(ApartmentState.STA);
                consoleThread.Start();
            }
        }


        public static void CloseTrace()
        {
            if (_traceForm != null && !_traceForm.IsDisposed)
            {
                if (_traceForm.InvokeRequired)
                {
                    // Invoke blocks the caller until the close has run on the form's thread.
                    _traceForm.Invoke(new Action(() => _traceForm.Close()));
                }
                else
                {
                    _traceForm.Close();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void frmTrace_FormClosing(object sender, FormClosingEventArgs e)
        {
            Unsubscribe();
            this.LocationChanged -= frmTrace_LocationChanged;
        }

        private void TerminalService_OnStatusChanged(TerminalStatusCode statusCode, string message)
        {
            // The status line starts with a blank line and uses the enum member's name, giving
            // "***** Name: message *****".
            WriteLine("\r\n***** " + Enum.GetName(typeof(TerminalStatusCode), statusCode) + ": " + message + " *****");
        }

        private void FPEHelper_OnTerminalCommand(string sCommand)
        {
            WriteLine(CurrentTime + " - COMMAND:> " + sCommand);
        }

        private void FPE_ReceivedData(string strData)
        {
            WriteLine(CurrentTime + " - RESPONSE:> " + strData);
        }

        private void WriteLine(string sText)
        {
            // Once the form is disposed, writes are dropped.
            if (!txtTrace.IsDisposed)
            {
                if (txtTrace.InvokeRequired)
                {
                    // The call is synchronous, so the caller waits until the text has been
                    // appended.
                    txtTrace.Invoke(new Action(() => txtTrace.AppendText(sText + "\r\n")));
                }
                else
                {
                    txtTrace.AppendText(sText + "\r\n");
                }
            }
        }

        private void btnInjectLabel_Click(object sender, EventArgs e)
        {
            WriteLine("\r\n\r\n*************** Bookmark added at " + CurrentTime + " ***************\r\n");
        }

        private string CurrentTime
        {
            // For example, 9:05:03 and 7 ms is formatted as "09:05:03.007".
            get { DateTime dt = DateTime.Now; return dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00") + "." + dt.Millisecond.ToString("000"); }
        }

        private void frmTrace_LocationChanged(object sender, EventArgs e)
        {
            var data = new FormDataToPersist
            {
                Location = this.Location,
                WindowState = this.WindowState
            };

            // The name and position are read on the UI thread before the worker starts, so the
            // worker never touches the form.
            var formName = this.Name.ToUpper();
            new Thread(() => 
            {
                // Each move starts a new thread, and that thread cannot hold the process open.
                System.Threading.Thread.CurrentThread.IsBackground = true;

                ConfigHelper.SaveFormPosition(formName, data);

            }).Start();
        }

        private void frmTrace_MouseUp(object sender, MouseEventArgs e)
        {
            
        }

        private void btnClearAll_Click(object sender, EventArgs e)
        {
            this.txtTrace.Clear();
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            this.txtTrace.Copy();
        }

        private void btnTerminalDiagnostic_Click(object sender, EventArgs e)
        {
            frmSettings.ShowForm();
        }

        /// <summary>
        /// Layout and text come from the form's resources. The log box is read-only, green on
        /// black, and the form stays on top.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTrace));
            this.txtTrace = new System.Windows.Forms.TextBox();
            this.btnAddBookmark = new System.Windows.Forms.Button();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnClearAll = new System.Windows.Forms.Button();
            this.btnTerminalDiagnostic = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtTrace
            // 
            resources.ApplyResources(this.txtTrace, "txtTrace");
            this.txtTrace.BackColor = System.Drawing.Color.Black;
            this.txtTrace.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.txtTrace.Name = "txtTrace";
            this.txtTrace.ReadOnly = true;
            // 
            // btnAddBookmark
            // 
            resources.ApplyResources(this.btnAddBookmark, "btnAddBookmark");
            this.btnAddBookmark.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnAddBookmark.Name = "btnAddBookmark";
            this.btnAddBookmark.UseVisualStyleBackColor = false;
            this.btnAddBookmark.Click += new System.EventHandler(this.btnInjectLabel_Click);
            // 
            // btnCopy
            // 
            resources.ApplyResources(this.btnCopy, "btnCopy");
            this.btnCopy.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.UseVisualStyleBackColor = false;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnClearAll
            // 
            resources.ApplyResources(this.btnClearAll, "btnClearAll");
            this.btnClearAll.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnClearAll.Name = "btnClearAll";
            this.btnClearAll.UseVisualStyleBackColor = false;
            this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
            // 
            // btnTerminalDiagnostic
            // 
            resources.ApplyResources(this.btnTerminalDiagnostic, "btnTerminalDiagnostic");
            this.btnTerminalDiagnostic.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTerminalDiagnostic.Name = "btnTerminalDiagnostic";
            this.btnTerminalDiagnostic.UseVisualStyleBackColor = false;
            this.btnTerminalDiagnostic.Click += new System.EventHandler(this.btnTerminalDiagnostic_Click);
            // 
            // frmTrace
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnTerminalDiagnostic);
            this.Controls.Add(this.btnClearAll);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.btnAddBookmark);
            this.Controls.Add(this.txtTrace);
            this.Name = "frmTrace";
            this.ShowIcon = false;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmTrace_FormClosing);
            this.Load += new System.EventHandler(this.frmTrace_Load);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmTrace_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
