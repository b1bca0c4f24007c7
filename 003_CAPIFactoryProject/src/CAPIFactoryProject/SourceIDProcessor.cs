/*
 * Supplies the transaction source ID from the SEDSourceID application setting.
 */
namespace CAPIFactoryProject
{
    public static class SourceIDProcessor
    {
        public static string GetSourceID(bool DeviceSpecifc = false)
        {
            return Settings1.Default.SEDSourceID;
        }
    }
}
