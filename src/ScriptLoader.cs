/*
 * Locates and loads the updater's XML script. A path can come from the first command-line
 * argument; otherwise the policy's remote storage locations are mounted and searched for default
 * script names. CreateScriptParser checks that the chosen file parses as XML, then hands its path
 * to an XmlScriptParser. The chosen path is kept in instance state, so ParseCommandLine or the
 * FileName setter must run before CreateScriptParser to take effect.
 */
using System;
using System.IO;
using System.Xml;

namespace Updater
{
    public  class ScriptLoader
    {

        string _fileName;
        /// <summary>
        /// Created eagerly once; the public constructor still allows separate instances with their
        /// own state.
        /// </summary>
        static ScriptLoader _instance = new ScriptLoader();
        ScriptLoaderPolicy _policy;
        bool _valid;

        public ScriptLoader()
        {
            _valid = false;
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public ScriptLoaderPolicy Policy
        {
            get { return _policy; }
            set { _policy = value; }
        }
        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }

        public static ScriptLoader Instance
        {
            get 
            { 
                return _instance; 
            }
        }

        public void ParseCommandLine(string[] args)
        {
            // Only the first argument is used; a path that does not exist leaves _fileName
            // unchanged, so the policy search can still run later.
            if (args.Length >= 1)
            {
                String scriptName = args[0];
                Logger.Instance.Info("ParseCommandLine: script file name is: " + scriptName);
                if (File.Exists(scriptName))
                {
                    Logger.Instance.Info("ParseCommandLine: script file name is valid.");
                    _fileName = scriptName;
                }
            }
        }

        
        private void scanLoaderPolicy()
        {
            
            foreach (RemoteStorageAccessInfo accessInfo in _policy.AccessInfoList)
            {
                RemoteStorageAccess.Instance.SetupRemoteAccess(accessInfo);
                // We use the default storage value in the command
                // line, this is be a SD_MMC or USB_HOST
                RemoteStorageAccess.Instance.mountRemoteMedia();
                // There is no break on a hit: every mount and name is tried, so the last existing
                // file in list order wins.
                foreach (String fileName in _policy.DefaultScriptNames)
                {
                    String fullPath = accessInfo.MountPath + Path.DirectorySeparatorChar + fileName;
                    if (File.Exists(fullPath))
                    {
                        _fileName = fullPath;
                    }
                }
            }
            
        }
        
        private void validateScriptPath()
        {
            if (_fileName == null)
            {
                scanLoaderPolicy();
            }
        }

        public ScriptParser CreateScriptParser()
        {
            if (_fileName == null)
            {
                if (_policy != null)
                {
                    scanLoaderPolicy();
                }
                if (_fileName == null)
                {
                    throw new UpdaterException("Can't find script file");
                }
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the script are not
                // fetched.
                xmlDoc.XmlResolver = null;
                // The loaded document only serves as a syntax check and is discarded; any failure
                // here or in the parser constructor becomes an UpdaterException.
                xmlDoc.Load(_fileName);
                return new XmlScriptParser(_fileName);
            }
            catch (Exception ex)
            {
                throw new UpdaterException("Can't load XML file. Check XML syntax", ex);
            }
        }
    }
}
