/*
 * Shares progress and status between the update backend and the window, which registers three
 * callbacks through RegisterUIDelegate. Setting TaskProgressPercentage is the only property change
 * that pushes to the window, so a new TaskDescription shows at the next progress update.
 * ReportError and FinishUpdate push through the error and exit callbacks. Each push goes through
 * Form.Invoke, which runs the callback on the form's thread and blocks the caller until it
 * returns. Once ExitApplication is true, all three pushes are skipped.
 */
using System.Windows.Forms;

namespace Updater
{
        public class StatusTracker
        {
                public delegate void DelegateUpdateTaskInfo(StatusTracker status);

                private DelegateUpdateTaskInfo _uiTaskDelegate;
                private DelegateUpdateTaskInfo _uiErrorDelegate;
                private DelegateUpdateTaskInfo _uiExitDelegate;
                private Form _uiForm;


                private int _taskProgress;
                private string _taskName;
                private string _taskDescription;
                private string _taskErrorMessage;

                private bool _exitApplication;
                private bool _requestReboot;
                public StatusTracker()
                {
                        _taskProgress = 0;
                        _taskName = "Init";
                        _taskDescription = "Init ...";
                        _exitApplication = false;
                        _requestReboot = false;
                }
                /// <summary>
                /// Created by the static initializer. The public setter can swap in another
                /// tracker, and callbacks registered on one instance do not carry over to its
                /// replacement.
                /// </summary>
                static private StatusTracker _instance = new StatusTracker();
                static public StatusTracker Instance
                {
                        get
                        {
                                return _instance;
                        }
                        set
                        {
                                _instance = value;
                        }
                }

                #region Public_Properties

                public int TaskProgressPercentage
                {
                        get
                        {
                                return _taskProgress;
                        }
                        // Every set, even to the same value, triggers UpdateUI.
                        set
                        {
                                _taskProgress = value;
                                UpdateUI();
                        }
                }
                public string TaskName
                {
                        get
                        {
                                return _taskName;
                        }
                        set
                        {
                                _taskName = value;
                        }
                }
                public string TaskDescription
                {
                        get
                        {
                                return _taskDescription;
                        }
                        set
                        {
                                _taskDescription = value;
                        }
                }
                public string TaskErrorMessage
                {
                        get
                        {
                                return _taskErrorMessage;
                        }
                        set
                        {
                                _taskErrorMessage = value;
                        }
                }
                public bool ExitApplication
                {
                        get
                        {
                                return _exitApplication;
                        }
                        set
                        {
                                _exitApplication = value;
                        }
                }
                public bool RequestReboot
                {
                        get
                        {
                                return _requestReboot;
                        }
                        set
                        {
                                _requestReboot = value;
                        }
                }
                #endregion

                #region Public_Methods
                /// <summary>
                /// Does nothing until RegisterUIDelegate supplies a form, so progress set before
                /// then is only stored.
                /// </summary>
                public void UpdateUI()
                {
                        if (this.ExitApplication == false)
                        {
                                if (_uiForm != null)
                                {
                                        _uiForm.Invoke(_uiTaskDelegate, new object[] { this });
                                }
                        }
                }
                /// <summary>
                /// Unlike UpdateUI, this does not check the form for null, so RegisterUIDelegate
                /// must have run first. The message is stored before the callback so the form can
                /// read it from the tracker.
                /// </summary>
                public void ReportError(string error)
                {
                        if (this.ExitApplication == false)
                        {
                                this.TaskErrorMessage = error;
                                _uiForm.Invoke(_uiErrorDelegate, new object[] { this });
                        }
                }
                /// <summary>
                /// Acts at most once. ExitApplication is set before the exit callback runs, which
                /// lets that callback close the form without a prompt and turns later pushes into
                /// no-ops.
                /// </summary>
                public void FinishUpdate()
                {
                        if (this.ExitApplication == false)
                        {
                                this.ExitApplication = true;
                                _uiForm.Invoke(_uiExitDelegate, new object[] { this });
                        }
                }
                /// <summary>
                /// Replaces any earlier registration; the form given here is the target of every
                /// Invoke above.
                /// </summary>
                public void RegisterUIDelegate(DelegateUpdateTaskInfo uiTaskDelegate, DelegateUpdateTaskInfo uiErrorDelegate, DelegateUpdateTaskInfo uiExitDelegate, Form uiForm)
                {
                        _uiTaskDelegate = uiTaskDelegate;
                        _uiErrorDelegate = uiErrorDelegate;
                        _uiExitDelegate = uiExitDelegate;
                        _uiForm = uiForm;
                }
                public void StartProgressEstimation(int taskThroughput, int taskLength)
                {
                }
                public void StopProgressEstimation()
                {
                }
                public void IsOperationCanceled()
                {
                }
                #endregion
        }
}
