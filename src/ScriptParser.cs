using System.Xml;

namespace Updater
{
    /// <summary>
    /// Reads an update script into an UpdaterInfo.
    /// </summary>
    public abstract class ScriptParser
    {
        public abstract void ParseScript(UpdaterInfo info);
    }

    public class XmlScriptParser : ScriptParser
    {
        private string _fileName;

        public XmlScriptParser(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// External entities are not resolved, as in ScriptLoader's syntax check.
        /// </summary>
        public override void ParseScript(UpdaterInfo info)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_fileName);

            XmlScriptInfo scriptInfo = new XmlScriptInfo();
            scriptInfo.parseScriptXml(xmlDoc);
            scriptInfo.interpretScriptXml(info);
            scriptInfo.Commands.interpretCommandsInfo(info.Commands);
        }
    }
}
