using Updater.Utils;
using Updater.Device;

namespace Updater
{
	/// <summary>
	/// Generic class for updating device archives like boot sectors.
	/// </summary>
	public class StoreCommand : Command
	{
        /// <summary>
        /// Create a new store command with all information.
        /// </summary>
		public StoreCommand(PlatformCommandImplementer implementer, CommandInfo info) : base(implementer,info)
		{
		}

		/// <summary>
		/// Performs the desired storing operation
		/// </summary>
		public override bool Execute()
		{
            // The platform implementer does the actual storing, and its result is passed on
            // unchanged.
            return _implementer.DoStore(_info);
		}
	}
}
