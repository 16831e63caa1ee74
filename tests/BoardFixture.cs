/*
 * Builds, once for every test in the Board collection, the state that UpdaterBackend reaches
 * before it executes actions. The script is parsed straight from the medium by path, not found
 * through ScriptLoader and the platform's policy. Tests then reach the parsed actions by index,
 * entities by id, raw flash sectors and block status through the fixture. TestFiles supplies the
 * temporary folders, the scripts from data/ with MEDIUM filled in, and seeded source files whose
 * expected NAND content the fixture keeps for comparison.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Updater.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Updater.Tests
{
    /// <summary>
    /// The board all in-process tests share. The program prepares its platform once a process, so
    /// this does it once, as UpdaterBackend does: data/board.xml read into UpdaterInfo.Instance,
    /// the medium mounted, the log started, the layout resolved and the platform prepared, on a
    /// NAND file of its own.
    /// </summary>
    public class BoardFixture : IDisposable
    {
        /// <summary>
        /// Indexes into the parsed action list, for use with Action. Each must equal that action's
        /// position in the script, so reordering the script's actions means renumbering these.
        /// </summary>
        public const int EraseSpare = 0, EraseBoot = 1, StoreEboot = 2, StoreBig = 3, ReserveBoot = 4, EraseOs = 5,
            CreateNk = 6, StoreNk = 7, UploadNk = 8, UploadEboot = 9, Reset = 10, StoreTail = 11, UploadTail = 12, CreateData = 13;

        public readonly string Folder;
        public readonly string Medium;
        public readonly byte[] NkFlatImage;
        public readonly NandFMDAccess Flash;
        public readonly PlatformCommandImplementer Implementer;

        public BoardFixture()
        {
            Folder = TestFiles.NewFolder();
            Medium = Path.Combine(Folder, "media");
            // Keeps nk.bin's flat image so tests can compare what a store wrote against it.
            NkFlatImage = TestFiles.WriteMedium(Medium, TestFiles.Script("board.xml", Medium));
            Environment.SetEnvironmentVariable("CMT35_NAND_IMAGE", Path.Combine(Folder, "nand.img"));
            Environment.SetEnvironmentVariable("DO_EXE_LOG", Path.Combine(Folder, "do.exe.log"));
            // Puts the stubs folder ahead of everything else on PATH, so a stub of a program's
            // name is found first.
            Environment.SetEnvironmentVariable("PATH", TestFiles.Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            UpdaterInfo info = UpdaterInfo.Instance;
            new XmlScriptParser(Path.Combine(Medium, "updater.xml")).ParseScript(info);
            // If the medium can't be mounted, the fixture's constructor fails, and with it every
            // test in the collection.
            Assert.True(RemoteStorageAccess.Instance.SetupRemoteAccess(info.RemoteAccess));
            Logger.Instance.Setup(info.Logger, info.RemoteAccess);
            // Platform dependencies are resolved before layout dependencies, in the same order
            // UpdaterBackend uses.
            info.LocalStorage.ResolvePlatformDependencies();
            info.LocalStorage.ResolveLayoutDependencies();
            info.LocalStorage.DumpLocalStorageInfo();

            Platform platform = PlatformCreator.Instance.GetPlatform();
            Implementer = platform.GetCommandImplementer();
            Implementer.PrepareForCommandExecution(info.LocalStorage);
            // The cast throws InvalidCastException if the NAND driver's access object is of
            // another type.
            Flash = (NandFMDAccess)platform.GetRawDeviceDriver(LocalDeviceAccessType.NAND).DeviceAccess;
        }

        public void Dispose()
        {
            // Deleting recursively removes the medium, the NAND image and the log together.
            Directory.Delete(Folder, true);
        }

        public CommandInfo Action(int index)
        {
            return UpdaterInfo.Instance.Commands.Commands[index];
        }

        public EntityInfo Entity(string id)
        {
            // Entities are looked up by the id string's hash code, not by its text.
            return UpdaterInfo.Instance.LocalStorage.GetEntityInfo(id.GetHashCode());
        }

        /// <summary>
        /// Reads whole sectors straight off the flash, without the bootpart mapping.
        /// </summary>
        public byte[] ReadFlash(long address, int length)
        {
            byte[] data = new byte[length];
            // The length is turned into whole 2048-byte sectors by rounding down. A length of 3000
            // asks for one sector, and the rest of the buffer stays zero.
            Flash.ReadSector(1, address / 2048, data, null, length / 2048);
            return data;
        }

        public long BlockStatus(long block)
        {
            long status = 0;
            Flash.GetBlockStatus(1, block, ref status);
            return status;
        }
    }

    /// <summary>
    /// xUnit creates one BoardFixture for all classes marked [Collection("Board")] and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition("Board")]
    public class BoardCollection : ICollectionFixture<BoardFixture>
    {
    }

    /// <summary>
    /// Folders and source files for the tests.
    /// </summary>
    public static class TestFiles
    {
        /// <summary>
        /// CallerFilePath gives this source file's compile-time path, so Root is the tests folder
        /// and Stubs is a "stubs" folder next to it.
        /// </summary>
        public static readonly string Root = Path.GetDirectoryName(Here());
        public static readonly string Stubs = Path.Combine(Path.GetDirectoryName(Root), "stubs");

        private static string Here([CallerFilePath] string path = "")
        {
            return path;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A script of data/ with MEDIUM standing for the medium's folder.
        /// </summary>
        public static string Script(string name, string medium)
        {
            return File.ReadAllText(Path.Combine(Root, "data", name)).Replace("MEDIUM", medium);
        }

        /// <summary>
        /// Writes the script as updater.xml with its sources: eboot.nb0 (1.5 blocks), big.nb0
        /// (8 KiB) and nk.bin, a .bin whose 256 KiB flat image is returned.
        /// </summary>
        public static byte[] WriteMedium(string medium, string script)
        {
            // The fixed seed makes every run produce the same bytes, as long as the calls to Bytes
            // keep their order: eboot, big, then the three records.
            Random random = new Random(35);
            Directory.CreateDirectory(medium);
            File.WriteAllText(Path.Combine(medium, "updater.xml"), script);
            File.WriteAllBytes(Path.Combine(medium, "eboot.nb0"), Bytes(random, 0x30000));
            File.WriteAllBytes(Path.Combine(medium, "big.nb0"), Bytes(random, 0x2000));

            // The records cover offsets 0 to 0x1000, 0x1F000 to 0x20800, and 0x3F800 to 0x40000,
            // which is the image's end. The gaps between them stay 0, as NKRemoteContentReader
            // leaves them.
            const uint start = 0x80001000;
            byte[] flat = new byte[0x40000];
            MemoryStream bin = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(bin);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("B000FF\n"));
            writer.Write(start);
            writer.Write((uint)flat.Length);
            foreach (int[] record in new int[][] { new int[] { 0, 0x1000 }, new int[] { 0x1F000, 0x1800 }, new int[] { 0x3F800, 0x800 } })
            {
                byte[] data = Bytes(random, record[1]);
                Array.Copy(data, 0, flat, record[0], data.Length);
                // Addresses are written as absolute values, so the reader's address minus
                // ImageStart recovers the offset. The checksum is written as 0, and the reader
                // skips it.
                writer.Write(start + (uint)record[0]);
                writer.Write((uint)data.Length);
                writer.Write(0u);
                writer.Write(data);
            }
            // This closing record has address 0, which stops the reader. Its length, start + 0x40,
            // becomes KernelStart.
            writer.Write(0u);
            writer.Write(start + 0x40u);
            writer.Write(0u);
            File.WriteAllBytes(Path.Combine(medium, "nk.bin"), bin.ToArray());
            return flat;
        }

        public static byte[] Bytes(Random random, int length)
        {
            byte[] data = new byte[length];
            random.NextBytes(data);
            return data;
        }

        /// <summary>
        /// Reads a file that the program may still hold open.
        /// </summary>
        public static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets this open succeed while another handle still holds the file
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
