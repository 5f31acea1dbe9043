/*
 * Each test starts from a cleared Board stub and runs in a fresh temporary current directory.
 * Dispose moves the process back to its old directory and deletes the temporary one. Subclasses
 * call Connect to put interfaces on the board and get a reader, and they write System.ini and
 * similar files by bare name. Read, IniDevice and Bytes build the inputs and run the records.
 */
using System;
using System.IO;
using System.Linq;
using Intel.SSR.Common.Templates;
using Intel.SSR.DataBase.Mdb;
using Intel.SSR.Services.HostInterface;
using Stubs;
using Xunit;

// The board and the current directory are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mdb.Tests
{
    /// <summary>Each test starts with an empty board, in a current directory of its own.</summary>
    public abstract class BoardTest : IDisposable
    {
        /// <summary>
        /// Short names for the host interface types that the tests put on the board or request.
        /// </summary>
        protected const HostInterfaceType Itp = HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP;
        protected const HostInterfaceType Ipc = HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC;
        protected const HostInterfaceType Sml = HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1;
        protected const HostInterfaceType DwordIo = HostInterfaceType.HOST_INTERFACE_TYPE_DWORD_IO;
        protected const HostInterfaceType Fx3 = HostInterfaceType.HOST_INTERFACE_TYPE_FX3;

        protected readonly stlibs.stlibs Log = new stlibs.stlibs();
        /// <summary>
        /// Captured when the fixture is built, before the constructor changes directory, so Dispose
        /// can go back to it.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new name per test, so files that one test writes are never seen by another.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "mdb-" + Guid.NewGuid().ToString("N"));

        protected BoardTest()
        {
            // Board is static, so it is cleared before each test sets it up.
            Board.Reset();
            Directory.CreateDirectory(directory);
            Directory.SetCurrentDirectory(directory);
        }

        public void Dispose()
        {
            // Stepping out first means the directory is not the current one while it is deleted
            // with its files.
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(directory, true);
        }

        /// <summary>Connects the interfaces to the board and opens a reader that requests the first.</summary>
        protected MDBReaderWriter Connect(params HostInterfaceType[] interfaces)
        {
            Board.Interfaces.AddRange(interfaces);
            // Only the first interface is requested. The rest are on the board only for auto
            // discovery to find, and passing none gives an empty request.
            return new MDBReaderWriter(Log, interfaces.Take(1).ToArray());
        }

        protected string Read(MDBReaderWriter reader, Template1 template, object extra = null)
        {
            return reader.ReadTemplate1(template, Log, extra);
        }

        protected static void WriteFile(string name, params string[] lines)
        {
            File.WriteAllLines(name, lines);
        }

        /// <summary>A device section of System.ini.</summary>
        protected static string[] IniDevice(string name, string did, string bus, string device, string function, string bar0)
        {
            return new[] { "[" + name + "]", "VendorId=8086", "DeviceId=" + did, "Bus=" + bus, "Device=" + device,
                           "Function=" + function, "MemSpace=MemoryMapped", "Bar0=" + bar0 };
        }

        protected static byte[] Bytes(int count, Func<int, int> value)
        {
            return Enumerable.Range(0, count).Select(i => (byte)value(i)).ToArray();
        }
    }
}
