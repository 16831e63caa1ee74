/*
 * Command that hands its command info to the implementer's DoReserve and returns that call's
 * success flag.
 */
using Updater.Device;

namespace Updater
{
    public class ReserveCommand : Command
    {
        // C'tor.
        public ReserveCommand(PlatformCommandImplementer implementer, CommandInfo info)
            : base(implementer, info)
        {
        }

        // Execute this command.
        public override bool Execute()
        {
            return _implementer.DoReserve(_info);
        }
    }
} // end of namespace
