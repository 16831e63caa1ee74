/*
 * Eagerly created singleton whose GetPlatform simply returns CMT35Platform.Instance, with no
 * selection logic.
 */
namespace Updater.Device
{
    public sealed class PlatformCreator
    {
        private static PlatformCreator _instance = new PlatformCreator();
        public static PlatformCreator Instance
        {
            get
            {
                return _instance;
            }
        }

        public Platform GetPlatform()
        {
            return CM_T35.CMT35Platform.Instance;
        }
    }
}
