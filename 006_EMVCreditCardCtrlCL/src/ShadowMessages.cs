namespace EMVCreditCardCtrlCL
{
    /// <summary>
    /// The two lines of text of the shadow form.
    /// </summary>
    public class ShadowMessages
    {
        public string Text1 { get; set; }
        public string Text2 { get; set; }
    }
}
