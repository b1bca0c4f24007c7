/*
 * Welcome dialog whose constructor replaces the designer's text with shared message strings, and
 * whose checkbox writes a do-not-show flag into the shared settings object.
 */
using System;
using System.Windows.Forms;
using System.Deployment.Application;
using CommonCL;

namespace BrimeVia
{
    public partial class FenrerixWelcomeScreen : Form
    {
        public FenrerixWelcomeScreen()
        {
            InitializeComponent();
            lblFenrerixMessage1.Text = GlobalMessages.SEDToFenrerix;
            cbDoNotDisplayAgain.Text = GlobalMessages.DoNotDisplayAgain;
            btnOK.Text = GlobalMessages.OK;
        }

        private void cbDoNotDisplayAgain_CheckedChanged(object sender, EventArgs e)
        {
           
            // The flag follows every toggle, so unchecking before closing sets it back to false;
            // nothing on this form saves the settings.
            if (cbDoNotDisplayAgain.Checked)
            {
                GlobalVariables._settings.DoNotDisplayFenrerixWelcomeScreen = true;
                
            }else
            {
                GlobalVariables._settings.DoNotDisplayFenrerixWelcomeScreen = false;
                 
            }
           
        }

       
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
