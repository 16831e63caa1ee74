using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Updater.Device.CM_T35
{
    /// <summary>
    /// Class Represents CM_T35 NAND FMD access
    /// </summary>
    /// This class overrides the NAND FMD functions of NandFMDAccess
    public class CMT35NandFMDAccess : NandFMDAccess
    {
        #region Typedefs

        /// <summary>
        /// Input block for the sector read and write ioctls. The driver takes the fields in this
        /// order (sector id, data pointer, metadata pointer, count), so their order and types must
        /// not change. The pointer fields make the size differ between 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SectorInfoParams
        {
            public uint sectorId;
            public unsafe byte* sectorData;
            public unsafe byte* sectorMetaData;
            public uint numOfSectors;

            public unsafe SectorInfoParams(uint sectorId, byte*  sectorData,
                byte* sectorMetaData, uint numOfSectors)
            {
                this.sectorId = sectorId;
                this.numOfSectors = numOfSectors;
                this.sectorData = sectorData;
                this.sectorMetaData = sectorMetaData;
            }
        }

        /// <summary>
        /// Input for the set-block-status ioctl. Both values are cast to uint by the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class BlockStatusInfo
        {
            public uint blockId;
            public uint blockStatus;

            public BlockStatusInfo(uint blockId, uint blockStatus)
            {
                this.blockId = blockId;
                this.blockStatus = blockStatus;
            }
        }

        /// <summary>
        /// Output of the get-info ioctl, filled by PtrToStructure. The field order must match what
        /// the driver writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class FlashInfo
        {
            public uint flashType;
            public uint dwNumBlocks;
            public uint dwBytesPerBlock;
            public ushort wSectorsPerBlock;
            public ushort wDataBytesPerSector;

            public FlashInfo()
            {
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Opened on first use and then reused by every operation. IntPtr.Zero means no handle is
        /// held.
        /// </summary>
        private IntPtr _hDeviceHandle;

        #endregion

        #region Ctors

        /// <summary>
        /// Constructor for CMT35NandFMDAccess object
        /// </summary>
        public CMT35NandFMDAccess()
        {
            _hDeviceHandle = IntPtr.Zero;
        }

        #endregion

        #region Operation

        /// <summary>
        /// Open device handle
        /// </summary>
        private void OpenDeviceHandle()
        {
            // Opens only when no handle is held, so repeated calls share one handle.
            if (_hDeviceHandle.Equals(IntPtr.Zero))
            {
                try
                {
                    _hDeviceHandle = PlatformNativeAccess.OpenDeviceHandle("RAW0:");
                }
                catch (InvalidOperationException invalidOperationExc)
                {
                    throw invalidOperationExc;
                }

            }

        }


        /// <summary>
        /// Close device handle
        /// </summary>
        private void CloseDeviceHandle()
        {
            // Only clears the stored value. No native close call is made here.
            _hDeviceHandle = IntPtr.Zero;
        }

        #region FMDInterface 
        /// <summary>
        /// Erase all sectors in the same block.
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="block"></param>
        public override void EraseBlock(long chipId, long block)
        {
            uint returnBytes = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint inBufferSize = 0;
            uint outBufferSize = 0;

            try
            {
                OpenDeviceHandle();

                // The block number is sent as a 32-bit int, so the cast truncates larger values.
                // chipId is not sent.
                inBufferSize = sizeof(int);

                //allocate memory for input buffer
                pInBuf = Marshal.AllocHGlobal((int)inBufferSize);

                //store block in the buffer
                Marshal.WriteInt32(pInBuf, (int)block);

                //call IOCTL_FMD_ERASE_BLOCK_WRAPPER to erase the block
                bool result = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                     CMT35PlatformInfo.IOCTL_FMD_ERASE_BLOCK_WRAPPER, pInBuf,
                      inBufferSize, pOutBuf, outBufferSize, ref returnBytes, IntPtr.Zero);

                // The error code is read right after the call, before any other native call can
                // overwrite it.
                if (!result)
                {
                    //throw an 'Win32Exception' if IOCTL_FMD_ERASE_BLOCK_WRAPPER fails
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode);
                }

            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pInBuf);
            }

        }

        /// <summary>
        ///  Allows the caller to determine whether a block is reserved 
        ///	or is expected to be factory marked as bad.
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="blockId"></param>
        /// <param name="status"></param>
        public override void GetBlockStatus(long chipId, long blockId, ref long status)
        {
            uint returnBytes = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint inBufferSize = 0;
            uint outBufferSize = 0;

            try
            {
                OpenDeviceHandle();

                // FreeHGlobal ignores IntPtr.Zero, so the finally block is safe to run even when
                // an allocation never happened.
                inBufferSize = sizeof(int);

                //allocate memory for input buffer
                pInBuf = Marshal.AllocHGlobal((int)inBufferSize);

                // The status comes back as a 32-bit int. It is copied into status only on success,
                // so on failure the caller's value is kept.
                outBufferSize = sizeof(int);

                //allocate memory for output buffer
                pOutBuf = Marshal.AllocHGlobal((int)outBufferSize);

                //store blockId in the buffer
                Marshal.WriteInt32(pInBuf, (int)blockId);

                //call IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER to  GET_BLOCK_STATUS 
                bool result = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                    CMT35PlatformInfo.IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER, pInBuf,
                    inBufferSize, pOutBuf, outBufferSize, ref returnBytes, IntPtr.Zero);

                /// Check if IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER 
                if (result == true)
                {
                    status = Marshal.ReadInt32(pOutBuf);
                }
                else
                {
                    //throw an 'Win32Exception' if IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER fails
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode);
                }

            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pInBuf);
                Marshal.FreeHGlobal(pOutBuf);
            }
        }

        /// <summary>
        /// Sets Block Status information
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="blockId"></param>
        /// <param name="status"></param>
        public override void SetBlockStatus(long chipId, long blockId, long status)
        {
            uint returnBytes = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint inBufferSize = 0;
            uint outBufferSize = 0;

            try
            {
                OpenDeviceHandle();

                //Initialize BlockStatusInfo object
                BlockStatusInfo BlockInfo = new BlockStatusInfo((uint)blockId, (uint)status);

                //calculate inBufferSize
                inBufferSize = (uint)Marshal.SizeOf(BlockInfo);

                //allocate memory for input buffer
                pInBuf = Marshal.AllocHGlobal((int)inBufferSize);

                //store the BlockStatusInfo to structure to input buffer 
                Marshal.StructureToPtr(BlockInfo, pInBuf, false);

                //call IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER to  SET_BLOCK_STATUS 
                bool result = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                    CMT35PlatformInfo.IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER, pInBuf,
                    inBufferSize, pOutBuf, outBufferSize, ref returnBytes, IntPtr.Zero);

                /// Check if IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER 
                if (!result)
                {
                    //throw an 'Win32Exception' if IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER fails
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode);
                }

            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pInBuf);
            }

        }

        /// <summary>
        /// Write sector calls
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="sectorId"></param>
        /// <param name="dataBuffer"></param>
        /// <param name="metaDataBuffer"></param>
        /// <param name="numOfSectors"></param>
        /// This function performs the write using the IOCTL calls mentioned here
        public override void WriteSector(long chipId, long sectorId, byte[] dataBuffer, byte[] metaDataBuffer, long numOfSectors)
        {
            // Same as the offset overload, with both offsets zero.
            WriteSector(chipId, sectorId, dataBuffer, 0, metaDataBuffer, 0, numOfSectors); 
        }

         /// <summary>
         /// The caller must make sure each buffer, from its offset on, holds numOfSectors sectors
         /// of data or metadata. No length check is made here.
         /// </summary>
         public override unsafe void WriteSector(long chipId, long sectorId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset, long numOfSectors)
        {
            bool fResult = false;
            uint dwBytesReturned = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint dwInBufSize = 0;
            uint dwOutBufSize = 0;

            try
            {
                OpenDeviceHandle();

                //Pin data and Meta Data
                fixed (byte* pData = dataBuffer)
                {
                    fixed (byte* pMetaData = metaDataBuffer)
                    {
                        int lastError; 
    
                        SectorInfoParams wrapperInfoParams;
                    
                        // The offset is added only to a buffer that is present, because adding it
                        // to a null pointer would give the driver a non-null address.
                        if ((IntPtr)pMetaData == IntPtr.Zero)
                        {
                             wrapperInfoParams = new SectorInfoParams
                                ((uint)sectorId, pData + dataBufferOffset, (byte*)IntPtr.Zero.ToPointer(), (uint)numOfSectors);                    
                        }
                        else if ((IntPtr)pData == IntPtr.Zero)
                        {
                             wrapperInfoParams = new SectorInfoParams
                                ((uint)sectorId, (byte*)IntPtr.Zero.ToPointer(), pMetaData + metaBufferOffset, (uint)numOfSectors);                    
                         
                        }
                        else
                        {

                            //Initialize SectorInfoParams
                            wrapperInfoParams = new SectorInfoParams
                                ((uint)sectorId, pData + dataBufferOffset, pMetaData + metaBufferOffset, (uint)numOfSectors);                    

                        }
                        //calculate dwInBufSize
                        dwInBufSize = (uint)Marshal.SizeOf(wrapperInfoParams);

                        //allocate memory for input buffer
                        pInBuf = Marshal.AllocHGlobal((int)dwInBufSize);

                        //store the SectorInfoParams structure to input buffer
                        Marshal.StructureToPtr(wrapperInfoParams, pInBuf, false);

                        //call FMD_Write_Sector to  WriteSector
                        fResult = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                            CMT35PlatformInfo.IOCTL_FMD_WRITE_SECTOR_WRAPPER, pInBuf,
                            dwInBufSize, pOutBuf, dwOutBufSize, ref dwBytesReturned, IntPtr.Zero);

                        /// Check if FMD_Write_Sector 
                        if (!fResult)
                        {
                            //throw an 'Win32Exception' if FMD_Write_Sector fails
                            lastError = Marshal.GetLastWin32Error();
                            throw new Win32Exception(lastError);
                        }
                    }
                } 
 

            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pInBuf);
            }
        }


        /// <summary>
        /// Read sector calls
        /// </summary>
        /// <param name="chipId"></param>
        /// <param name="sectorId"></param>
        /// <param name="dataBuffer"></param>
        /// <param name="metaDataBuffer"></param>
        /// <param name="numOfSectors"></param>
        /// This function performs the read using the IOCTL calls mentioned here

        public override void ReadSector(long chipId, long sectorId, byte[] dataBuffer, byte[] metaDataBuffer, long numOfSectors)
        {
            // Same as the offset overload, with both offsets zero.
            ReadSector(chipId, sectorId, dataBuffer, 0, metaDataBuffer, 0, numOfSectors);
        }


        /// <summary>
        /// Same layout and pinning rules as WriteSector. Here the driver fills the pinned buffers,
        /// so they must be large enough for numOfSectors from their offsets.
        /// </summary>
        public override unsafe void ReadSector(long chipId, long sectorId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset, long numOfSectors)
        {
            bool fResult = false;
            uint dwBytesReturned = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint dwInBufSize = 0;
            uint dwOutBufSize = 0;

            try
            {
                OpenDeviceHandle();

                //Pin data and Meta Data
                fixed (byte* pData = dataBuffer)
                {
                    fixed (byte* pMetaData = metaDataBuffer)
                    {
                        int lastError;

                        SectorInfoParams wrapperInfoParams;

                        // A missing buffer is passed as a null pointer, and the offset is added
                        // only to a buffer that is present.
                        if ((IntPtr)pMetaData == IntPtr.Zero)
                        {
                            wrapperInfoParams = new SectorInfoParams
                               ((uint)sectorId, pData + dataBufferOffset, (byte*)IntPtr.Zero.ToPointer(), (uint)numOfSectors);
                        }
                        else if ((IntPtr)pData == IntPtr.Zero)
                        {
                            wrapperInfoParams = new SectorInfoParams
                               ((uint)sectorId, (byte*)IntPtr.Zero.ToPointer(), pMetaData + metaBufferOffset, (uint)numOfSectors);

                        }
                        else
                        {

                            //Initialize SectorInfoParams
                            wrapperInfoParams = new SectorInfoParams
                               ((uint)sectorId, pData + dataBufferOffset, pMetaData + metaBufferOffset, (uint)numOfSectors);

                        }

                        //calculate dwInBufSize
                        dwInBufSize = (uint)Marshal.SizeOf(wrapperInfoParams);

                        //allocate memory for input buffer
                        pInBuf = Marshal.AllocHGlobal((int)dwInBufSize);

                        //store the SectorInfoParams structure to input buffer
                        Marshal.StructureToPtr(wrapperInfoParams, pInBuf, false);

                        //call FMD_Read_Sector to  ReadSector
                        fResult = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                            CMT35PlatformInfo.IOCTL_FMD_READ_SECTOR_WRAPPER, pInBuf,
                            dwInBufSize, pOutBuf, dwOutBufSize, ref dwBytesReturned, IntPtr.Zero);

                        /// Check if FMD_Read_Sector 
                        if (!fResult)
                        {
                            //throw an 'Win32Exception' if FMD_Read_Sector fails
                            lastError = Marshal.GetLastWin32Error();
                            throw new Win32Exception(lastError);
                        }
                    }
                } 


            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pInBuf);
            }
        }



        /// <summary>
        /// Tells the FSD/update code the Sector size, Block size and the number of sectors etc
        /// </summary>
        /// <param name="chipId"></param>
        /// <returns></returns>
        /// This function returns the device information for further update operations
        public override RawDeviceInfo GetRawDeviceInfo(long chipId)
        {
            // In x86 test mode a fixed geometry is returned without opening the driver: 2048-byte
            // sectors, 0x20000-byte blocks and a 0x20000000-byte device, i.e. 64 sectors per block
            // and 4096 blocks.
            if (CMT35Platform.Instance.IsX86TestMode())
            {
                return new RawDeviceInfo(2048, 0x20000, 0x20000000, 
                    (Marshal.SizeOf(typeof(Updater.Utils.FMDMetaData))));
            }

            uint dwBytesReturned = 0;

            //pointers to store input and output
            IntPtr pInBuf = IntPtr.Zero;
            IntPtr pOutBuf = IntPtr.Zero;

            //sizes of input and outpur buffer
            uint dwInBufSize = 0;
            uint dwOutBufSize = 0;

            RawDeviceInfo rawDevInfo = null;

            try
            {
                // This ioctl takes no input, so pInBuf stays IntPtr.Zero with size 0.
                OpenDeviceHandle();

                //claculate dwOutBufSize
                dwOutBufSize = (uint)
                    Marshal.SizeOf(typeof(FlashInfo));

                //allocate memory for output buffer
                pOutBuf = Marshal.AllocHGlobal((int)dwOutBufSize);

                //call IOCTL_FMD_GET_INFO_WRAPPER to  GetInfo 
                bool result = PlatformNativeAccess.DeviceIoControl(_hDeviceHandle,
                    CMT35PlatformInfo.IOCTL_FMD_GET_INFO_WRAPPER, pInBuf,
                    dwInBufSize, pOutBuf, dwOutBufSize, ref dwBytesReturned, IntPtr.Zero);

                /// Check if IOCTL_FMD_GET_INFO_WRAPPER 
                if (result == true)
                {
                    //Initialize FlashInfo based on capicity
                    FlashInfo flashInfo = new FlashInfo();

                    //Marshal from output buffer to FlashInfo structure
                    Marshal.PtrToStructure(pOutBuf, flashInfo);

                    // Device size is bytes per block times block count. Example: 0x20000 × 4096 =
                    // 0x20000000. The metadata size is the managed size of FMDMetaData, not a
                    // value reported by the driver.
                    rawDevInfo = new RawDeviceInfo(flashInfo.wDataBytesPerSector,
                        flashInfo.dwBytesPerBlock,
                        flashInfo.dwBytesPerBlock * flashInfo.dwNumBlocks,
                        Marshal.SizeOf(typeof(Updater.Utils.FMDMetaData)));
                }
                else
                {
                    //throw an 'Win32Exception' if IOCTL_FMD_GET_INFO_WRAPPER fails
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorCode);
                }


            }
            catch (Exception generalExc)
            {
                throw generalExc;
            }
            finally
            {
                //free memory
                Marshal.FreeHGlobal(pOutBuf);
            }

            //return the device info
            return rawDevInfo;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Query Supported Flash Chip IDs.
        /// </summary>
        /// <returns>array of supported chip ids</returns>
        public override long[] GetSupportedChipIds()
        {
            // Only chip id 1 is reported as supported.
            long[] SupportedChipIds = new long[1];
            SupportedChipIds[0] = 1;

            return SupportedChipIds;

        }

        #endregion
    }
}
