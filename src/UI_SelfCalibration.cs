/*
 * Settings form for SelfCalibration, used to pick the image source, choose an accuracy preset and
 * show the image and result. The constructor stores the form in a static slot that SelfCalibration
 * reads for its preview window, link control and result label, so the tool works with whichever
 * form was created last. On Load the form takes its SelfCalibration from ModuleObjBase, translates
 * the captions to English when needed, restores the link and preset, and fetches the image.
 * Changing the link fetches the image again. Changing the preset writes new tuning values and
 * reruns the tool. The Run button reruns it with the current values.
 */
using ChoiceTech.Halcon.Control;
using System;
using System.ComponentModel;
using VisionCore;
using VisionCore.Component;
using System.Windows.Forms;
using Drawing = System.Drawing;
using System.Drawing;

namespace ZenviNo
{
    public class UI_SelfCalibration : UI_Base
    {
        
        static UI_SelfCalibration m_instance;

        private SelfCalibration selfcalibration;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Panel panel3;
        private Panel panel4;
        private Panel panel5;
        private Button button4;
        private Button button3;
        private Panel panel6;
        private Panel panel8;
        public Label label3;
        private Controls.CComboBox cComboBox1;
        private Label label2;
        private Panel panel7;
        public Label label1;
        private Panel panel25;
        public Label label29;
        private Label label4;
        public HWindow_Final hWindow_Final1;
        public LinkControls linkControls1;
        private Label label5;
        internal Label label6;
        private IContainer components = null;
        public UI_SelfCalibration() : base()
        {
            // The slot is set before InitializeComponent, so Instance already points at this form
            // while its controls are being built.
            m_instance = this;
            InitializeComponent();
        }

        public static UI_SelfCalibration Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Stores the new link on the tool and fetches the image from it right away, which also
        /// refreshes the preview.
        /// </summary>
        private void linkControls1_LinkChanged(object sender, EventArgs e)
        {
            selfcalibration.Linkstring = linkControls1.Text;
            selfcalibration.Getimage();
        }

        private void UI_SelfCalibration_Load(object sender, EventArgs e)
        {
            // Load relies on ModuleObjBase already holding this form's SelfCalibration; every
            // later handler uses the field set here.
            selfcalibration = (SelfCalibration)this.ModuleObjBase;

            ChangeEn();  

            if (selfcalibration.Linkstring != null)
            {
                
                selfcalibration.Linkstring = Machine.TranslationStr(selfcalibration.Linkstring);
                
            }
            
            this.linkControls1.Text = selfcalibration.Linkstring;
            // Maps the saved mode name back to a combo index. Any other value leaves the designer
            // default, index 1.
            switch (selfcalibration.SelectCalibration)
            {
                case "低精度":
                    cComboBox1.SelectedIndex = 0;
                    break;
                case "高精度":
                    cComboBox1.SelectedIndex = 1;
                    break;
                case "超高精度":
                    cComboBox1.SelectedIndex = 2;
                    break;
            }
           
            selfcalibration.Getimage();
          
        }

        /// <summary>
        /// English replaces every caption and the combo items. Chinese keeps the designer texts,
        /// which are already Chinese.
        /// </summary>
        private void ChangeEn()
        {
            switch (Machine.language)
            {
                case Language.English:
                    this.lbl_title.Text = "Distortion Calibration";
                    this.label29.Text = "Image Source";
                    this.label1.Text = "Param Setting";
                    this.label2.Text = "Accuracy:";
                    this.label3.Text = "Explain";
                    this.label4.Text = "It is necessary to ensure that the image has enough linear distribution, try to distribute more straight lines at the edge of the image, do not need to use calibration board, calibration failure, you can try to use low precision way.";
                    this.label5.Text = "Result:";
                    this.button3.Text = "Run";
                    this.button4.Text = "Cancel";
                    this.label6.Text = "Success";


                    // The items are added again in the same order, so indexes 0 to 2 still mean
                    // low, high and very high precision in the change handler.
                    this.cComboBox1.Clear();
                    this.cComboBox1.Add("Low Precision");
                    this.cComboBox1.Add("High Precision");
                    this.cComboBox1.Add("More High Precision");
                    break;
                case Language.Chinese:
                    break;
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            selfcalibration.ExeModule();
        }

        private void cComboBox1_SelectedIndexChanged()
        {
            try
            {
                string modeText = cComboBox1.TextStr;

                // Logs the old and new mode text only when they differ, before the preset is
                // applied.
                if (selfcalibration.SelectCalibration != modeText) Log.SaveLog("畸变标定-精度模式", selfcalibration.SelectCalibration, modeText);


                // Each index sets the stored mode name and the two values that ExeModule passes to
                // RadialDistortionSelfCalibration, then reruns at once. Index 0 gives threshold
                // 1.0 and principalPointVar 10, index 1 gives 0.5 and 1 (the tool's defaults), and
                // index 2 gives 0.05 and 0. Any other index changes nothing.
                switch (cComboBox1.SelectedIndex)
                {
                    case 0:
                        selfcalibration.SelectCalibration = "低精度";
                        selfcalibration.inlierThreshold = 1.0;
                        selfcalibration.principalPointVar = 10;
                        selfcalibration.ExeModule();
                        break;
                    case 1:
                        selfcalibration.SelectCalibration = "高精度";
                        selfcalibration.inlierThreshold = 0.5;
                        selfcalibration.principalPointVar = 1;
                        selfcalibration.ExeModule();
                        break;
                    case 2:
                        selfcalibration.SelectCalibration = "超高精度";
                        selfcalibration.inlierThreshold = 0.05;
                        selfcalibration.principalPointVar = 0;
                        selfcalibration.ExeModule();
                        break;
                }
            }
            catch
            {
                // Errors that reach this point are shown in a message box instead of leaving the
                // combo box event.
                UI_MessageBox.Instance.MessageBoxShow("标定失败", TipType.Error);
            }
           
        }

        private void button4_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed 715 by 501 layout. The left column holds the source link, the parameter
        /// settings and the explanation text, the right column holds the Halcon window, and the
        /// bottom row holds the result label and the Run and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel2 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.panel3 = new Panel();
            this.label4 = new Label();
            this.panel8 = new Panel();
            this.label3 = new Label();
            this.cComboBox1 = new Controls.CComboBox();
            this.label2 = new Label();
            this.panel7 = new Panel();
            this.label1 = new Label();
            this.linkControls1 = new LinkControls();
            this.panel25 = new Panel();
            this.label29 = new Label();
            this.panel4 = new Panel();
            this.hWindow_Final1 = new HWindow_Final();
            this.panel5 = new Panel();
            this.label6 = new Label();
            this.label5 = new Label();
            this.button4 = new Button();
            this.button3 = new Button();
            this.panel6 = new Panel();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
             this.panel2.SuspendLayout();
             this.tableLayoutPanel1.SuspendLayout();
             this.tableLayoutPanel2.SuspendLayout();
             this.panel3.SuspendLayout();
             this.panel8.SuspendLayout();
             this.panel7.SuspendLayout();
             this.panel25.SuspendLayout();
             this.panel4.SuspendLayout();
             this.panel5.SuspendLayout();
             this.SuspendLayout();


            this.lbl_title.Size = new System.Drawing.Size(56, 17);
            this.lbl_title.Text = "畸变标定";



            this.panel2.BackColor = Color.White;
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Location = new Drawing.Point(2, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Drawing.Size(710, 472);
            this.panel2.TabIndex = 4;

            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel5, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 86.86441F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 13.13559F));
            this.tableLayoutPanel1.Size = new Drawing.Size(710, 472);
            this.tableLayoutPanel1.TabIndex = 0;



            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.38068F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 66.61932F));
            this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel4, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new Drawing.Size(704, 404);
            this.tableLayoutPanel2.TabIndex = 0;



            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.panel8);
            this.panel3.Controls.Add(this.cComboBox1);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.panel7);
            this.panel3.Controls.Add(this.linkControls1);
            this.panel3.Controls.Add(this.panel25);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Drawing.Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Drawing.Size(228, 398);
            this.panel3.TabIndex = 0;


            this.label4.Location = new Drawing.Point(9, 165);
            this.label4.Name = "label4";
            this.label4.Size = new Drawing.Size(214, 101);
            this.label4.TabIndex = 194;
            this.label4.Text = "  说明：需要保证图像有足够多的直线分布，尽量在图像的边缘分布更多的直线，不需要使用标定板，标定失败，可以尝试使用低精度方式。\r\n";

            this.panel8.BackColor = Drawing.Color.FromArgb(26, 106, 175);
            this.panel8.Controls.Add(this.label3);
            this.panel8.Location = new Drawing.Point(4, 137);
            this.panel8.Name = "panel8";
            this.panel8.Size = new Drawing.Size(220, 20);
            this.panel8.TabIndex = 192;


            this.label3.AutoSize = true;
            this.label3.Font = new Drawing.Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = Drawing.Color.White;
            this.label3.Location = new Drawing.Point(3, 1);
            this.label3.Name = "label3";
            this.label3.Size = new Drawing.Size(32, 17);
            this.label3.TabIndex = 11;
            this.label3.Text = "说明";


            this.cComboBox1.BackColor = System.Drawing.Color.White;
            this.cComboBox1.CanEdit = false;
            this.cComboBox1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cComboBox1.Items = new string[] { "低精度", "高精度", "超高精度" };
            this.cComboBox1.Location = new System.Drawing.Point(77, 100);
            this.cComboBox1.Margin = new Padding(0);
            this.cComboBox1.Name = "cComboBox1";
            this.cComboBox1.SelectedIndex = 1;
            this.cComboBox1.Size = new System.Drawing.Size(146, 22);
            this.cComboBox1.TabIndex = 193;
            this.cComboBox1.TextStr = "高精度";
            this.cComboBox1.SelectedIndexChanged += new Controls.DSelectedIndexChanged(this.cComboBox1_SelectedIndexChanged);



            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 192;
            this.label2.Text = "精度模式：";


            this.panel7.BackColor = System.Drawing.Color.FromArgb(26, 106, 175);
            this.panel7.Controls.Add(this.label1);
            this.panel7.Location = new System.Drawing.Point(3, 69);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(220, 20);
            this.panel7.TabIndex = 191;


            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(3, 1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 17);
            this.label1.TabIndex = 11;
            this.label1.Text = "参数设置";


            this.linkControls1.BackColor = Drawing.Color.White;
            this.linkControls1.ControlType = VisionCore.Component.EControlType.Imageout;
            this.linkControls1.DataType = VisionCore.Component.DataType.IMAGE;
            this.linkControls1.DefaultText = null;
            this.linkControls1.Location = new System.Drawing.Point(4, 32);
            this.linkControls1.Name = "linkControls1";
            this.linkControls1.Size = new System.Drawing.Size(219, 31);
            this.linkControls1.TabIndex = 191;
            this.linkControls1.LinkChanged += new System.EventHandler(this.linkControls1_LinkChanged);


            this.panel25.BackColor = System.Drawing.Color.FromArgb(26, 106, 175);
            this.panel25.Controls.Add(this.label29);
            this.panel25.Location = new System.Drawing.Point(3, 3);
            this.panel25.Name = "panel25";
            this.panel25.Size = new System.Drawing.Size(220, 20);
            this.panel25.TabIndex = 190;


            this.label29.AutoSize = true;
            this.label29.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label29.ForeColor = System.Drawing.Color.White;
            this.label29.Location = new System.Drawing.Point(3, 1);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(56, 17);
            this.label29.TabIndex = 11;
            this.label29.Text = "图像来源";



            this.panel4.Controls.Add(this.hWindow_Final1);
            this.panel4.Dock = DockStyle.Fill;
            this.panel4.Location = new Drawing.Point(237, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Drawing.Size(464, 398);
            this.panel4.TabIndex = 1;

            this.hWindow_Final1.BackColor = Drawing.Color.Transparent;
            this.hWindow_Final1.BorderStyle = BorderStyle.FixedSingle;
            this.hWindow_Final1.ControlVision = ChoiceTech.Halcon.Control.IsVision.Null;
            this.hWindow_Final1.DefaultText = "";
            this.hWindow_Final1.Dock = DockStyle.Fill;
            this.hWindow_Final1.DrawModel = false;
            this.hWindow_Final1.EditModel = true;
            this.hWindow_Final1.h_Image = null;
            this.hWindow_Final1.Image = null;
            this.hWindow_Final1.Location = new Drawing.Point(0, 0);
            this.hWindow_Final1.Margin = new Padding(0);
            this.hWindow_Final1.Name = "hWindow_Final1";
            this.hWindow_Final1.Size = new Drawing.Size(464, 398);
            this.hWindow_Final1.TabIndex = 0;
            this.hWindow_Final1.TextStr = "";
            this.hWindow_Final1.TimerEnder = false;



            this.panel5.Controls.Add(this.label6);
            this.panel5.Controls.Add(this.label5);
            this.panel5.Controls.Add(this.button4);
            this.panel5.Controls.Add(this.button3);
            this.panel5.Controls.Add(this.panel6);
            this.panel5.Dock = DockStyle.Fill;
            this.panel5.Location = new Drawing.Point(3, 413);
            this.panel5.Name = "panel5";
            this.panel5.Size = new Drawing.Size(704, 56);
            this.panel5.TabIndex = 1;
            this.label6.AutoSize = true;
            this.label6.Location = new Drawing.Point(81, 25);
            this.label6.Name = "label6";
            this.label6.Size = new Drawing.Size(53, 12);
            this.label6.TabIndex = 3;
            this.label6.Text = "标定成功";
            this.label5.AutoSize = true;
            this.label5.Location = new Drawing.Point(10, 25);
            this.label5.Name = "label5";
            this.label5.Size = new Drawing.Size(65, 12);
            this.label5.TabIndex = 2;
            this.label5.Text = "标定结果：";
            this.button4.FlatStyle = FlatStyle.Flat;
          
            this.button4.Location = new Drawing.Point(595, 9);
            this.button4.Name = "button4";
            this.button4.Size = new Drawing.Size(91, 44);
            this.button4.TabIndex = 1;
            this.button4.Text = "取消";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            this.button3.FlatStyle = FlatStyle.Flat;
            
            this.button3.Location = new Drawing.Point(498, 9);
            this.button3.Name = "button3";
            this.button3.Size = new Drawing.Size(91, 44);
            this.button3.TabIndex = 1;
            this.button3.Text = "执行";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            this.panel6.BackColor = Drawing.Color.FromArgb(26, 106, 175);
            this.panel6.Location = new Drawing.Point(3, 5);
            this.panel6.Name = "panel6";
            this.panel6.Size = new Drawing.Size(697, 1);
            this.panel6.TabIndex = 0;






            this.AutoScaleDimensions = new Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(26, 106, 175);
            this.ClientSize = new Drawing.Size(715, 501);
            this.Controls.Add(this.panel2);
            this.MaximumSize = new Drawing.Size(715, 501);
            this.MinimumSize = new Drawing.Size(715, 501);
            this.Name = "UI_SelfCalibration";
            this.Text = "UI_SelfCalibration";
            this.Load += new System.EventHandler(this.UI_SelfCalibration_Load);
            this.Controls.SetChildIndex(this.panel2, 0);
            ((ISupportInitialize)this.pictureBox1).EndInit();
             this.panel2.ResumeLayout(false);
             this.tableLayoutPanel1.ResumeLayout(false);
             this.tableLayoutPanel2.ResumeLayout(false);
             this.panel3.ResumeLayout(false);
             this.panel3.PerformLayout();
             this.panel8.ResumeLayout(false);
             this.panel8.PerformLayout();
             this.panel7.ResumeLayout(false);
             this.panel7.PerformLayout();
             this.panel25.ResumeLayout(false);
             this.panel25.PerformLayout();
             this.panel4.ResumeLayout(false);
             this.panel5.ResumeLayout(false);
             this.panel5.PerformLayout();
             this.ResumeLayout(false);

        }
    }
}
