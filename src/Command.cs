/*
 * Wraps one action as an object: each command keeps the CommandInfo and the platform implementer
 * it was built with, and Execute passes that info to a single Do method and returns its success
 * flag, so the platform-specific work stays in the implementer.
 */
using Updater.Device;

namespace Updater
{
    public abstract class Command
    {
        protected PlatformCommandImplementer _implementer;
        protected CommandInfo _info;

        public Command(PlatformCommandImplementer implementer, CommandInfo info)
        {
            _implementer = implementer;
            _info = info;
        }

        public abstract bool Execute();
    }

    public class FormatPartitionCommand : Command
    {
        public FormatPartitionCommand(PlatformCommandImplementer implementer, CommandInfo info)
            : base(implementer, info)
        { }

        public override bool Execute()
        {
            return _implementer.DoFormatPartition(_info);
        }
    }

    public class CreatePartitionCommand : Command
    {
        public CreatePartitionCommand(PlatformCommandImplementer implementer, CommandInfo info)
            : base(implementer, info)
        { }

        public override bool Execute()
        {
            return _implementer.DoCreatePartition(_info);
        }
    }
}
