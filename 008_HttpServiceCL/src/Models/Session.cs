/*
 * Holds one session's id, its latest message, and the client and Sed key pairs.
 */
namespace HttpServiceCL.Models
{
    public class Session
    {
        public string Id { get; set; }
        public Message Message { get; set; }
        public KeyPair ClientKeys { get; set; }
        public KeyPair SedKeys { get; set; }
    }
}
