/*
 * Runs the script's erase, store, partition_create, upload, reserve and reset actions against the
 * board fixture shared through the "Board" collection. Each command is built from the fixture's
 * implementer and the script action at a BoardFixture index constant. Each test then checks its
 * result by reading flash bytes and block status back through the fixture, or by files that
 * commands leave on the medium. Several tests need the same order of steps: erase the boot region,
 * store eboot, erase the OS area, then create nk. CreateNkPartition runs that order.
 */
using System;
using System.IO;
using System.Threading;
using Updater.Device;
using Updater.Utils;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// The script's actions run through their Command classes on the shared board. Each test
    /// starts from its own erase, so the order of the tests does not matter.
    /// </summary>
    [Collection("Board")]
    public class CommandTests
    {
        /// <summary>
        /// Block statuses are cast to long so they compare directly with what _board.BlockStatus
        /// returns.
        /// </summary>
        private const long Bad = (long)FMDBlockStatus.BLOCK_STATUS_BAD;
        private const long Reserved = (long)FMDBlockStatus.BLOCK_STATUS_RESERVED;
        /// <summary>
        /// Bytes per erase block, so block n begins at flash address n * BlockSize; block 2, for
        /// example, begins at 0x40000.
        /// </summary>
        private const int BlockSize = 0x20000;

        private readonly BoardFixture _board;

        public CommandTests(BoardFixture board)
        {
            _board = board;
        }

        /// <summary>
        /// The index picks a command from the fixture's parsed script; the BoardFixture constants
        /// name those positions.
        /// </summary>
        private CommandInfo Action(int index)
        {
            return _board.Action(index);
        }

        private PlatformCommandImplementer Implementer
        {
            get { return _board.Implementer; }
        }

        /// <summary>
        /// Boot region erased, eboot stored with the reserved OEM attribute, whole device erased
        /// (reserved blocks kept), then the nk partition created.
        /// </summary>
        private void CreateNkPartition()
        {
            // Each step asserts Execute's true result, so a failure stops the test at the step
            // that broke and not at a later check.
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());
            Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreEboot)).Execute());
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseOs)).Execute());
            Assert.True(new CreatePartitionCommand(Implementer, Action(BoardFixture.CreateNk)).Execute());
        }

        /// <summary>
        /// A valid sector has three fixed leading bytes and the 0x55, 0xAA signature in its last
        /// two bytes, at offsets 510 and 511.
        /// </summary>
        private static void AssertMbr(byte[] sector)
        {
            Assert.Equal(new byte[] { 0xE9, 0xFD, 0xFF }, new byte[] { sector[0], sector[1], sector[2] });
            Assert.Equal(0x55, sector[0x1FE]);
            Assert.Equal(0xAA, sector[0x1FF]);
        }

        [Fact]
        public void EraseSkipsABadBlockAndErasesAsManyGoodOnes()
        {
            // The spare region is blocks 128 to 131; with 129 bad, 132 is erased in its place.
            byte[] pattern = new byte[BlockSize];
            // 0x5A differs from 0xFF, the erased value, so an erased block can be told apart from
            // a written one.
            for (int i = 0; i < pattern.Length; i++)
            {
                pattern[i] = 0x5A;
            }
            for (long block = 128; block <= 133; block++)
            {
                _board.Flash.EraseBlock(1, block);
                _board.Flash.WriteBlock(1, block, pattern, null);
            }
            // The bad mark is set before the command runs, so the erase has to step over 129 and
            // take the next good block.
            _board.Flash.SetBlockStatus(1, 129, Bad);
            try
            {
                Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseSpare)).Execute());

                // These are the four good blocks the region needs: 128, 130 and 131, plus 132 in
                // place of 129.
                foreach (long block in new long[] { 128, 130, 131, 132 })
                {
                    Assert.All(_board.ReadFlash(block * BlockSize, BlockSize), b => Assert.Equal(0xFF, b));
                }
                Assert.Equal(Bad, _board.BlockStatus(129));
                // The bad block keeps its pattern, so the erase never touched it; 133 keeps its
                // pattern too, so the erase stopped after four good blocks.
                Assert.Equal(pattern, _board.ReadFlash(129 * BlockSize, BlockSize));
                Assert.Equal(pattern, _board.ReadFlash(133 * BlockSize, BlockSize));
            }
            finally
            {
                // This runs even when an assert fails, so block 129 gets a raw erase before other
                // tests use the shared board.
                _board.Flash.EraseBlock(1, 129);
            }
        }

        [Fact]
        public void StoreRawWritesTheFileWithItsOemAttribute()
        {
            // The boot region is erased first so the store writes to erased blocks.
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());
            // The source is only read, so another reader may hold it open.
            using (File.OpenRead(Path.Combine(_board.Medium, "eboot.nb0")))
            {
                // Execute runs while the file is held open here, so it has to open the source in a
                // way that allows another reader.
                Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreEboot)).Execute());
            }

            // The whole image must appear byte for byte from flash address 0.
            byte[] eboot = File.ReadAllBytes(Path.Combine(_board.Medium, "eboot.nb0"));
            Assert.Equal(eboot, _board.ReadFlash(0, eboot.Length));
            // oem_attribute="reserved" marks the blocks the image was written to, and no others.
            Assert.Equal(Reserved, _board.BlockStatus(0));
            // Blocks 0 and 1 reserved and block 2 not means the image is longer than one block and
            // no longer than two.
            Assert.Equal(Reserved, _board.BlockStatus(1));
            Assert.Equal(0, _board.BlockStatus(2));
        }

        [Fact]
        public void StoreRefusesAFileBiggerThanItsEntityBeforeWriting()
        {
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());

            // A refusal is thrown as UpdaterException; it is not a false return from Execute.
            UpdaterException refused = Assert.Throws<UpdaterException>(() => new StoreCommand(Implementer, Action(BoardFixture.StoreBig)).Execute());

            Assert.Contains("big.nb0", refused.Message);
            // Block 2 stays all 0xFF, so the size check ran before any write.
            Assert.All(_board.ReadFlash(2 * BlockSize, BlockSize), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void StoreAndUploadRefuseAnAddressPastTheLogicalRange()
        {
            // The last region is the device's last block, beyond the logical range, which leaves
            // out the last four blocks.
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());
            // eboot is stored first so the test can show later that neither refused command
            // changed it.
            Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreEboot)).Execute());

            Assert.Throws<UpdaterException>(() => new StoreCommand(Implementer, Action(BoardFixture.StoreTail)).Execute());
            Assert.Throws<UpdaterException>(() => new UploadCommand(Implementer, Action(BoardFixture.UploadTail)).Execute());

            // eboot is read again to show the refused store and upload wrote nothing at the start
            // of flash.
            byte[] eboot = File.ReadAllBytes(Path.Combine(_board.Medium, "eboot.nb0"));
            Assert.Equal(eboot, _board.ReadFlash(0, eboot.Length));
        }

        [Fact]
        public void PartitionCreateWritesTheMbrAndPlacesTheEntity()
        {
            CreateNkPartition();

            // Blocks 0 and 1 hold the reserved eboot, so the MBR is block 2's first sector and the
            // partition starts at its sector 1.
            byte[] mbr = _board.ReadFlash(2 * BlockSize, 2048);
            AssertMbr(mbr);
            // The first of the four 16-byte partition entries starts at offset 0x1BE of the MBR
            // sector.
            PartEntry entry = (PartEntry)MemUtils.Instance.RawDeserialize(mbr, 0x1BE, typeof(PartEntry));
            Assert.Equal(1u, entry.Part_StartSector);
            // 128 sectors of 2048 bytes is 262144 bytes, which is the 0x40000 length of nk checked
            // below.
            Assert.Equal(128u, entry.Part_TotalSectors);
            // Only the active bit is masked, so other bits in the boot indicator do not affect the
            // check.
            Assert.Equal(MBRSupport.PART_IND_ACTIVE, entry.Part_BootInd & MBRSupport.PART_IND_ACTIVE);

            EntityInfo nk = _board.Entity("nk");
            // The region starts where the MBR is, at 2 * BlockSize = 0x40000; the entity's offset
            // of 2048 skips the MBR sector.
            Assert.Equal(2 * BlockSize, nk.ParentRegionInfo.Start);
            Assert.Equal(2048, nk.Offset);
            Assert.Equal(0x40000, nk.Length);
        }

        [Fact]
        public void PartitionCreateRefusesAStartPastTheLogicalArea()
        {
            CreateNkPartition();
            // The data partition takes the rest of the logical area, so no sector is left.
            Assert.True(new CreatePartitionCommand(Implementer, Action(BoardFixture.CreateData)).Execute());

            // Creating data a second time would have to start past the last logical sector, so it
            // throws and does not return false.
            UpdaterException refused = Assert.Throws<UpdaterException>(() => new CreatePartitionCommand(Implementer, Action(BoardFixture.CreateData)).Execute());

            Assert.Contains("logical sector limit", refused.Message);
        }

        [Fact]
        public void StoreBinWritesTheFlatImageIntoThePartition()
        {
            CreateNkPartition();
            Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreNk)).Execute());

            // The MBR is checked again because the store must write after it and leave it intact.
            AssertMbr(_board.ReadFlash(2 * BlockSize, 2048));
            // The flash holds the flat image built from nk.bin, starting one sector into block 2,
            // not the .bin file itself.
            Assert.Equal(_board.NkFlatImage, _board.ReadFlash(2 * BlockSize + 2048, _board.NkFlatImage.Length));
        }

        [Fact]
        public void UploadOfAnEntityOffABlockBoundaryGivesBackWhatWasStored()
        {
            CreateNkPartition();
            Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreNk)).Execute());
            // The upload writes the entity's bytes to nk.bin.upload on the medium. A match shows
            // that reading starts at the entity offset, which is not on a block boundary.
            Assert.True(new UploadCommand(Implementer, Action(BoardFixture.UploadNk)).Execute());

            Assert.Equal(_board.NkFlatImage, File.ReadAllBytes(Path.Combine(_board.Medium, "nk.bin.upload")));
        }

        [Fact]
        public void ReserveMarksTheBootRegionSoTheMbrGoesAfterIt()
        {
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());
            Assert.True(new StoreCommand(Implementer, Action(BoardFixture.StoreEboot)).Execute());

            // Blocks 0 to 7 become reserved: 8 blocks of 0x20000 make 0x100000 bytes, where block
            // 8 starts.
            Assert.True(new ReserveCommand(Implementer, Action(BoardFixture.ReserveBoot)).Execute());

            for (long block = 0; block < 8; block++)
            {
                Assert.Equal(Reserved, _board.BlockStatus(block));
            }
            Assert.Equal(0, _board.BlockStatus(8));

            // The OS erase keeps reserved blocks, so after the reserve the MBR moves from block 2
            // to block 8.
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseOs)).Execute());
            Assert.True(new CreatePartitionCommand(Implementer, Action(BoardFixture.CreateNk)).Execute());
            // Uploading eboot gives back the original file, so the reserve did not change the
            // stored bytes.
            Assert.True(new UploadCommand(Implementer, Action(BoardFixture.UploadEboot)).Execute());

            AssertMbr(_board.ReadFlash(8 * BlockSize, 2048));
            Assert.Equal(8 * BlockSize, _board.Entity("nk").ParentRegionInfo.Start);
            string eboot = Path.Combine(_board.Medium, "eboot.nb0");
            Assert.Equal(File.ReadAllBytes(eboot), File.ReadAllBytes(eboot + ".upload"));
        }

        [Fact]
        public void ResetStartsDoExeReboot()
        {
            // DO_EXE_LOG names the file where the reboot is recorded; it is deleted first so a
            // record from an earlier run cannot pass the test.
            string record = Environment.GetEnvironmentVariable("DO_EXE_LOG");
            File.Delete(record);

            Assert.True(new ResetCommand(Implementer, Action(BoardFixture.Reset)).Execute());

            // The record may appear only after Execute returns, so the test polls up to 100 times
            // at 100 ms, about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(record); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("reboot", File.ReadAllText(record).Trim());
        }

        [Fact]
        public void TheLogOnTheMediumKeepsToTheScriptsVerbosity()
        {
            Assert.True(new EraseCommand(Implementer, Action(BoardFixture.EraseBoot)).Execute());

            // The log name, board.log, and its verbosity come from the fixture's script.
            string log = TestFiles.ReadShared(Path.Combine(_board.Medium, "board.log"));
            Assert.Contains("Executing ERASE command", log);
            // The layout dumps are debug lines, below the script's "info".
            Assert.DoesNotContain("Region Info:", log);
        }
    }
}
