namespace CreditCardCtrlCL
{
    /// <summary>
    /// The results of ICreditCardDevice.CaptureData as the card control reads them: 0 data
    /// captured, 1 swipe cancelled, 2 error (the device's Message tells which).
    /// </summary>
    public enum eCreditCardResponse
    {
        Success = 0,
        UserCanceled = 1,
        Failed = 2
    }
}
