using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// Where a platform looks for its script when none is given: the media to mount, in order,
    /// and the script names to look for on each.
    /// </summary>
    public class ScriptLoaderPolicy
    {
        private IList<RemoteStorageAccessInfo> _accessInfoList;
        private IList<string> _defaultScriptNames;

        public ScriptLoaderPolicy()
        {
            _accessInfoList = new List<RemoteStorageAccessInfo>();
            _defaultScriptNames = new List<string>();
        }

        public IList<RemoteStorageAccessInfo> AccessInfoList
        {
            get { return _accessInfoList; }
            set { _accessInfoList = value; }
        }

        public IList<string> DefaultScriptNames
        {
            get { return _defaultScriptNames; }
            set { _defaultScriptNames = value; }
        }
    }
}
