/*
 * Windows Forms window that shows the updater's current task text and progress bar, and the place
 * where the update backend is started. It registers three callbacks with StatusTracker: task
 * updates refresh the label and bar, errors open a message box, and the exit callback closes the
 * form. Closing depends on StatusTracker.ExitApplication. Once it is set, the form cancels the
 * backend and closes without asking; before that, the user must confirm the cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Updater {
        public class MainForm : System.Windows.Forms.Form
        {
                private System.ComponentModel.IContainer components;
                private System.Windows.Forms.Label statusLabelTitle;
                private System.Windows.Forms.ProgressBar mainProgressBar;
                private System.Windows.Forms.Label statusLabel;
                private System.Windows.Forms.PictureBox pictureBox1;

                protected override void Dispose(bool disposing)
                {
                        if (disposing && components != null)
                        {
                                components.Dispose();
                        }

                        base.Dispose(disposing);
                }

                /// <summary>
                /// Lays out the logo image from the form's resources, the status title and text
                /// labels, and the progress bar in a fixed 378 by 215 client area.
                /// </summary>
                private void InitializeComponent()
                {
                        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
                        this.statusLabelTitle = new System.Windows.Forms.Label();
                        this.mainProgressBar = new System.Windows.Forms.ProgressBar();
                        this.statusLabel = new System.Windows.Forms.Label();
                        this.pictureBox1 = new System.Windows.Forms.PictureBox();
                        this.SuspendLayout();
                        // 
                        // statusLabelTitle
                        // 
                        this.statusLabelTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
                        this.statusLabelTitle.Location = new System.Drawing.Point(21, 111);
                        this.statusLabelTitle.Name = "statusLabelTitle";
                        this.statusLabelTitle.Size = new System.Drawing.Size(64, 20);
                        this.statusLabelTitle.Text = "Status:";
                        // 
                        // mainProgressBar
                        // 
                        this.mainProgressBar.Location = new System.Drawing.Point(21, 156);
                        this.mainProgressBar.Name = "mainProgressBar";
                        this.mainProgressBar.Size = new System.Drawing.Size(324, 20);
                        // 
                        // statusLabel
                        // 
                        this.statusLabel.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
                        this.statusLabel.Location = new System.Drawing.Point(91, 111);
                        this.statusLabel.Name = "statusLabel";
                        this.statusLabel.Size = new System.Drawing.Size(254, 42);
                        this.statusLabel.Text = "Init ...";
                        // 
                        // pictureBox1
                        // 
                        this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
                        this.pictureBox1.Location = new System.Drawing.Point(78, 3);
                        this.pictureBox1.Name = "pictureBox1";
                        this.pictureBox1.Size = new System.Drawing.Size(222, 89);
                        // 
                        // MainForm
                        // 
                        this.AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                        this.AutoScroll = true;
                        this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
                        this.ClientSize = new System.Drawing.Size(378, 215);
                        this.Controls.Add(this.pictureBox1);
                        this.Controls.Add(this.statusLabel);
                        this.Controls.Add(this.mainProgressBar);
                        this.Controls.Add(this.statusLabelTitle);
                        this.Location = new System.Drawing.Point(50, 200);
                        this.MaximizeBox = false;
                        this.MinimizeBox = false;
                        this.Name = "MainForm";
                        this.Text = "Updater";
                        this.ResumeLayout(false);
                }

                /// <summary>
                /// The backend starts from inside the constructor. It needs the UI delegates, which
                /// OtherInitialize registers first, and the window handle that Invoke needs.
                /// </summary>
                public MainForm()
                {
                        InitializeComponent();
                        OtherInitialize();
                        CreateHandle();

                        Updater.UpdaterBackend ub = Updater.UpdaterBackend.Instance;
                        ub.Run();
                }

                /// <summary>
                /// Skipped once exit has been requested, so nothing is written to a form that is
                /// closing.
                /// </summary>
                private void UpdateTaskInfo(StatusTracker tracker)
                {
                        if (tracker.ExitApplication == false)
                        {
                                statusLabel.Text = tracker.TaskDescription;
                                mainProgressBar.Value = tracker.TaskProgressPercentage;
                        }
                }
                private void OtherInitialize()
                {
                        // Handles every close request, including the form's own Close call from
                        // ExitApplication.
                        Closing += new System.ComponentModel.CancelEventHandler(MainForm_Closing);
                        StatusTracker.Instance.RegisterUIDelegate(new StatusTracker.DelegateUpdateTaskInfo(UpdateTaskInfo), new StatusTracker.DelegateUpdateTaskInfo(ReportTaskError), new StatusTracker.DelegateUpdateTaskInfo(ExitApplication), this);
                }
                private void ReportTaskError(StatusTracker tracker)
                {
                        if (tracker.ExitApplication == false)
                        {
                                MessageBox.Show(tracker.TaskErrorMessage, "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                }
                /// <summary>
                /// Called through FinishUpdate, which sets ExitApplication before invoking. Close
                /// therefore passes through MainForm_Closing without the confirmation prompt.
                /// </summary>
                private void ExitApplication(StatusTracker tracker)
                {
                        if (tracker.ExitApplication == true)
                        {
                                if (tracker.RequestReboot == true)
                                {
                                        MessageBox.Show("Update succesfully finished. Perform hardware reset in order to proceed", "Update Succesfully Finished", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                }
                                this.Close();
                        }
                }
                protected void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
                {
                        // Already exiting: the backend is cancelled and the close goes ahead
                        // without a question.
                        if (StatusTracker.Instance.ExitApplication == true)
                        {
                                UpdaterBackend.Instance.Cancel();
                                this.Hide();
                                e.Cancel = false;
                                return;
                        }
                        if (System.Windows.Forms.MessageBox.Show("Are you shure that you want to cancel Update?", "Updater", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                                // Set before Cancel so the tracker drops any further UI pushes
                                // from the backend while the form hides.
                                StatusTracker.Instance.ExitApplication = true;
                                UpdaterBackend.Instance.Cancel();
                                this.Hide();
                                e.Cancel = false;
                        }
                        else
                        {
                                // Answering No keeps the window open without cancelling the
                                // backend.
                                e.Cancel = true;
                        }
                }
        }
}
