/*
 * Lazily created single manager for forms on the terminal screen. CreateForm starts a new
 * TaskCompletionSource, builds the chosen form by setting RBA form parameters and sending
 * SHOW_FORM, and hands back the task. ProcessFormEntry later reads the answer the device reports,
 * stores it in FormResult and completes that task with the answer text. CreateForm must therefore
 * run before each ProcessFormEntry. The Forms table supplies the form file name for each mode.
 */
using System;
using System.Threading.Tasks;
using RBA_SDK;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.Garlabex.IPP320;

namespace TORDALOR.ipp320.Controller
{
    /// <summary>
    /// Singleton. Handles all form actions (display, result..).
    /// </summary>
    class DeviceFormManager
    {
        private static volatile DeviceFormManager FormManager;
        public string CurrentForm { get; set; }
        public string CurrentMode { get; set; }
        /// <summary>
        /// Holds the answer text from the last ProcessFormEntry, the same string the task completes
        /// with.
        /// </summary>
        public string FormResult { get; set; }
        /// <summary>
        /// Null until the first CreateForm. Each CreateForm call replaces it, so an earlier task
        /// that has not completed is never completed afterwards.
        /// </summary>
        TaskCompletionSource<string> tcsForm;

        //Mode forms that can be displayed
        public System.Collections.Generic.Dictionary<string, string> Forms = new System.Collections.Generic.Dictionary<string, string>()
            {{ "Offline", "OffLine.K3Z" },
             { "Amount", "AmtS.K3Z" },
             { "Payment", "Pay1S.K3Z" },
             { "Processing", "PAY3S.K3Z" }};
        private DeviceFormManager()
        {

        }
        /// <summary>
        /// Double-checked locking on the volatile field makes concurrent first calls share one
        /// instance.
        /// </summary>
        public static DeviceFormManager InstanceCreation()
        {
            if (FormManager == null)
            {
                lock (lockingObject)
                {
                    if (FormManager == null)
                    {
                        FormManager = new DeviceFormManager();
                    }
                }
            }
            return FormManager;
        }




        /// <summary>
        /// Only "Amount", "Payment" and "Processing" draw anything. Any other mode, such as
        /// "Offline", shows no form but still returns a pending task that completes only when
        /// ProcessFormEntry runs.
        /// </summary>
        public Task<string> CreateForm(string DeviceMode)
        {
            // Created before the form is shown, so the task exists before the device can answer.
            tcsForm = new TaskCompletionSource<string>();

            if (DeviceMode == "Amount")
            {
                CreateAmountForm();
            }

            if (DeviceMode == "Payment")
            {
                CreatePaymentTypeform();
            }


            if (DeviceMode == "Processing")
            {
                CreateProcessingForm("Processing...");
            }
            return tcsForm.Task;
        }

        private void CreateAmountForm()
        {
            // The amount prompt is drawn on the "Payment" form file, the same one
            // CreatePaymentTypeform uses.
            ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_TYPE, InstanceCreation().Forms["Payment"]);
            //Create a text label               
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "T");
            //Location
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "SPROMPT6");
            //Display Message
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Confirm Amount: $" + Convert.ToDecimal(Payments.InstanceCreation().TransactionAmount).ToString());

            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnc");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");
            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnc");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Yes");

            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnd");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");

            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnd");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "No");

            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnc");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");
            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnb");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");

            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnb");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Cancel");

            // Sent last, after every element has been queued; the answer comes back later through
            // ProcessFormEntry.
            err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.SHOW_FORM);
        }

        /// <summary>
        /// Same layout as the amount form: a prompt at SPROMPT6, a Credit button at btnc and a
        /// Debit button at btnb. Each button location gets an "S" entry before its label.
        /// </summary>
        private void CreatePaymentTypeform()
        {
            ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_TYPE, InstanceCreation().Forms["Payment"]);
            //Create a text label               
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "T");
            //Location
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "SPROMPT6");
            //Display Message
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Select Payment Type");

            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnc");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");
            //Create a button label  
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnc");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Credit");

            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnb");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "S");

            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "B");
            //Location
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "btnb");
            //Display Message
            err = RBA_API.AddParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, "Debit");
            err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.SHOW_FORM);
        }

        /// <summary>
        /// Public and independent of CreateForm. It does not replace tcsForm, so any task already
        /// handed out keeps waiting for ProcessFormEntry.
        /// </summary>
        public void CreateProcessingForm(string Msg)
        {
            ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_TYPE, InstanceCreation().Forms["Processing"]);
            //Create a text label               
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "T");
            //Location
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "SPROMPT8");
            //Display Message
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, Msg);
            err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.SHOW_FORM);
        }

        public void CreateResultForm(TransactionStatus stat)
        {
            // Shows the member name of the status enum as the message text, on the "Payment" form
            // file.
            ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_TYPE, InstanceCreation().Forms["Payment"]);
            //Create a text label               
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM1, "T");
            //Location
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM2, "SPROMPT6");
            //Display Message
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_PARAM3, stat.ToString());
            
            err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.SHOW_FORM);
        }

        private void ProcessFormInput(string FormResult)
        {
            switch (FormResult)
            {
                case "A":
                    break;
                case "B":
                    break;
                case "C":
                    if (CurrentMode == "Amount")
                    {

                    }                    
                    break;
                case "D":
                    break;
            }
        }
        private static object lockingObject = new object();

        /// <summary>
        /// Runs once the device reports a form answer. It reads the answerer index and answer text,
        /// drains the form answer elements, then completes the task from CreateForm with the answer
        /// text.
        /// </summary>
        internal void ProcessFormEntry()
        {
            string szParam = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWERER_INDEX);
            string szParam2 = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWER_TEXT);              
            string resultFormatted = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_TYPE);
            String paramValue;
            string tabFormName = "";
            int paramLen;

            // Repeats while GetParamLen reports more form answer data. Each pass reads an element
            // ID and answer, and only the values from the last pass remain.
            paramLen = RBA_API.GetParamLen(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWER);
            while (paramLen > 0)
            {
                paramValue = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWER_ELEMENT_ID);
                tabFormName = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWER);
                paramLen = RBA_API.GetParamLen(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_ANSWER);
            }
            FormResult = szParam2;
            // Throws if tcsForm is null because CreateForm never ran, or if an earlier entry
            // already completed it. Continuations waiting on the task may run on this thread
            // before SetResult returns.
            tcsForm.SetResult(szParam2);

        }
    }
}
