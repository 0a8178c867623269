/*
 * Builds a per-machine identifier from the storage descriptor of a physical disk, read through
 * Win32 CreateFile and DeviceIoControl via P/Invoke. GetHardwareId tries disks 0, 1 and 2 in turn
 * through GetDiskSerial. GetDiskSerial asks for the standard device property and joins the
 * space-stripped serial, the product revision and the descriptor version. The chosen string is
 * forced to the fixed length ConstantProvider.ned(64), has its spaces replaced and is cached in a
 * static field, so later calls skip the device queries. GetDiskNumber maps a volume name to a disk
 * number using the volume-extents control code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace vBot.Core.Auth
{
    public static class HardwareIdProvider
    {
        /// <summary>
        /// Input to IOCTL_STORAGE_QUERY_PROPERTY, laid out like the Win32 STORAGE_PROPERTY_QUERY;
        /// field order matters because it is marshalled byte for byte.
        /// </summary>
        private struct StorageQuery
        {
            public uint PropertyId;
            public uint QueryType;
            public byte AdditionalParameters;
        }

        /// <summary>
        /// Header of the returned descriptor; the offset fields count from the start of the output
        /// buffer to null-terminated ANSI strings, and 0 means the field is absent.
        /// </summary>
        private struct StorageDeviceDescriptor
        {
            public uint Version;
            public uint Size;
            public byte DeviceType;
            public byte DeviceTypeModifier;
            [MarshalAs(UnmanagedType.I1)]
            public bool RemovableMedia;
            [MarshalAs(UnmanagedType.I1)]
            public bool CommandQueueing;
            public uint VendorIdOffset;
            public uint ProductIdOffset;
            public uint ProductRevisionOffset;
            public uint SerialNumberOffset;
            public uint BusType;
            public uint RawPropertiesLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] RawDeviceProperties;
        }

        private struct DiskExtent
        {
            public uint DiskNumber;
            public long StartingOffset;
            public long ExtentLength;
        }

        /// <summary>
        /// Holds one extent only; GetDiskNumber reads just the first entry.
        /// </summary>
        private struct VolumeDiskExtents
        {
            public uint NumberOfDiskExtents;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public DiskExtent[] Extents;
        }

        private enum StorageQueryKind
        {
            Standard = 0,
            Exists = 1,
            Mask = 2
        }

        private enum OptionState
        {
            Disabled = 0,
            Enabled = 1
        }

        /// <summary>
        /// Set only after a valid normalized ID has been built; the UNKNOWN-MACHINE fallback is
        /// never stored, so a failed lookup is retried on the next call.
        /// </summary>
        private static string _machineIdCache;

        private const int BufferSize = 60;

        private const uint GENERIC_READ = 2147483648u;

        private const uint GENERIC_WRITE = 1073741824u;

        private const uint FILE_SHARE_READ = 1u;

        private const uint FILE_SHARE_WRITE = 2u;

        private const uint OPEN_EXISTING = 3u;

        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 2954240u;

        private const uint IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 5636096u;

        /// <summary>
        /// CharSet.Auto selects the wide entry point on Windows NT-based systems, so device paths
        /// are passed as Unicode.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CreateFile")]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "DeviceIoControl")]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(IntPtr hObject);

        public static string GetHardwareId()
        {
            if (!string.IsNullOrEmpty(_machineIdCache))
            {
                return _machineIdCache;
            }
            // Because input starts empty, the first branch always runs and disk 0 is always
            // queried first.
            string input = "";
            try
            {
                // A result that is empty or matched by BasicCodeMatcher.rmf against a table entry
                // counts as unusable, and the next disk is tried.
                if (string.IsNullOrEmpty(input) || BasicCodeMatcher.rmf(input, StringTable.ndx(74576)))
                {
                    Logger2.npu(StringTable.ndx(74687));
                    input = GetDiskSerial(0);
                }
                if (string.IsNullOrEmpty(input) || BasicCodeMatcher.rmf(input, StringTable.ndx(74576)))
                {
                    Logger2.npu("GetMachineId: Primary hardware ID not found, checking other which might be shared with windows token, lets see. (BAD CASE SCENARIO)");
                    input = GetDiskSerial(1);
                }
                if (string.IsNullOrEmpty(input) || BasicCodeMatcher.rmf(input, StringTable.ndx(74576)))
                {
                    Logger2.npu("GetMachineId: Secondary hardware ID not found, ideally your HDD / SSD drivers coming with broken ID. This happens when kernel BSOD'd, check for malware. (BAD CASE SCENARIO)");
                    input = GetDiskSerial(2);
                }
            }
            catch (Exception ex)
            {
                // GetDiskSerial has no catch, so its exceptions arrive here; whatever input held
                // before the throw is still used below.
                ErrorLogger.noh(StringTable.ndx(74436) + ExceptionFormatter.nod(ex));
            }
            if (string.IsNullOrEmpty(input))
            {
                // CredentialStore then uses this constant as both the stored ID and the AES
                // password.
                return "UNKNOWN-MACHINE";
            }
            // Longer IDs are cut to ConstantProvider.ned(64) characters and shorter ones padded on
            // the right, e.g. a 20-character ID gets ned(64) − 20 pad characters.
            if (input.Length > ConstantProvider.ned(64))
            {
                input = input.Substring(0, ConstantProvider.ned(64));
            }
            else if (input.Length < ConstantProvider.ned(64))
            {
                input = input.PadRight(ConstantProvider.ned(64), (char)ConstantProvider.ned(350));
            }
            // Serial spaces are already gone, but the revision can still hold spaces.
            input = input.Replace(' ', (char)ConstantProvider.ned(385));
            if (input.Length != ConstantProvider.ned(64))
            {
                return "UNKNOWN-MACHINE";
            }
            _machineIdCache = input;
            return _machineIdCache;
        }

        private static int GetDiskNumber(string volume)
        {
            // Trailing ConstantProvider.ned(199) characters are trimmed from the volume name
            // before the StringTable prefix is added, forming the path passed to CreateFile.
            string lpFileName = StringTable.ndx(77266) + volume.TrimEnd((char)ConstantProvider.ned(199));
            IntPtr hDevice = IntPtr.Zero;
            try
            {
                // Desired access 0 asks for no read or write rights, which is enough for these
                // metadata queries; the share flags leave other handles to the device usable.
                hDevice = CreateFile(lpFileName, 0u, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0u, IntPtr.Zero);
                // -1 is INVALID_HANDLE_VALUE, CreateFile's failure result; zero is checked as
                // well.
                if (hDevice == IntPtr.Zero || hDevice.ToInt64() == -1L)
                {
                    return -1;
                }
                VolumeDiskExtents extents = default(VolumeDiskExtents);
                int size = Marshal.SizeOf(typeof(VolumeDiskExtents));
                IntPtr buffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(extents, buffer, false);
                uint lpBytesReturned = 0u;
                // Returns the disk of the first extent; -1 stands for any failure.
                if (DeviceIoControl(hDevice, IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0u, buffer, (uint)size, out lpBytesReturned, IntPtr.Zero))
                {
                    extents = Marshal.PtrToStructure<VolumeDiskExtents>(buffer);
                    if (extents.NumberOfDiskExtents > 0u)
                    {
                        uint diskNumber = extents.Extents[0].DiskNumber;
                        Marshal.FreeHGlobal(buffer);
                        return (int)diskNumber;
                    }
                }
                Marshal.FreeHGlobal(buffer);
                return -1;
            }
            catch
            {
                return -1;
            }
            finally
            {
                // Runs on every path, including the early returns, so the handle is always closed
                // once opened.
                if (hDevice != IntPtr.Zero && hDevice.ToInt64() != -1L)
                {
                    CloseHandle(hDevice);
                }
            }
        }

        private static string GetDiskSerial(int diskNumber)
        {
            // The path is the StringTable prefix with the disk index appended, e.g. 1 becomes a
            // trailing "1".
            string lpFileName = StringTable.ndx(77024) + diskNumber;
            IntPtr hDevice = IntPtr.Zero;
            try
            {
                hDevice = CreateFile(lpFileName, 0u, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0u, IntPtr.Zero);
                if (hDevice == IntPtr.Zero || hDevice.ToInt64() == -1L)
                {
                    return null;
                }
                StorageQuery query = default(StorageQuery);
                // Property 0 with query type 0 (StorageQueryKind.Standard) asks for the device
                // descriptor itself, not just whether it exists.
                query.PropertyId = 0u;
                query.QueryType = 0u;
                int querySize = Marshal.SizeOf(query);
                IntPtr queryPtr = Marshal.AllocHGlobal(querySize);
                Marshal.StructureToPtr(query, queryPtr, false);
                // The size comes from ConstantProvider.ned(110); descriptor strings that do not
                // fit in it are not returned.
                int outSize = ConstantProvider.ned(110);
                IntPtr outPtr = Marshal.AllocHGlobal(outSize);
                uint lpBytesReturned;
                bool flag = DeviceIoControl(hDevice, IOCTL_STORAGE_QUERY_PROPERTY, queryPtr, (uint)querySize, outPtr, (uint)outSize, out lpBytesReturned, IntPtr.Zero);
                // The query memory is freed right away; outPtr stays allocated until the strings
                // are copied, and each return path frees it.
                Marshal.FreeHGlobal(queryPtr);
                if (!flag)
                {
                    Marshal.FreeHGlobal(outPtr);
                    return null;
                }
                StorageDeviceDescriptor descriptor = Marshal.PtrToStructure<StorageDeviceDescriptor>(outPtr);
                // The strings are copied into managed strings before outPtr is freed, because the
                // offsets point into that buffer.
                string serial = ReadAnsiString(outPtr, descriptor.SerialNumberOffset);
                string revision = ReadAnsiString(outPtr, descriptor.ProductRevisionOffset);
                string version = descriptor.Version.ToString(StringTable.ndx(77054));
                // Embedded spaces are dropped, e.g. " WD 123 " becomes "WD123".
                if (!string.IsNullOrEmpty(serial))
                {
                    StringBuilder builder = new StringBuilder(serial.Length);
                    for (int i = 0; i < serial.Length; i++)
                    {
                        char c = serial[i];
                        if (c != ' ')
                        {
                            builder.Append(c);
                        }
                    }
                    serial = builder.ToString();
                }
                // A disk reporting neither serial nor revision counts as no result, so the caller
                // moves to the next disk.
                if (string.IsNullOrEmpty(serial) && string.IsNullOrEmpty(revision))
                {
                    Marshal.FreeHGlobal(outPtr);
                    return null;
                }
                // An empty serial still yields a result when a revision exists, for example the
                // separator followed by the revision and the version.
                string result = $"{serial}{StringTable.ndx(77053)}{revision}{StringTable.ndx(77053)}{version}";
                Marshal.FreeHGlobal(outPtr);
                return result;
            }
            finally
            {
                if (hDevice != IntPtr.Zero && hDevice.ToInt64() != -1L)
                {
                    CloseHandle(hDevice);
                }
            }
        }

        private static string ReadAnsiString(IntPtr basePtr, uint offset)
        {
            // Offset 0 means the device did not report that field.
            if (offset == 0u)
            {
                return string.Empty;
            }
            // Reads bytes up to the first null, starting at the offset from the buffer start.
            return Marshal.PtrToStringAnsi(IntPtr.Add(basePtr, (int)offset));
        }
    }
}
