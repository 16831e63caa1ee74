/*
 * Reads the action elements under updater/actions into XmlCommandInfo objects, then converts each
 * one into a CommandInfo in document order. parseCommandsXml must run before
 * interpretCommandsInfo, or nothing is converted.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Updater
{
    public class XmlCommandInfoContainer
    {
        public const string rootTag = @"updater/actions";

        List<XmlCommandInfo> _commands;
         
        public XmlCommandInfoContainer()
        {
            _commands = new List<XmlCommandInfo>();  
        }

        public IList<XmlCommandInfo> Commands
        {
            // Returns a read-only view over the live list, so later additions still show through
            // it.
            get { return _commands.AsReadOnly(); }
        }
        public void AddCommandInfo(XmlCommandInfo commandInfo)
        {
            _commands.Add(commandInfo);
        }


        public void parseCommandsXml(XmlDocument xmlDoc)
        {
            // The path is relative to the document node, so it matches an actions element under
            // the root updater element; if none exists, SelectSingleNode returns null and this
            // line throws.
            XmlNodeList commandNodes = xmlDoc.SelectSingleNode(rootTag).ChildNodes;
            XmlCommandInfo commandInfo;
            foreach (XmlNode commandNode in commandNodes)
            {
                // Comments, text and other elements are skipped.
                if (commandNode.Name.Equals("action"))
                {
                    commandInfo = new XmlCommandInfo();
                    commandInfo.parseCommandXmlNode(commandNode);
                    AddCommandInfo(commandInfo);
                }
            }
        }

        public  void interpretCommandsInfo(CommandInfoContainer commands)
        {
            CommandInfo commandInfo;
            
            foreach (XmlCommandInfo xmlCommandInfo in Commands)
            {
                commandInfo = new CommandInfo();
                xmlCommandInfo.interpretCommandXmlInfo(commandInfo);
                commands.AddCommandInfo(commandInfo);
            }
        }

    }
}
