/*
 * Byte-backed results of a shop operation, where zero means success.
 */
namespace vBot.Core.Components
{
    public enum ShopOperationOutcome : byte
    {
        Success = 0,
        NotSent = 1,
        ServerRejected = 2,
        Timeout = 3
    }
}
