/*
 * Result codes for storage and profile operations: zero is success, and each other value names one
 * failure reason.
 */
namespace Ixrero.IO
{
    public enum IOResult
    {
        Succeeded = 0,
        Failed_MemoryCorrupted = 1,
        Failed_NoStorageDeviceSelected = 2,
        Failed_StorageDeviceLost = 3,
        Failed_FileNotFound = 4,
        Failed_NotSignedIn = 5,
        Failed_IsGuestAccount = 6,
        Failed_SelectingDevice = 7,
        Failed_UnkownError = 8,
    }
}
