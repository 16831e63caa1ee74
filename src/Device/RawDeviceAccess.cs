/*
 * Base for raw chip access: subclasses report supported chip ids and per-chip geometry, while
 * ChipId holds a settable current chip.
 */
namespace Updater.Device
{
    public abstract class RawDeviceAccess
    {
        protected long _chipId;

        abstract public long[] GetSupportedChipIds();

        abstract public RawDeviceInfo GetRawDeviceInfo(long chipId);

        
        public RawDeviceAccess() { }

        public long ChipId
        {
            get { return _chipId; }
            set { _chipId = value; }
        }
    }
}
