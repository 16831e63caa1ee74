/*
 * Holds the parsed form of one script action and of its parameters. A CommandInfo carries the
 * type, subtype and target id, and gathers CommandParameterInfo objects through AddParameterInfo
 * in the order they are added. UpdaterBackend picks the command class to run from Type. Parameters
 * only ever hands out a read-only view, so AddParameterInfo is the one way to grow the list.
 */
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// One action of the script: its type, subtype, the id of its target (device, region or
    /// entity) and its parameters in script order.
    /// </summary>
    public class CommandInfo
    {
        private CommandType _type;
        private CommandSubType _subType;
        private int _localStorageId;
        private List<CommandParameterInfo> _parameters;

        /// <summary>
        /// Type and subtype start as Undefined, so an action whose type is never set reaches
        /// UpdaterBackend's "not supported" branch. LocalStorageId stays 0 until it is set.
        /// </summary>
        public CommandInfo()
        {
            _type = CommandType.Undefined;
            _subType = CommandSubType.Undefined;
            _parameters = new List<CommandParameterInfo>();
        }

        public CommandType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public CommandSubType SubType
        {
            get { return _subType; }
            set { _subType = value; }
        }

        public int LocalStorageId
        {
            get { return _localStorageId; }
            set { _localStorageId = value; }
        }

        /// <summary>
        /// AsReadOnly wraps the live list instead of copying it. A view taken earlier still shows
        /// parameters added later, and Add or Remove through the view throws NotSupportedException.
        /// </summary>
        public IList<CommandParameterInfo> Parameters
        {
            get { return _parameters.AsReadOnly(); }
        }

        public void AddParameterInfo(CommandParameterInfo parameterInfo)
        {
            _parameters.Add(parameterInfo);
        }
    }

    /// <summary>
    /// The parameters of one params tag: a partition's name, type and flags, and the OEM
    /// attribute that a store gives its blocks.
    /// </summary>
    public class CommandParameterInfo
    {
        private string _paramName;
        private CommandParameterPartitionType _partitionType;
        private bool _partitionActive;
        private bool _partitionReadonly;
        private CommandParameterOemAttribute _oemAttribute;

        /// <summary>
        /// A new parameter is a Binary partition with the Normal OEM attribute. It is neither
        /// active nor read-only, and its name is null until set.
        /// </summary>
        public CommandParameterInfo()
        {
            _partitionType = CommandParameterPartitionType.Binary;
            _oemAttribute = CommandParameterOemAttribute.Normal;
        }

        public string ParamName
        {
            get { return _paramName; }
            set { _paramName = value; }
        }

        public CommandParameterPartitionType PartitionType
        {
            get { return _partitionType; }
            set { _partitionType = value; }
        }

        public bool PartitionActive
        {
            get { return _partitionActive; }
            set { _partitionActive = value; }
        }

        public bool PartitionReadonly
        {
            get { return _partitionReadonly; }
            set { _partitionReadonly = value; }
        }

        public CommandParameterOemAttribute OemAttribute
        {
            get { return _oemAttribute; }
            set { _oemAttribute = value; }
        }
    }
}
