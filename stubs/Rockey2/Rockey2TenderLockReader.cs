// Stand-in for the ROCKEY2 USB dongle and its native reader (Rockey2.dll, x86, Windows), which the
// launcher's soft-lock probe reads the tender lock number, company and start date from. The dongle is
// a licence device: this stand-in finds no dongle, always. It holds no key and reads nothing.
using System;

namespace AutoBidLauncher
{
    internal sealed class Rockey2TenderLockData
    {
        public string SoftCode;
        public string CompanyName;
        public DateTime ValidFrom;
    }

    internal sealed class Rockey2DeviceNotFoundException : Exception
    {
        public Rockey2DeviceNotFoundException(string message)
            : base(message)
        {
        }
    }

    internal static class Rockey2TenderLockReader
    {
        public static Rockey2TenderLockData ReadTenderLock()
        {
            throw new Rockey2DeviceNotFoundException("未检测到 ROCKEY2 品茗软件锁。");
        }
    }
}
