/*
 * Shows a line chart and a polar chart on two tabs, each filled with random generated data, and
 * lets the controls below each chart change its settings and redraw it. The constructor builds the
 * controls, fills both charts, then wires the range-padding box. Each settings handler follows one
 * pattern: copy a control's state into a chart property, then call Refresh so the change is drawn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elvadex.Gui.Charting
{
    public class ChartsTestingForm : Form
    {
        public ChartsTestingForm()
        {
            // Must run first, because every chart and control field used below is created here and
            // is null until then.
            InitializeComponent();
            CreateLineChartData();
            CreatePolarChartData();
            // The "00" mask accepts at most two digits, so the padding typed here stays within 0
            // to 99.
            txtRangePadding.Mask = "00";
            // Reads the padding after CreateLineChartData has reset it to 0, so the box shows 0
            // rather than the value 5 set in InitializeComponent. Handlers are attached only
            // afterwards, so this assignment does not trigger TxtRangePadding_TextChanged.
            txtRangePadding.Text = lineChart1.YRangePadding.ToString();
            txtRangePadding.TextChanged += TxtRangePadding_TextChanged;
            txtRangePadding.ValidatingType = typeof(int);
            txtRangePadding.TypeValidationCompleted += TxtRangePadding_TypeValidationCompleted;
            txtRangePadding.KeyDown += TxtRangePadding_KeyDown;
            txtRangePadding.MaskInputRejected += TxtRangePadding_MaskInputRejected;
        }

        private void TxtRangePadding_TextChanged(object sender, EventArgs e)
        {
            // When the text is not a parseable integer, for example when the box is empty,
            // int.Parse throws and the catch leaves the chart unchanged.
            try
            {
                lineChart1.YRangePadding = int.Parse(txtRangePadding.Text);
                lineChart1.Refresh();
            }
            catch
            {
            }
        }

        private void TxtRangePadding_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown is raised before the key's character is inserted, so this logs the text as
            // it was before the keystroke.
            Console.WriteLine("KeyDown " + txtRangePadding.Text);
        }

        private void TxtRangePadding_MaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {
            Console.WriteLine("TxtRangePaddingOnMaskInputRejected");
        }

        private void TxtRangePadding_TypeValidationCompleted(object sender, TypeValidationEventArgs e)
        {
            if (e.IsValidInput)
            {
                // IsValidInput is true only when the text converted to ValidatingType (int), so
                // ReturnValue then holds a boxed int and the cast holds.
                int padding = (int)e.ReturnValue;
                {
                    Console.WriteLine("TypeValidationCompleted");
                }
            }
        }

        private void CreateLineChartData()
        {
            double xs = 8;
            double xe = 79;
            ChartSeries cs = new ChartSeries("Data series");
            cs.Color = Color.DarkBlue;
            Random rn = new Random();
            // Runs for x = 8 through 78, which gives 71 points, each with a y value in [0, 1).
            for (double x = xs; x < xe; x++)
            {
                rn.Next();
                double y = 1.0 * rn.NextDouble();
                cs.Add(new ChartPoint(x, y));
            }

            ChartSeries cs2 = new ChartSeries("Limit series");
            cs2.Color = Color.Red;
            cs2.LineWidth = 2.0f;
            cs2.DrawPointShapes = false;
            for (double x = xs; x < xe; x++)
            {
                cs2.Add(new ChartPoint(x, xe * 1.1));
            }
            lineChart1.Data.Add(cs);
            lineChart1.AutoincludeZero = false;
            // Overrides the value 5 set in InitializeComponent; the constructor then copies this 0
            // into the padding box.
            lineChart1.YRangePadding = 0;

            lineChart1.Title = "Title";
            lineChart1.XAxisLabel = "Domain Axis";
            lineChart1.YAxisLabel = "Range Axis";

            lineChart1.Refresh();
        }

        private void CreatePolarChartData()
        {
            polarChart1.YAxisMin = -9;
            polarChart1.YAxisMax = 6;
            // The bounds are cast to decimal to match this method's parameters, so they equal the
            // axis limits set just above.
            polarChart1.SetCustomRangeAxisTicks((decimal)polarChart1.YAxisMin, (decimal)polarChart1.YAxisMax, 3);

            double ys = -9;
            ChartSeries cs = new ChartSeries("Inner shape");
            cs.Color = Color.LightGray;
            cs.Fill = true;
            cs.LineWidth = 2.0f;
            cs.DrawPointShapes = false;
            // The seven elements join end to start, and the outline closes back at radius ys: line
            // from -9 to -4 at angle 135, arc 135→60 at -4, step to -3, arc 60→-60, step back to
            // -4, arc -60→-135, then line down to -9.
            cs.Add(new ChartLine(135, ys, 135, -4));
            cs.Add(new ChartArc(135, 60, -4));
            cs.Add(new ChartLine(60, -4, 60, -3));
            cs.Add(new ChartArc(60, -60, -3));
            cs.Add(new ChartLine(-60, -3, -60, -4));
            cs.Add(new ChartArc(-60, -135, -4));
            cs.Add(new ChartLine(-135, -4, -135, ys));
            polarChart1.Data.Add(cs);

            double outerRadius = 6;
            double innerRadius = 4;
            ChartSeries cs2 = new ChartSeries("Outer strip");
            cs2.Color = Color.LightGray;
            cs2.Fill = true;
            cs2.DrawPointShapes = false;
            // Draws a full ring at radius 6 as two half arcs, crosses at angle 0 down to radius 4,
            // and then draws the full ring at 4. This makes a filled band between the two radii.
            cs2.Add(new ChartArc(0, 180, outerRadius));
            cs2.Add(new ChartArc(-180, 0, outerRadius));
            cs2.Add(new ChartLine(0, outerRadius, 0, innerRadius));
            cs2.Add(new ChartArc(0, 180, innerRadius));
            cs2.Add(new ChartArc(-180, 0, innerRadius));
            polarChart1.Data.Add(cs2);

            outerRadius = 4;
            innerRadius = 3;
            ChartSeries cs3 = new ChartSeries("Inner strip");
            cs3.Color = Color.LightGray;
            cs3.Fill = true;
            cs3.DrawPointShapes = false;
            // Closes a band between radii 4 and 3: an arc across -60..60 at 4, a line down at 60,
            // an arc back at 3, and a line up at -60.
            cs3.Add(new ChartArc(-60, 60, outerRadius));
            cs3.Add(new ChartLine(60, outerRadius, 60, innerRadius));
            cs3.Add(new ChartArc(60, -60, innerRadius));
            cs3.Add(new ChartLine(-60, innerRadius, -60, outerRadius));
            polarChart1.Data.Add(cs3);

            ChartSeries cs4 = new ChartSeries("Data series");
            cs4.Color = Color.DarkBlue;
            cs4.DrawPointShapes = false;
            Random rn = new Random();
            double ye = 0;
            // Produces 72 points at angles 0, 5, …, 355. Each radius is 9·r − 9 for r in [0, 1),
            // so it falls in [-9, 0); for example, r = 0.5 gives -4.5.
            for (int x = 0; x < 360; x += 5)
            {
                cs4.Add(new ChartPoint(x, (ye - ys) * rn.NextDouble() + ys));
            }
            polarChart1.Data.Add(cs4);

            polarChart1.Title = null;
            polarChart1.Refresh();
        }

        private void RbLinearY_CheckedChanged(object sender, EventArgs e)
        {
            // Only the Linear button has a handler. Choosing Log unchecks Linear in the same
            // panel, which also raises this event, so one handler covers both directions by
            // reading the Log button.
            lineChart1.YAxisLog = rbLogY.Checked;
            lineChart1.Refresh();
        }

        private void RbLinearX_CheckedChanged(object sender, EventArgs e)
        {
            lineChart1.XAxisLog = rbLogX.Checked;
            lineChart1.Refresh();
        }

        private void ChTightAxisScaling_CheckedChanged(object sender, EventArgs e)
        {
            lineChart1.XAxisTightScaling = chTightAxisScaling.Checked;
            lineChart1.Refresh();
        }

        private void MaskedTextBox1_MaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {
        }

        private void Ch180Only_CheckedChanged(object sender, EventArgs e)
        {
            polarChart1.Draw180LabelOnly = ch180Only.Checked;
            polarChart1.Refresh();
        }

        private void SavePolarChart_Click(object sender, EventArgs e)
        {
            polarChart1.SaveToFile();
        }

        private void DrawTest_Click(object sender, EventArgs e)
        {
            lineChart1.DrawTest();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call skips disposal when no component container was
                // created.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, places and anchors every control and sets initial chart properties. The line
        /// chart's YRangePadding and AutoincludeZero are later overwritten by CreateLineChartData.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new System.Windows.Forms.TabControl();
            tabLineChart = new System.Windows.Forms.TabPage();
            label5 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            txtRangePadding = new System.Windows.Forms.MaskedTextBox();
            chTightAxisScaling = new System.Windows.Forms.CheckBox();
            panel2 = new System.Windows.Forms.Panel();
            label2 = new System.Windows.Forms.Label();
            rbLogY = new System.Windows.Forms.RadioButton();
            rbLinearY = new System.Windows.Forms.RadioButton();
            panel1 = new System.Windows.Forms.Panel();
            maskedTextBox1 = new System.Windows.Forms.MaskedTextBox();
            txtXFrom = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            rbLogX = new System.Windows.Forms.RadioButton();
            rbLinearX = new System.Windows.Forms.RadioButton();
            tabPolarChart = new System.Windows.Forms.TabPage();
            ch180Only = new System.Windows.Forms.CheckBox();
            lineChart1 = new Elvadex.Gui.Charting.LineChart();
            polarChart1 = new Elvadex.Gui.Charting.PolarChart();
            tabControl1.SuspendLayout();
            tabLineChart.SuspendLayout();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            tabPolarChart.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tabControl1.Controls.Add(tabLineChart);
            tabControl1.Controls.Add(tabPolarChart);
            tabControl1.Location = new System.Drawing.Point(1, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(1129, 541);
            tabControl1.TabIndex = 0;
            // 
            // tabLineChart
            // 
            tabLineChart.Controls.Add(label5);
            tabLineChart.Controls.Add(label4);
            tabLineChart.Controls.Add(txtRangePadding);
            tabLineChart.Controls.Add(chTightAxisScaling);
            tabLineChart.Controls.Add(panel2);
            tabLineChart.Controls.Add(panel1);
            tabLineChart.Controls.Add(lineChart1);
            tabLineChart.Location = new System.Drawing.Point(4, 22);
            tabLineChart.Name = "tabLineChart";
            tabLineChart.Padding = new System.Windows.Forms.Padding(3);
            tabLineChart.Size = new System.Drawing.Size(1121, 515);
            tabLineChart.TabIndex = 0;
            tabLineChart.Text = "Line Chart";
            tabLineChart.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            label5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(933, 494);
            label5.Margin = new System.Windows.Forms.Padding(0);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(15, 13);
            label5.TabIndex = 12;
            label5.Text = "%";
            // 
            // label4
            // 
            label4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(845, 493);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(56, 13);
            label4.TabIndex = 11;
            label4.Text = "X Padding";
            // 
            // txtRangePadding
            // 
            txtRangePadding.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            txtRangePadding.Location = new System.Drawing.Point(902, 491);
            txtRangePadding.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            txtRangePadding.Name = "txtRangePadding";
            txtRangePadding.PromptChar = ' ';
            txtRangePadding.Size = new System.Drawing.Size(31, 20);
            txtRangePadding.TabIndex = 10;
            txtRangePadding.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // chTightAxisScaling
            // 
            chTightAxisScaling.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            chTightAxisScaling.AutoSize = true;
            chTightAxisScaling.Location = new System.Drawing.Point(992, 493);
            chTightAxisScaling.Name = "chTightAxisScaling";
            chTightAxisScaling.Size = new System.Drawing.Size(120, 17);
            chTightAxisScaling.TabIndex = 9;
            chTightAxisScaling.Text = "X Axis Tight Scaling";
            chTightAxisScaling.UseVisualStyleBackColor = true;
            chTightAxisScaling.CheckedChanged += new System.EventHandler(ChTightAxisScaling_CheckedChanged);
            // 
            // panel2
            // 
            panel2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            panel2.Controls.Add(label2);
            panel2.Controls.Add(rbLogY);
            panel2.Controls.Add(rbLinearY);
            panel2.Location = new System.Drawing.Point(549, 494);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(200, 17);
            panel2.TabIndex = 8;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(0, 2);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(39, 13);
            label2.TabIndex = 0;
            label2.Text = "Y Axis:";
            // 
            // rbLogY
            // 
            rbLogY.AutoSize = true;
            rbLogY.Location = new System.Drawing.Point(105, 0);
            rbLogY.Name = "rbLogY";
            rbLogY.Size = new System.Drawing.Size(43, 17);
            rbLogY.TabIndex = 2;
            rbLogY.Text = "Log";
            rbLogY.UseVisualStyleBackColor = true;
            // 
            // rbLinearY
            // 
            rbLinearY.AutoSize = true;
            rbLinearY.Checked = true;
            rbLinearY.Location = new System.Drawing.Point(45, 0);
            rbLinearY.Name = "rbLinearY";
            rbLinearY.Size = new System.Drawing.Size(54, 17);
            rbLinearY.TabIndex = 1;
            rbLinearY.TabStop = true;
            rbLinearY.Text = "Linear";
            rbLinearY.UseVisualStyleBackColor = true;
            rbLinearY.CheckedChanged += new System.EventHandler(RbLinearY_CheckedChanged);
            // 
            // panel1
            // 
            panel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            panel1.Controls.Add(maskedTextBox1);
            panel1.Controls.Add(txtXFrom);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(rbLogX);
            panel1.Controls.Add(rbLinearX);
            panel1.Location = new System.Drawing.Point(7, 492);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(430, 27);
            panel1.TabIndex = 7;
            // 
            // maskedTextBox1
            // 
            maskedTextBox1.Location = new System.Drawing.Point(151, 0);
            maskedTextBox1.Mask = "######.#";
            maskedTextBox1.Name = "maskedTextBox1";
            maskedTextBox1.Size = new System.Drawing.Size(100, 20);
            maskedTextBox1.TabIndex = 5;
            maskedTextBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            maskedTextBox1.TextMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            maskedTextBox1.MaskInputRejected += new System.Windows.Forms.MaskInputRejectedEventHandler(MaskedTextBox1_MaskInputRejected);
            // 
            // txtXFrom
            // 
            txtXFrom.Location = new System.Drawing.Point(85, 0);
            txtXFrom.Name = "txtXFrom";
            txtXFrom.Size = new System.Drawing.Size(59, 20);
            txtXFrom.TabIndex = 4;
            txtXFrom.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(56, 4);
            label3.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(26, 13);
            label3.TabIndex = 3;
            label3.Text = "min:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(3, 4);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(46, 13);
            label1.TabIndex = 0;
            label1.Text = "X Axis:";
            // 
            // rbLogX
            // 
            rbLogX.AutoSize = true;
            rbLogX.Location = new System.Drawing.Point(382, 2);
            rbLogX.Name = "rbLogX";
            rbLogX.Size = new System.Drawing.Size(43, 17);
            rbLogX.TabIndex = 2;
            rbLogX.Text = "Log";
            rbLogX.UseVisualStyleBackColor = true;
            // 
            // rbLinearX
            // 
            rbLinearX.AutoSize = true;
            rbLinearX.Checked = true;
            rbLinearX.Location = new System.Drawing.Point(322, 2);
            rbLinearX.Name = "rbLinearX";
            rbLinearX.Size = new System.Drawing.Size(54, 17);
            rbLinearX.TabIndex = 1;
            rbLinearX.TabStop = true;
            rbLinearX.Text = "Linear";
            rbLinearX.UseVisualStyleBackColor = true;
            rbLinearX.CheckedChanged += new System.EventHandler(RbLinearX_CheckedChanged);
            // 
            // tabPolarChart
            // 
            tabPolarChart.Controls.Add(ch180Only);
            tabPolarChart.Controls.Add(polarChart1);
            tabPolarChart.Location = new System.Drawing.Point(4, 22);
            tabPolarChart.Name = "tabPolarChart";
            tabPolarChart.Padding = new System.Windows.Forms.Padding(3);
            tabPolarChart.Size = new System.Drawing.Size(1121, 515);
            tabPolarChart.TabIndex = 1;
            tabPolarChart.Text = "Polar Chart";
            tabPolarChart.UseVisualStyleBackColor = true;
            // 
            // ch180Only
            // 
            ch180Only.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            ch180Only.AutoSize = true;
            ch180Only.Location = new System.Drawing.Point(1037, 492);
            ch180Only.Name = "ch180Only";
            ch180Only.Size = new System.Drawing.Size(76, 17);
            ch180Only.TabIndex = 1;
            ch180Only.Text = "±180° only";
            ch180Only.UseVisualStyleBackColor = true;
            ch180Only.CheckedChanged += new System.EventHandler(Ch180Only_CheckedChanged);
            // 
            // lineChart1
            // 
            lineChart1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lineChart1.AutoincludeZero = true;
            lineChart1.Location = new System.Drawing.Point(0, 0);
            lineChart1.Name = "lineChart1";
            lineChart1.Size = new System.Drawing.Size(1121, 489);
            lineChart1.TabIndex = 0;
            lineChart1.Title = null;
            lineChart1.XAxisLabel = null;
            lineChart1.XAxisLog = false;
            lineChart1.XAxisMax = double.NaN;
            lineChart1.XAxisMin = double.NaN;
            lineChart1.XAxisTightScaling = false;
            lineChart1.YAxisLabel = null;
            lineChart1.YAxisLog = false;
            lineChart1.YAxisMax = double.NaN;
            lineChart1.YAxisMin = double.NaN;
            lineChart1.YRangePadding = 5;
            // 
            // polarChart1
            // 
            polarChart1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            polarChart1.AutoincludeZero = true;
            polarChart1.Draw180LabelOnly = false;
            polarChart1.Location = new System.Drawing.Point(0, 0);
            polarChart1.Name = "polarChart1";
            polarChart1.Size = new System.Drawing.Size(1121, 491);
            polarChart1.TabIndex = 0;
            polarChart1.Title = null;
            polarChart1.XAxisLabel = null;
            polarChart1.XAxisMax = double.NaN;
            polarChart1.XAxisMin = double.NaN;
            polarChart1.XAxisTightScaling = false;
            polarChart1.YAxisLabel = null;
            polarChart1.YAxisMax = double.NaN;
            polarChart1.YAxisMin = double.NaN;
            // 
            // ChartsTestingForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1130, 604);
            Controls.Add(tabControl1);
            Name = "ChartsTestingForm";
            Text = "ChartsTestingForm";
            tabControl1.ResumeLayout(false);
            tabLineChart.ResumeLayout(false);
            tabLineChart.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            tabPolarChart.ResumeLayout(false);
            tabPolarChart.PerformLayout();
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private TabPage tabLineChart;
        private TabPage tabPolarChart;
        private PolarChart polarChart1;
        private LineChart lineChart1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rbLogY;
        private System.Windows.Forms.RadioButton rbLinearY;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rbLogX;
        private System.Windows.Forms.RadioButton rbLinearX;
        private System.Windows.Forms.CheckBox chTightAxisScaling;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtXFrom;
        private System.Windows.Forms.MaskedTextBox maskedTextBox1;
        private System.Windows.Forms.CheckBox ch180Only;
        private System.Windows.Forms.MaskedTextBox txtRangePadding;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
    }
}
