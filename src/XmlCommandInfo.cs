/*
 * Reads the updater/actions part and the source-storage access part of the configuration XML into
 * string-holding tag objects, then converts them into CommandInfo and RemoteStorageAccessInfo. For
 * an action, parseCommandXmlNode gathers type, subtype, one target and any number of params tags;
 * interpretCommandXmlInfo maps the words to enums, turns the target id into its hash code and
 * appends one CommandParameterInfo per params tag. The access parser fills device fields and
 * credentials from child elements. Each parse step must run before its interpret step, since
 * interpret only reads what parse stored.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// One action element: the raw type and subtype text, a single target, and params tags in
    /// document order.
    /// </summary>
    public class XmlCommandInfo
    {
        public const string rootTag = "updater/actions";
        public const string commandTag = "action";
        public const string commandTypeAttrib = "type";
        public const string commandSubtypeAttrib = "subtype";

        private string                              _type;
        private string                              _subType;

        private XmlTargetTagInfo                    _targetTag;
        private List<XmlCommandParametersTagInfo>   _paramsTag;

        public XmlCommandInfo()
        {
            _targetTag = new XmlTargetTagInfo();
            _paramsTag = new List<XmlCommandParametersTagInfo>();
        }

        public XmlTargetTagInfo TargetTag
        {
            get { return _targetTag; }
            set { _targetTag = value; }
        }

        public IList<XmlCommandParametersTagInfo> Parameters
        {
            get { return _paramsTag.AsReadOnly(); }
        }

        public void AddParameterTag(XmlCommandParametersTagInfo parameterTag)
        {
            _paramsTag.Add(parameterTag);
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string SubType
        {
            get { return _subType; }
            set { _subType = value; }
        }

        public void parseCommandXmlNode(XmlNode commandNode)
        {
            // A null node leaves all fields as they were.
            if (commandNode == null)
                return ;
            if (commandNode.Attributes[commandTypeAttrib] != null)
                _type = commandNode.Attributes[commandTypeAttrib].Value;

            if (commandNode.Attributes[commandSubtypeAttrib] != null)
                _subType = commandNode.Attributes[commandSubtypeAttrib].Value;

            // Only children named exactly target or params are used. Every target tag is parsed
            // into the same object, so with several tags the last one carrying an id wins, while
            // each params tag adds a new entry.
            foreach (XmlNode childNode in commandNode.ChildNodes)
            {
                if (childNode.Name.Equals("target"))
                {
                    _targetTag.parseTargetXmlNode(childNode);
                }
                else if (childNode.Name.Equals("params"))
                {
                    XmlCommandParametersTagInfo paramsInfo = new XmlCommandParametersTagInfo();
                    paramsInfo.parseParamsXmlNode(childNode);
                    _paramsTag.Add(paramsInfo);
                }
            }
        }

        public void interpretCommandXmlInfo(CommandInfo commandInfo)
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;

            // Type is required; an absent or rejected type attribute stops interpretation before
            // anything is written.
            if (!parser.isValidParam (Type))
                throw new UpdaterException("Can't parse command type attribute");

            // Words match ignoring case, so "Partition_Create" becomes CreatePartition; an unknown
            // word leaves commandInfo.Type as it was, without error.
            if (Type.ToLower().Equals("erase"))
                commandInfo.Type = CommandType.Erase;
            else if (Type.ToLower().Equals("store"))
                commandInfo.Type = CommandType.Store;
            else if (Type.ToLower().Equals("partition_create"))
                commandInfo.Type = CommandType.CreatePartition;
            else if (Type.ToLower().Equals("partition_format"))
                commandInfo.Type = CommandType.FormatPartition;
            else if (Type.ToLower().Equals("upload"))
                commandInfo.Type = CommandType.Upload;
            else if (Type.ToLower().Equals("update_parameters"))
                commandInfo.Type = CommandType.UpdateParameters;
            else if (Type.ToLower().Equals("reserve"))
                commandInfo.Type = CommandType.Reserve;
            else if (Type.ToLower().Equals("reset"))
                commandInfo.Type = CommandType.Reset;
            else if (Type.ToLower().Equals("shutdown"))
                commandInfo.Type = CommandType.Shutdown;

            // SubType is optional; null or an unknown word leaves commandInfo.SubType unchanged.
            if (SubType != null && SubType.ToLower().Equals("raw"))
                commandInfo.SubType = CommandSubType.Raw;
            else if (SubType != null && SubType.ToLower().Equals("dio"))
                commandInfo.SubType = CommandSubType.Dio;
            else if (SubType != null && SubType.ToLower().Equals("debug"))
                commandInfo.SubType = CommandSubType.Debug;

            // Without an id attribute the target is skipped and LocalStorageId keeps its previous
            // value.
            if (TargetTag.Valid)
                TargetTag.interpretTargetXmlInfo(commandInfo);

            CommandParameterInfo paramInfo;
            // Parameters are appended in document order; interpreting a params tag throws if one
            // of its enum words is unknown.
            foreach (XmlCommandParametersTagInfo tag in Parameters)
            {
                paramInfo = new CommandParameterInfo();
                tag.interpretCommandParameterXmlInfo(paramInfo);
                commandInfo.AddParameterInfo(paramInfo);
            }
        }
    }

    public class XmlRemoteStorageAccessInfo
    {
        /// <summary>
        /// Evaluated as an XPath from the document node, selecting access_information under
        /// updater/source_storage.
        /// </summary>
        public const string rootTag = "updater/source_storage/access_information";
        public const string deviceTypeTag = "device_type";
        public const string deviceNameTag = "device_name";
        public const string mountPathTag = "mount_path";
        public const string credentialsTag = "credentials";
        public const string credentialsUserAttribute = "user";
        public const string credentialsPasswordAttribute = "password";
        public const string credentialsDomainAttribute = "domain";

        private string _deviceType;
        private string _deviceName;
        private string _mountPath;
        private CredentialsInfo _credentials;

        /// <summary>
        /// Type, name and path start empty rather than null so interpreting them never copies or
        /// reads a null.
        /// </summary>
        public XmlRemoteStorageAccessInfo()
        {
            _credentials = new CredentialsInfo();
            _deviceType = "";
            _deviceName = "";
            _mountPath = "";
        }

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string MountPath
        {
            get { return _mountPath; }
            set { _mountPath = value; }
        }

        public CredentialsInfo Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public void parseRemoteStorageAccessXml(XmlDocument xmlDoc)
        {
            // A missing access_information element leaves every field at its default: empty
            // strings and an empty CredentialsInfo.
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootTag);
            if (rootNode == null)
                return;

            // Child element names must match exactly. A repeated element overwrites the earlier
            // value, and credentials attributes absent from a later credentials element keep their
            // earlier values.
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name.Equals(deviceNameTag))
                {
                    _deviceName = node.InnerText;
                }
                else if (node.Name.Equals(deviceTypeTag))
                {
                    _deviceType = node.InnerText;
                }
                else if (node.Name.Equals(mountPathTag))
                {
                    _mountPath = node.InnerText;
                }
                else if (node.Name.Equals(credentialsTag))
                {
                    if (node.Attributes[credentialsUserAttribute] != null)
                        _credentials.UserName = node.Attributes[credentialsUserAttribute].Value;
                    if (node.Attributes[credentialsPasswordAttribute] != null)
                        _credentials.Password = node.Attributes[credentialsPasswordAttribute].Value;
                    if (node.Attributes[credentialsDomainAttribute] != null)
                        _credentials.NetworkDomain = node.Attributes[credentialsDomainAttribute].Value;
                }
            }
        }

        /// <summary>
        /// A missing or unknown device_type leaves the device type unchanged.
        /// </summary>
        public void interpretRemoteStorageAccessXml(RemoteStorageAccessInfo accessInfo)
        {
            // Name and path are copied as they are, and stay empty when the XML had none.
            accessInfo.DeviceName = _deviceName;
            accessInfo.MountPath = _mountPath;

            // Matching ignores case, so "USB" and "usb" both give USB.
            if (_deviceType.ToLower().Equals("usb"))
                accessInfo.DeviceType = RemoteStorageDeviceType.USB;
            else if (_deviceType.ToLower().Equals("sd"))
                accessInfo.DeviceType = RemoteStorageDeviceType.SD;
            else if (_deviceType.ToLower().Equals("network"))
                accessInfo.DeviceType = RemoteStorageDeviceType.Network;

            // The three values are copied one by one into the existing accessInfo.Credentials, so
            // that object must be non-null and is not replaced.
            accessInfo.Credentials.UserName = _credentials.UserName;
            accessInfo.Credentials.Password = _credentials.Password;
            accessInfo.Credentials.NetworkDomain = _credentials.NetworkDomain;
        }
    }
}

namespace Updater
{
    /// <summary>
    /// The target tag of an action: the id of the device, region or entity it acts on.
    /// </summary>
    public class XmlTargetTagInfo
    {
        public const string targetIdAttrib = "id";

        private string _id;
        private bool _valid;

        public XmlTargetTagInfo()
        {
            _valid = false;
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }

        /// <summary>
        /// The tag is valid once it names an id.
        /// </summary>
        public void parseTargetXmlNode(XmlNode targetNode)
        {
            if (targetNode == null)
                return;
            if (targetNode.Attributes[targetIdAttrib] != null)
            {
                _id = targetNode.Attributes[targetIdAttrib].Value;
                _valid = true;
            }
        }

        /// <summary>
        /// The id is reduced to its hash code, as the device, region and entity ids are.
        /// </summary>
        public void interpretTargetXmlInfo(CommandInfo commandInfo)
        {
            // interpretCommandXmlInfo calls this only when Valid, which parseTargetXmlNode sets
            // together with a non-null id. Distinct ids can share a hash code, and
            // LocalStorageInfo lookups then return the first match.
            commandInfo.LocalStorageId = Id.GetHashCode();
        }
    }

    /// <summary>
    /// A params tag of an action: name, partition_type, active, readonly and oem_attribute.
    /// </summary>
    public class XmlCommandParametersTagInfo
    {
        public const string paramsNameAttrib = "name";
        public const string paramsPartitionTypeAttrib = "partition_type";
        public const string paramsActiveAttrib = "active";
        public const string paramsReadonlyAttrib = "readonly";
        public const string paramsOemAttributeAttrib = "oem_attribute";

        private string _name;
        private string _partitionType;
        private string _active;
        private string _readonly;
        private string _oemAttribute;

        /// <summary>
        /// Fields start null; attributes missing from the node keep their earlier values.
        /// </summary>
        public void parseParamsXmlNode(XmlNode paramsNode)
        {
            if (paramsNode == null)
                return;
            if (paramsNode.Attributes[paramsNameAttrib] != null)
                _name = paramsNode.Attributes[paramsNameAttrib].Value;

            if (paramsNode.Attributes[paramsPartitionTypeAttrib] != null)
                _partitionType = paramsNode.Attributes[paramsPartitionTypeAttrib].Value;

            if (paramsNode.Attributes[paramsActiveAttrib] != null)
                _active = paramsNode.Attributes[paramsActiveAttrib].Value;

            if (paramsNode.Attributes[paramsReadonlyAttrib] != null)
                _readonly = paramsNode.Attributes[paramsReadonlyAttrib].Value;

            if (paramsNode.Attributes[paramsOemAttributeAttrib] != null)
                _oemAttribute = paramsNode.Attributes[paramsOemAttributeAttrib].Value;
        }

        /// <summary>
        /// Partition type and OEM attribute words are the enum names (binfs, fatdos32,
        /// reserved_readonly ...), matched ignoring case; the flags are true only for "true".
        /// </summary>
        public void interpretCommandParameterXmlInfo(CommandParameterInfo paramInfo)
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;

            // The name is copied even when absent, so ParamName can become null.
            paramInfo.ParamName = _name;

            // Enum.Parse with ignoreCase true accepts "BINFS", but a word that names no member
            // throws ArgumentException instead of being skipped.
            if (parser.isValidParam(_partitionType))
                paramInfo.PartitionType = (CommandParameterPartitionType)Enum.Parse(typeof(CommandParameterPartitionType), _partitionType, true);

            // Both flags are always assigned, so an absent attribute resets them to false; "True"
            // also counts because the text is lowered first.
            paramInfo.PartitionActive = parser.isValidParam(_active) && _active.ToLower().Equals("true");
            paramInfo.PartitionReadonly = parser.isValidParam(_readonly) && _readonly.ToLower().Equals("true");

            // Uses the same parsing and failure rule as the partition type.
            if (parser.isValidParam(_oemAttribute))
                paramInfo.OemAttribute = (CommandParameterOemAttribute)Enum.Parse(typeof(CommandParameterOemAttribute), _oemAttribute, true);
        }
    }
}
