/*
 * Hosts a LineChart with two Linear/Log radio pairs, one for the X axis and one for the Y axis,
 * that switch each axis scale and redraw the chart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elvadex.Gui.Charting
{
    public partial class LineChartPanel : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private LineChart chart;
        private Label label2;
        private Label label1;
        private Panel pYAxisLogControls;
        private RadioButton rbLogY;
        private RadioButton rbLinearY;
        private Panel pXAxisLogControls;
        private RadioButton rbLogX;
        private RadioButton rbLinearX;

        public LineChartPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which sets this to false, so this value is the one
            // that holds.
            chart.XAxisTightScaling = true;
        }

        public LineChart Chart => chart;

        public bool IsAxisLogControlsVisible
        {
            get
            {
                // Reports only the X panel; the setter keeps both panels in step.
                return pXAxisLogControls.Visible;
            }
            set
            {
                pXAxisLogControls.Visible = value;
                pYAxisLogControls.Visible = value;
            }
        }

        private void rbLinearY_CheckedChanged(object sender, EventArgs e)
        {
            // Only the Linear button is wired, but it shares a panel with Log, so checking either
            // button unchecks the other and fires this; the axis follows rbLogY.
            chart.YAxisLog = rbLogY.Checked;
            chart.Refresh();
        }

        private void rbLinearX_CheckedChanged(object sender, EventArgs e)
        {
            // Same pattern as the Y pair: toggling either X button lands here.
            chart.XAxisLog = rbLogX.Checked;
            chart.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            chart = new LineChart();
            label2 = new Label();
            label1 = new Label();
            pYAxisLogControls = new Panel();
            rbLogY = new RadioButton();
            rbLinearY = new RadioButton();
            pXAxisLogControls = new Panel();
            rbLogX = new RadioButton();
            rbLinearX = new RadioButton();
            pYAxisLogControls.SuspendLayout();
            pXAxisLogControls.SuspendLayout();
            SuspendLayout();

            chart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            chart.AutoincludeZero = true;
            chart.Location = new Point(0, 0);
            chart.Margin = new System.Windows.Forms.Padding(0);
            chart.Name = "chart";
            chart.Size = new Size(618, 374);
            chart.TabIndex = 12;
            chart.Title = null;
            chart.XAxisLabel = null;
            chart.XAxisLog = false;
            chart.XAxisMax = double.NaN;
            chart.XAxisMin = double.NaN;
            chart.XAxisTightScaling = false;
            chart.YAxisLabel = null;
            chart.YAxisLog = false;
            chart.YAxisMax = double.NaN;
            chart.YAxisMin = double.NaN;
            chart.YRangePadding = 5;

            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            label2.Location = new Point(3, 4);
            label2.Name = "label2";
            label2.Size = new Size(39, 13);
            label2.TabIndex = 0;
            label2.Text = "Y Axis:";

            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            label1.Location = new Point(3, 4);
            label1.Name = "label1";
            label1.Size = new Size(39, 13);
            label1.TabIndex = 0;
            label1.Text = "X Axis:";

            pYAxisLogControls.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            pYAxisLogControls.Controls.Add(label2);
            pYAxisLogControls.Controls.Add(rbLogY);
            pYAxisLogControls.Controls.Add(rbLinearY);
            pYAxisLogControls.Location = new Point(450, 373);
            pYAxisLogControls.Name = "pYAxisLogControls";
            pYAxisLogControls.Size = new Size(165, 23);
            pYAxisLogControls.TabIndex = 14;

            rbLogY.AutoSize = true;
            rbLogY.Location = new Point(115, 2);
            rbLogY.Name = "rbLogY";
            rbLogY.Size = new Size(43, 17);
            rbLogY.TabIndex = 2;
            rbLogY.Text = "Log";
            rbLogY.UseVisualStyleBackColor = true;

            rbLinearY.AutoSize = true;
            rbLinearY.Checked = true;
            rbLinearY.Location = new Point(55, 2);
            rbLinearY.Name = "rbLinearY";
            rbLinearY.Size = new Size(54, 17);
            rbLinearY.TabIndex = 1;
            rbLinearY.TabStop = true;
            rbLinearY.Text = "Linear";
            rbLinearY.UseVisualStyleBackColor = true;
            rbLinearY.CheckedChanged += new EventHandler(rbLinearY_CheckedChanged);

            pXAxisLogControls.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            pXAxisLogControls.Controls.Add(label1);
            pXAxisLogControls.Controls.Add(rbLogX);
            pXAxisLogControls.Controls.Add(rbLinearX);
            pXAxisLogControls.Location = new Point(269, 373);
            pXAxisLogControls.Name = "pXAxisLogControls";
            pXAxisLogControls.Size = new Size(160, 23);
            pXAxisLogControls.TabIndex = 13;

            rbLogX.AutoSize = true;
            rbLogX.Location = new Point(115, 2);
            rbLogX.Name = "rbLogX";
            rbLogX.Size = new Size(43, 17);
            rbLogX.TabIndex = 2;
            rbLogX.Text = "Log";
            rbLogX.UseVisualStyleBackColor = true;

            rbLinearX.AutoSize = true;
            rbLinearX.Checked = true;
            rbLinearX.Location = new Point(55, 2);
            rbLinearX.Name = "rbLinearX";
            rbLinearX.Size = new Size(54, 17);
            rbLinearX.TabIndex = 1;
            rbLinearX.TabStop = true;
            rbLinearX.Text = "Linear";
            rbLinearX.UseVisualStyleBackColor = true;
            rbLinearX.CheckedChanged += new EventHandler(rbLinearX_CheckedChanged);

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(chart);
            Controls.Add(pYAxisLogControls);
            Controls.Add(pXAxisLogControls);
            Name = "LineChartPanel";
            Size = new Size(618, 396);
            pYAxisLogControls.ResumeLayout(false);
            pYAxisLogControls.PerformLayout();
            pXAxisLogControls.ResumeLayout(false);
            pXAxisLogControls.PerformLayout();
            ResumeLayout(false);
        }
    }
}
