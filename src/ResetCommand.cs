/*
 * A command that passes its CommandInfo to the implementer's DoReset and returns that method's
 * result.
 */
namespace Updater
{
        public class ResetCommand : Command
        {
                public ResetCommand(Updater.Device.PlatformCommandImplementer implementer, CommandInfo info) : base(implementer, info)
                {
                }
                public override bool Execute()
                {
                        return _implementer.DoReset(_info);
                }
        }
}
