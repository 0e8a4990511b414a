using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalraRex
{
    partial class ZalraRex
    {
        #region Variables deklaration
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        IContainer components = null;
        /// <summary>
        /// No Interval is set for these timers, so each one ticks at the Windows Forms default
        /// period.
        /// </summary>
        private Timer ProcessCheckTimer;
        private Timer SPHostTimer;

        #endregion

        #region Variables deletion

        /// <summary>
        /// Освобождение всех необходимых ресурсов.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Designer construct

        /// <summary>
        /// Opacity 0, a client height of 0 and no taskbar entry keep the form invisible while its
        /// timers still run on the UI thread.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ProcessCheckTimer = new System.Windows.Forms.Timer(this.components);
            this.PPReadTimer = new System.Windows.Forms.Timer(this.components);
            this.RegReadTimer = new System.Windows.Forms.Timer(this.components);
            this.SPHostTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // ProcessCheckTimer
            // 
            this.ProcessCheckTimer.Tick += new System.EventHandler(this.ProcessCheckTimer_Tick);
            // 
            // PPReadTimer
            // 
            this.PPReadTimer.Tick += new System.EventHandler(this.PPReadTimer_Tick);
            // 
            // RegReadTimer
            // 
            this.RegReadTimer.Tick += new System.EventHandler(this.RegReadTimer_Tick);
            // 
            // ZalraRex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(208, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZalraRex";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "OBVIREX Serial Port Controller";
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.Timer PPReadTimer;
        private System.Windows.Forms.Timer RegReadTimer;
    }
    #endregion
}
