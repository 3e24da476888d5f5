// Stand-in for the vision platform VisionCore that loads this module: its job list, module base
// class, settings, log, output pane, message box, image acquisition step and dialog frame. Only
// what src/ and example/ call; the real platform is a whole host program and is not rebuilt here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using VisionCore.Component;

namespace VisionCore
{
    public enum Language { Chinese, English }

    public enum TipType { Error }

    /// <summary>A module of a job. It belongs to the job selected in the job tree when it was created.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        public string ModuleName;
        readonly string jobName = UI_Tool.M_instance.jobView.SelectedNode?.Text;
        [NonSerialized]
        Dictionary<string, KeyValuePair<string, object>> outputs;

        protected ToolBase()
        {
            ModuleName = ((DisplayNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DisplayNameAttribute)))?.DisplayName ?? GetType().Name;
        }

        public abstract bool ExeModule();

        public Cthread GetJoeName() => Cthread.FindJobByName(jobName);

        /// <summary>Named outputs: data type name and value. Not saved with the module.</summary>
        public Dictionary<string, KeyValuePair<string, object>> OutPuts => outputs ?? (outputs = new Dictionary<string, KeyValuePair<string, object>>());

        public void AddOutPutParam(string name, string type, object value) => OutPuts[name] = new KeyValuePair<string, object>(type, value);
    }

    /// <summary>A job: its modules in order. Outputs are linked as "module name.output name".</summary>
    public class Cthread
    {
        static readonly Dictionary<string, Cthread> jobs = new Dictionary<string, Cthread>();
        public string jobName;
        public List<ToolBase> ToolList = new List<ToolBase>();

        public Cthread(string name)
        {
            jobName = name;
            jobs[name] = this;
        }

        public static Cthread FindJobByName(string name) => jobs[name];

        public string GetoneImage() => ToolList.SelectMany(t => t.OutPuts.Where(o => o.Value.Key == DataType.IMAGE.ToString()).Select(o => t.ModuleName + "." + o.Key)).FirstOrDefault();

        public object GeOutPutParamByName(string link, DataType type)
        {
            int dot = link.IndexOf('.');
            return ToolList.First(t => t.ModuleName == link.Substring(0, dot)).OutPuts[link.Substring(dot + 1)].Value;
        }
    }

    public static class Machine
    {
        public static Language language;

        public static string TranslationStr(string link) => link;
    }

    /// <summary>The platform's log: one line each to standard error.</summary>
    public static class Log
    {
        public static void SaveError(Exception ex) => Console.Error.WriteLine("[Error] " + ex.GetType().Name + ": " + ex.Message);

        public static void SaveLog(string item, string oldValue, string newValue) => Console.Error.WriteLine("[Log] " + item + ": " + oldValue + " -> " + newValue);
    }

    public class UI_Tool
    {
        public static readonly UI_Tool M_instance = new UI_Tool();
        public TreeView jobView = new TreeView();
    }

    /// <summary>The output pane: a line to standard output.</summary>
    public class UI_Out
    {
        public static readonly UI_Out M_instance = new UI_Out();

        public void Output(string text, Color color) => Console.WriteLine("[" + color.Name + "] " + text);

        public void OutputMsg(string text, Color color) => Output(text, color);
    }

    /// <summary>A line to standard output: a modal box would block an unattended run.</summary>
    public class UI_MessageBox
    {
        public static readonly UI_MessageBox Instance = new UI_MessageBox();

        public void MessageBoxShow(string text, TipType type) => Console.WriteLine("[" + type + "] " + text);
    }

    /// <summary>The platform's image acquisition step: outputs its picture as "图像".</summary>
    [Serializable]
    [DisplayName("采集图像")]
    public class ImageSource : ToolBase
    {
        [NonSerialized]
        readonly HImage image;

        public ImageSource(HImage image)
        {
            this.image = image;
            ExeModule();
        }

        public override bool ExeModule()
        {
            AddOutPutParam("图像", DataType.IMAGE.ToString(), image);
            return true;
        }
    }

    /// <summary>The platform's dialog frame: a title strip with the title and a close picture.</summary>
    public class UI_Base : Form
    {
        protected Label lbl_title = new Label { AutoSize = true, ForeColor = Color.White, Location = new Point(6, 5) };
        protected PictureBox pictureBox1 = new PictureBox { Size = new Size(20, 20) };
        public ToolBase ModuleObjBase;

        public UI_Base()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            pictureBox1.Paint += (s, e) =>
            {
                e.Graphics.DrawLine(Pens.White, 4, 4, 15, 15);
                e.Graphics.DrawLine(Pens.White, 15, 4, 4, 15);
            };
            pictureBox1.Click += (s, e) => Close();
            Controls.Add(lbl_title);
            Controls.Add(pictureBox1);
        }

        protected override void OnLoad(EventArgs e)
        {
            pictureBox1.Location = new Point(ClientSize.Width - 24, 3);
            base.OnLoad(e);
        }
    }
}
