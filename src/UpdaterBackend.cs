using System;
using System.Threading;
using Updater.Device;

namespace Updater
{
    /// <summary>
    /// Runs the update on a background thread: finds and reads the script, mounts the source
    /// medium, starts the log, resolves the layout, prepares the platform and executes the actions
    /// in script order. Progress, errors and the end go through StatusTracker.
    /// </summary>
    public class UpdaterBackend
    {
        private static UpdaterBackend _instance = new UpdaterBackend();

        private Thread _worker;
        private volatile bool _finished;

        public static UpdaterBackend Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns at once; the update goes on in the background.
        /// </summary>
        public void Run()
        {
            _finished = false;
            _worker = new Thread(new ThreadStart(runUpdate));
            _worker.IsBackground = true;
            _worker.Start();
        }

        /// <summary>
        /// Stops the worker and waits for it, so no flash access follows. A worker that has
        /// finished its work may be waiting for the form that calls this; it is left alone.
        /// </summary>
        public void Cancel()
        {
            if (_worker != null && _worker.IsAlive && !_finished)
            {
                _worker.Abort();
                _worker.Join();
            }
        }

        private void runUpdate()
        {
            try
            {
                Platform platform = PlatformCreator.Instance.GetPlatform();
                UpdaterInfo info = UpdaterInfo.Instance;

                ScriptLoader.Instance.Policy = platform.GetScriptLoaderPolicy();
                ScriptLoader.Instance.CreateScriptParser().ParseScript(info);

                if (!RemoteStorageAccess.Instance.SetupRemoteAccess(info.RemoteAccess))
                {
                    throw new UpdaterException("Can't access the source storage " + info.RemoteAccess.MountPath);
                }
                Logger.Instance.Setup(info.Logger, info.RemoteAccess);

                info.LocalStorage.ResolvePlatformDependencies();
                info.LocalStorage.ResolveLayoutDependencies();
                info.LocalStorage.DumpLocalStorageInfo();

                PlatformCommandImplementer implementer = platform.GetCommandImplementer();
                implementer.PrepareForCommandExecution(info.LocalStorage);

                foreach (CommandInfo commandInfo in info.Commands.Commands)
                {
                    if (!createCommand(implementer, commandInfo).Execute())
                    {
                        throw new UpdaterException("Command " + commandInfo.Type + " failed");
                    }
                }

                _finished = true;
                StatusTracker.Instance.RequestReboot = true;
                StatusTracker.Instance.FinishUpdate();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex.Message, ex);
                _finished = true;
                StatusTracker.Instance.ReportError(ex.Message);
                StatusTracker.Instance.FinishUpdate();
            }
        }

        private Command createCommand(PlatformCommandImplementer implementer, CommandInfo info)
        {
            switch (info.Type)
            {
                case CommandType.Erase:
                    return new EraseCommand(implementer, info);
                case CommandType.CreatePartition:
                    return new CreatePartitionCommand(implementer, info);
                case CommandType.FormatPartition:
                    return new FormatPartitionCommand(implementer, info);
                case CommandType.Store:
                    return new StoreCommand(implementer, info);
                case CommandType.Upload:
                    return new UploadCommand(implementer, info);
                case CommandType.Reserve:
                    return new ReserveCommand(implementer, info);
                case CommandType.Reset:
                    return new ResetCommand(implementer, info);
            }
            throw new UpdaterException("Command " + info.Type + " is not supported");
        }
    }
}
