// Stand-in for the USB-controller library: the port counts of the simulated board's USB
// controller (Stubs.Board.UsbController), null when it has none.
using System;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Intel.SSR.Services.USBController
{
    public class USBControllerData
    {
        public int USB2PortsTotalNumber;
        public int USB2EnabledPortsNumber;
        public int USB3PortsTotalNumber;
        public int USB3EnabledPortsNumber;
    }

    public interface IUSBControllerInterface
    {
        USBControllerData GetData();
    }

    public class USBController : IUSBControllerInterface
    {
        private readonly IHostInterface hif;

        public USBController(IHostInterface hif)
        {
            this.hif = hif;
        }

        public USBControllerData GetData()
        {
            if (hif == null)
            {
                throw new ArgumentNullException("hif");
            }
            return Board.UsbController;
        }
    }

    public static class Factory<T>
    {
        public static T Create<U>(params object[] args) where U : T
        {
            return Intel.SSR.Hardware.EEproms.Factory<T>.Create<U>(args);
        }
    }
}
