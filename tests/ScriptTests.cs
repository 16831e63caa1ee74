/*
 * Checks the script model and the helpers the commands rely on, mostly without touching flash. The
 * fixture's updater.xml is parsed into UpdaterInfo, and a copy with settings removed shows the
 * defaults. XmlPrimitiveParser's number rules, LocalStorageInfo's layout resolution, the NK .bin
 * reader and MBRSupport's partition table are then checked, each on small inputs with known
 * results.
 */
using System;
using System.IO;
using Updater.Device;
using Updater.Utils;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// The script model and the rules the actions rest on: numbers, layout, .bin images and the
    /// partition table.
    /// </summary>
    [Collection("Board")]
    public class ScriptTests
    {
        private readonly BoardFixture _board;

        public ScriptTests(BoardFixture board)
        {
            _board = board;
        }

        [Fact]
        public void ParseReadsTheScriptIntoTheModel()
        {
            UpdaterInfo info = new UpdaterInfo();

            // ParseScript fills the UpdaterInfo passed to it rather than returning a new model.
            new XmlScriptParser(Path.Combine(_board.Medium, "updater.xml")).ParseScript(info);

            Assert.Equal(RemoteStorageDeviceType.USB, info.RemoteAccess.DeviceType);
            Assert.Equal(_board.Medium, info.RemoteAccess.MountPath);
            Assert.Equal(LogVerbosity.Info, info.Logger.UpdaterVerbosity);
            Assert.Equal("board.log", info.Logger.UpdaterLogFileName);

            DeviceInfo device = Assert.Single(info.LocalStorage.Devices);
            Assert.Equal(LocalDeviceAccessType.NAND, device.Type);
            Assert.Equal(1, device.ChipId);
            // The boot region below is 0x100000 bytes, eight blocks of 0x20000.
            Assert.Equal(4, device.Regions.Count);
            RegionInfo boot = device.Regions[0];
            Assert.Equal(RegionType.BINARY, boot.Type);
            Assert.Equal(0x100000, boot.Length);
            // An alignment the script leaves out is stored as UndefinedBlockSizeValue.
            Assert.Equal((long)UndefinedValues.UndefinedBlockSizeValue, boot.Alignment);
            Assert.Equal(RegionType.OS, device.Regions[2].Type);
            // -1 means the OS region's start is not given in the script and is set when the layout
            // is resolved.
            Assert.Equal(-1, device.Regions[2].Start);

            EntityInfo eboot = boot.Entities[0];
            // The parser links each entity back to the same RegionInfo instance that holds it.
            Assert.Same(boot, eboot.ParentRegionInfo);
            Assert.Equal(EntityType.Eboot, eboot.Type);
            Assert.Equal("EBOOT", eboot.Name);
            // A length of UndefinedFileValue means the length is taken from the source file.
            Assert.Equal((long)UndefinedValues.UndefinedFileValue, eboot.Length);
            Assert.True(eboot.SourceInfo.Valid);
            Assert.Equal("eboot.nb0", eboot.SourceInfo.FileName);
            Assert.Equal(RemoteSourceFileFormat.Raw, eboot.SourceInfo.FileFormat);
            EntityInfo nk = device.Regions[2].Entities[0];
            Assert.Equal(EntityType.Partition, nk.Type);
            Assert.Equal(RemoteSourceFileFormat.Bin, nk.SourceInfo.FileFormat);
            Assert.Equal(RemoteSourceFileSignature.NK, nk.SourceInfo.FileSignature);

            // There are 14 actions in the script, and the BoardFixture index constants point into
            // this list.
            Assert.Equal(14, info.Commands.Commands.Count);
            CommandInfo store = info.Commands.Commands[BoardFixture.StoreEboot];
            Assert.Equal(CommandType.Store, store.Type);
            // The command's LocalStorageId leads back to the same EntityInfo instance, not to a
            // copy.
            Assert.Same(eboot, info.LocalStorage.GetTargetInfo(store.LocalStorageId));
            Assert.Equal(CommandParameterOemAttribute.Reserved, store.Parameters[0].OemAttribute);
            CommandInfo create = info.Commands.Commands[BoardFixture.CreateNk];
            Assert.Equal(CommandType.CreatePartition, create.Type);
            Assert.Equal("NK", create.Parameters[0].ParamName);
            Assert.Equal(CommandParameterPartitionType.Binary, create.Parameters[0].PartitionType);
            Assert.True(create.Parameters[0].PartitionActive);
            Assert.False(create.Parameters[0].PartitionReadonly);
            Assert.Equal(CommandType.Reset, info.Commands.Commands[BoardFixture.Reset].Type);
        }

        [Fact]
        public void SettingsTheScriptLeavesOutKeepTheirDefaults()
        {
            // The device type is changed and the append_log and verbosity elements are removed, so
            // the last two settings fall back to their defaults.
            string script = TestFiles.Script("board.xml", _board.Medium).Replace("<device_type>usb</device_type>", "<device_type>network</device_type>")
                .Replace("<append_log>false</append_log>", "").Replace("<verbosity>info</verbosity>", "");
            string medium = TestFiles.NewFolder();
            try
            {
                File.WriteAllText(Path.Combine(medium, "updater.xml"), script);
                UpdaterInfo info = new UpdaterInfo();

                new XmlScriptParser(Path.Combine(medium, "updater.xml")).ParseScript(info);

                Assert.Equal(RemoteStorageDeviceType.Network, info.RemoteAccess.DeviceType);
                Assert.Equal("board.log", info.Logger.UpdaterLogFileName);
                // Without a verbosity element the level is Debug, and without append_log appending
                // is off.
                Assert.Equal(LogVerbosity.Debug, info.Logger.UpdaterVerbosity);
                Assert.False(info.Logger.UpdaterAppendLog);
            }
            finally
            {
                Directory.Delete(medium, true);
            }
        }

        [Fact]
        public void NumbersAreDecimalOrHexAndTheNegativeMarkersAreVariable()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;

            // 0x marks hex and surrounding spaces are ignored. A unit suffix or a minus sign makes
            // a string no number at all, and parseNumber throws on such a string rather than
            // returning.
            Assert.Equal(0x1F000, parser.parseNumber("0x1F000"));
            Assert.Equal(4096, parser.parseNumber(" 4096 "));
            Assert.False(parser.isNumber("12kb"));
            Assert.False(parser.isNumber("-5"));
            Assert.Throws<UpdaterException>(() => parser.parseNumber("blocksize"));
            Assert.False(parser.isValidParam("  "));

            // The undefined markers count as variable numbers. ValidValue and 0 do not, yet 0 is
            // still a valid number.
            Assert.True(parser.isVariableNumber((long)UndefinedValues.UndefinedValue));
            Assert.True(parser.isVariableNumber((long)UndefinedValues.UndefinedSectorSizeValue));
            Assert.False(parser.isVariableNumber((long)UndefinedValues.ValidValue));
            Assert.False(parser.isVariableNumber(0));
            Assert.True(parser.isValidNumber(0));
        }

        [Fact]
        public void LayoutPlacesVariableRegionsBetweenFixedOnesAndChainsEntityOffsets()
        {
            // A(0,100), B(var,var), C(var,200) on a 1000-byte device: C ends the device, B fills
            // the rest.
            LocalStorageInfo storage = new LocalStorageInfo();
            DeviceInfo device = new DeviceInfo();
            device.Length = 1000;
            storage.AddDeviceInfo(device);
            RegionInfo a = new RegionInfo();
            a.Start = 0;
            a.Length = 100;
            RegionInfo b = new RegionInfo();
            RegionInfo c = new RegionInfo();
            c.Length = 200;
            device.AddRegionInfo(a);
            device.AddRegionInfo(b);
            device.AddRegionInfo(c);
            EntityInfo first = new EntityInfo();
            first.Length = 30;
            first.Alignment = 16;
            EntityInfo second = new EntityInfo();
            second.Length = 10;
            EntityInfo rest = new EntityInfo();
            a.AddEntityInfo(first);
            a.AddEntityInfo(second);
            a.AddEntityInfo(rest);

            // C is placed to end at the device end: 1000 - 200 = 800. B starts after A at 100 and
            // fills up to C, giving 800 - 100 = 700.
            storage.ResolveLayoutDependencies();

            Assert.Equal(800, c.Start);
            Assert.Equal(100, b.Start);
            Assert.Equal(700, b.Length);
            Assert.Equal(0, first.Offset);
            // The length of 30 rounds up to the next multiple of its alignment of 16, giving 32.
            // second then starts at 32, and rest at 32 + 10 = 42.
            Assert.Equal(32, first.GetActualLength());
            Assert.Equal(32, second.Offset);
            Assert.Equal(42, rest.Offset);
            // An unknown length stays unknown: partition_create reads it as the rest of the device.
            Assert.Equal(-1, rest.GetActualLength());
        }

        [Fact]
        public void BinReaderGivesTheImageInfoAndRefusesAFileWithoutTheSignature()
        {
            NKRemoteContentReader reader = new NKRemoteContentReader();
            // The reader is opened, read once, then closed.
            reader.OpenContentReader(Path.Combine(_board.Medium, "nk.bin"));
            RemoteContentInfo contentInfo = reader.ReadContentInfo();
            reader.Close();

            Assert.Equal(0x80001000u, contentInfo.ImageStart);
            Assert.Equal(0x40000u, contentInfo.ImageLength);
            Assert.Equal(0x80001040u, contentInfo.KernelStart);
            // eboot.nb0 lacks the NK signature, so opening it throws at once.
            Assert.Throws<UpdaterException>(() => new NKRemoteContentReader().OpenContentReader(Path.Combine(_board.Medium, "eboot.nb0")));
        }

        [Fact]
        public void PartitionTableFillsItsFourEntriesInOrder()
        {
            MBRSupport mbr = new MBRSupport(new RawDeviceInfo(2048, 0x20000, 0x20000000, 8), null);
            mbr.GenerateMBRSector();
            Assert.True(mbr.IsValidMBR());

            // Starting from 9, the first call still gives 0, so the value passed in is not used as
            // a starting point.
            uint index = 9;
            for (uint expected = 0; expected < MBRSupport.NUM_PARTS; expected++)
            {
                Assert.True(mbr.GetNextPartitionTableIndex(ref index));
                Assert.Equal(expected, index);
                // Each entry takes 64 sectors at the first free sector. Sector 0 holds the MBR, so
                // the entries start at 1, 65, 129 and 193.
                mbr.AddPartitionTableEntry(index, mbr.FindFreeSector(), 64, (byte)MBRSupport.PART_BINFS, false);
            }

            // With all four entries used, no index is left, and the next free sector is 193 + 64 =
            // 257.
            Assert.False(mbr.GetNextPartitionTableIndex(ref index));
            Assert.Equal(257u, mbr.FindFreeSector());
            // The fourth entry begins at 0x1BE + 3 * 16 = 0x1EE, because each entry is 16 bytes.
            PartEntry last = (PartEntry)MemUtils.Instance.RawDeserialize(mbr.MbrSectorData, 0x1BE + 3 * 16, typeof(PartEntry));
            Assert.Equal(193u, last.Part_StartSector);
            Assert.Equal(64u, last.Part_TotalSectors);
            Assert.True(last.IsReadOnly());
            // A raw Int32 read at byte 8 of the entry gives the same start sector, which ties the
            // field to that position.
            Assert.Equal(193, BitConverter.ToInt32(mbr.MbrSectorData, 0x1BE + 3 * 16 + 8));
        }
    }
}
