/*
 * Holds two settable strings, public and private, as one data object.
 */
namespace HttpServiceCL.Models
{
    public class KeyPair
    {
        public string Public { get; set; }
        public string Private { get; set; }
    }
}
