using System;
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// Container class for a list of available CommandInfos.
    /// </summary>
    public class CommandInfoContainer
    {
        /// <summary>
        /// Kept in insertion order. Several entries may share a type.
        /// </summary>
        private List<CommandInfo> _commands;

        /// <summary>
        /// Construtor
        /// </summary>
        public CommandInfoContainer()
        {
            _commands = new List<CommandInfo>();
        }

        /// <summary>
        /// Gets the infos.
        /// </summary>
        public IList<CommandInfo> Commands
        {
            get
            {
                return _commands.AsReadOnly();
            }
        }

        /// <summary>
        /// Add a given command info to the list of infos.
        /// </summary>
        /// <param name="commandInfo"></param>
        public void AddCommandInfo(CommandInfo commandInfo)
        {
            _commands.Add(commandInfo);
        }

        /// <summary>
        /// Get a command of a given type.
        /// </summary>
        /// <param name="type">Type of command to search for.</param>
        /// <returns>First command with the given type</returns>
        public CommandInfo GetCommand(CommandType type)
        {
            // Linear scan that returns the first match in insertion order, so later entries of the
            // same type are never returned here. Returns null when there is no match.
            foreach (CommandInfo currCommand in Commands)
            {
                if (currCommand.Type == type)
                    return currCommand;
            }
            return null;
        }
    } //CommandInfoContainer
} //Updater
