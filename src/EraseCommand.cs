/*
 * A command that hands its CommandInfo to the implementer's DoErase and returns that method's
 * result.
 */
namespace Updater
{
        public class EraseCommand : Command
        {
                public EraseCommand(Updater.Device.PlatformCommandImplementer implementer, CommandInfo info) : base(implementer, info)
                {
                }
                public override bool Execute()
                {
                        return _implementer.DoErase(_info);
                }
        }
}
