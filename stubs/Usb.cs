// Stand-in for the USB library and for WMI (System.Management works only on Windows): the USB
// devices plugged into the simulated board's host, each known by its WMI text.
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Stubs;

namespace System.Management
{
    /// <summary>A WMI object, known here by its text.</summary>
    public class ManagementBaseObject
    {
        private readonly string text;

        public ManagementBaseObject(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Intel.SSR.Hardware.Usb
{
    public interface IUsbDevices
    {
        List<ManagementBaseObject> GetConnectedDevices(string filter);
    }

    public class UsbDevicesHost : IUsbDevices
    {
        /// <summary>The devices whose text holds filter.</summary>
        public List<ManagementBaseObject> GetConnectedDevices(string filter)
        {
            return Board.UsbDevices.Where(d => d.Contains(filter)).Select(d => new ManagementBaseObject(d)).ToList();
        }
    }
}
