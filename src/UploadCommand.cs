/*
 * Wraps an upload step as a Command whose Execute passes its stored info to the implementer's
 * DoUpload.
 */
using Updater.Device;

namespace Updater
{
    public class UploadCommand : Command
    {
        public UploadCommand(PlatformCommandImplementer implementer, CommandInfo info) :
            base(implementer, info)
        {
            
        }
        public override bool Execute()
        {
            return _implementer.DoUpload(_info);
        }
    }
}
