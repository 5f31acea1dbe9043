// Stand-in for the platform-config library: the platform-config XML that the BIOS leaves in
// target memory. Its block starts on a 4 KB boundary of the top 16 MB below 4 GB with the
// signature "$PLTCFG$", then the XML's size (a dword), then the XML text.
using System;
using System.IO;
using System.Text;
using System.Xml;
using Intel.SSR.Services.HostInterface;

namespace Intel.SSR.Hardware.PlatformCfgXml
{
    public class PltCfgXml
    {
        public const ulong Signature = 0x24474643544C5024; // "$PLTCFG$" read little-endian
        private const ulong SearchTop = 0xFFFFF000, SearchBottom = 0xFF000000, SearchStep = 0x1000;
        private readonly IHostInterface hif;

        public PltCfgXml(IHostInterface hif)
        {
            this.hif = hif;
        }

        /// <summary>Where the block starts; throws when target memory holds none.</summary>
        public ulong GetPltCfgBaseAddress()
        {
            for (ulong address = SearchTop; address >= SearchBottom; address -= SearchStep)
            {
                if (hif.HTreadUlong(address) == Signature)
                {
                    return address;
                }
            }
            throw new InvalidDataException("Target memory holds no platform-config block");
        }

        /// <summary>The XML's size in bytes, or -1 when the block at baseAddress gives none.</summary>
        public int GetPltCfgXmlSize(ulong baseAddress)
        {
            if (hif.HTreadUlong(baseAddress) != Signature)
            {
                return -1;
            }
            uint size = hif.HTreadUint(baseAddress + 8);
            return size == 0 || size > int.MaxValue ? -1 : (int)size;
        }

        public XmlDocument GetPltCfgXml(ulong baseAddress, int size)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(hif.HTreadBuffer(baseAddress + 12, size)).TrimEnd('\0'));
            return doc;
        }
    }
}
