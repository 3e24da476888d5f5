/*
 * Drives the distortion self-calibration module and its dialog through the stubs, joined as the
 * platform joins them, and checks links, preview, precision modes, runs, failures and save and
 * load. The constructor sends standard output (output pane and message boxes) and standard error
 * (log) into string writers that the asserts search, and Dispose puts them back and resets the
 * language. The tests share static state: the job registry keyed by name, the one job tree,
 * Machine.language and the Console writers, so the assembly turns off parallel runs. A job must be
 * selected before a module is created, because a module takes its job from the tree's selected
 * node when it is constructed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using HalconDotNet;
using VisionCore;
using VisionCore.Component;
using Xunit;
using ZenviNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job the module offers, as the platform (example/) joins it: a job selected in the job tree
/// with an image source module, the dialog and the module, the dialog shown.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// The test picture is read from the test binaries' folder, so rects.png has to be copied
    /// there.
    /// </summary>
    static readonly string Picture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rects.png");
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;
    readonly StringWriter output = new StringWriter(), log = new StringWriter();
    Cthread job;
    UI_SelfCalibration dialog;
    SelfCalibration module;

    public JobTests()
    {
        Console.SetOut(output);
        Console.SetError(log);
    }

    /// <summary>
    /// Machine.language is static, so a test that switches to English would otherwise leave later
    /// tests in English.
    /// </summary>
    public void Dispose()
    {
        dialog?.Dispose();
        Machine.language = Language.Chinese;
        Console.SetOut(stdout);
        Console.SetError(stderr);
    }

    /// <summary>
    /// The Cthread constructor overwrites the registry entry of the same name, so each call
    /// replaces the previous test's job. Clearing the tree leaves this job's node as the only node,
    /// and it is the selected one. With a null picture the job has no image source module.
    /// </summary>
    void Select(string picture)
    {
        job = new Cthread("流程1");
        if (picture != null) job.ToolList.Add(new ImageSource(new HImage(picture)));
        TreeView tree = UI_Tool.M_instance.jobView;
        tree.Nodes.Clear();
        tree.SelectedNode = tree.Nodes.Add(job.jobName);
    }

    /// <summary>
    /// The steps follow the platform's order: select the job, then create the dialog and the
    /// module, then show the dialog. A stored mode is set on the module before the dialog is given
    /// the module.
    /// </summary>
    void Open(string picture = null, string storedMode = null)
    {
        Select(picture ?? Picture);
        dialog = new UI_SelfCalibration();
        module = new SelfCalibration();
        if (storedMode != null) module.SelectCalibration = storedMode;
        dialog.ModuleObjBase = module;
        job.ToolList.Add(module);
        dialog.Show();
    }

    /// <summary>
    /// The search goes through nested controls; indexing [0] throws when no control has that name.
    /// </summary>
    T Find<T>(string name) where T : Control => (T)dialog.Controls.Find(name, true)[0];

    /// <summary>
    /// Reads an output of the module named "畸变标定" from the test's current job; it throws when that
    /// module or output is absent.
    /// </summary>
    object Out(string name) => job.GeOutPutParamByName("畸变标定." + name, DataType.IMAGE);

    HImage Source => (HImage)job.GeOutPutParamByName("采集图像.图像", DataType.IMAGE);

    /// <summary>
    /// The HWindow_Final stub draws its image as BackgroundImage, so this is the bitmap the preview
    /// actually shows.
    /// </summary>
    Bitmap Preview => (Bitmap)dialog.hWindow_Final1.BackgroundImage;

    /// <summary>How far, in rows, the topmost line in the middle of the picture bends.</summary>
    static int Bend(Bitmap picture)
    {
        // The columns run from 30% to 70% of the width. For a 640-pixel picture that is Range(192,
        // 256), columns 192 to 447. Each column gives the first row from the top whose red value
        // is below 128, and First throws if a column has no dark pixel. A straight horizontal line
        // gives 0.
        var rows = Enumerable.Range(picture.Width * 3 / 10, picture.Width * 4 / 10)
            .Select(x => Enumerable.Range(0, picture.Height).First(y => picture.GetPixel(x, y).R < 128)).ToList();
        return rows.Max() - rows.Min();
    }

    [Fact]
    public void Job1_AddModule_LinksFirstImageOfSelectedJobAndPreviewsIt()
    {
        Open();
        Assert.Equal("采集图像.图像", module.Linkstring);
        Assert.Equal("采集图像.图像", dialog.linkControls1.Text);
        Assert.Same(Source, dialog.hWindow_Final1.h_Image);
    }

    [Fact]
    public void Job1_NoJobSelected_OnlyLogsAndStillCreatesModule()
    {
        // With no selected node the module's job name is null, and FindJobByName(null) throws from
        // the dictionary lookup. The test expects construction to survive this, log an error and
        // keep an empty link.
        Select(null);
        UI_Tool.M_instance.jobView.SelectedNode = null;
        var created = new SelfCalibration();
        Assert.Equal(string.Empty, created.Linkstring);
        Assert.Contains("[Error]", log.ToString());
    }

    [Fact]
    public void Job2_OpenDialog_SelectsStoredModeAndShowsLink()
    {
        Open(storedMode: "超高精度");
        Assert.Equal(2, Find<Controls.CComboBox>("cComboBox1").SelectedIndex);
        Assert.Equal(0.05, module.inlierThreshold);
        Assert.Equal("采集图像.图像", dialog.linkControls1.Text);
        Assert.Same(Source, dialog.hWindow_Final1.h_Image);
    }

    [Fact]
    public void Job2_OpenDialog_InEnglish()
    {
        // Set before Open so the dialog builds its texts in English.
        Machine.language = Language.English;
        Open(storedMode: "低精度");
        Assert.Equal(new[] { "Low Precision", "High Precision", "More High Precision" }, Find<Controls.CComboBox>("cComboBox1").Items);
        Assert.Equal("Low Precision", Find<Controls.CComboBox>("cComboBox1").TextStr);
        Assert.Equal(new[] { "Image Source", "Accuracy:", "Run", "Cancel" }, new Control[] { dialog.label29, Find<Label>("label2"), Find<Button>("button3"), Find<Button>("button4") }.Select(c => c.Text));
    }

    [Fact]
    public void Job3_PickImageSource_RereadsAndPreviews()
    {
        Open();
        // The module runs once first so that its own "图像" output exists before the link points at
        // it.
        module.ExeModule();
        dialog.linkControls1.SelectLink("畸变标定.图像");
        Assert.Equal("畸变标定.图像", module.Linkstring);
        Assert.Same(Out("图像"), dialog.hWindow_Final1.h_Image);
    }

    [Fact]
    public void Job3_LinkToNonImage_FailsAndKeepsPreview()
    {
        Open();
        module.ExeModule();
        HImage shown = dialog.hWindow_Final1.h_Image;
        // This links to the module's bool status, which is not an image.
        dialog.linkControls1.SelectLink("畸变标定.模块运行状态");
        Assert.Contains("[Red] 获取对象失败", output.ToString());
        Assert.Same(shown, dialog.hWindow_Final1.h_Image);
    }

    [Fact]
    public void Job4_PickPrecisionMode_SetsParametersLogsAndReruns()
    {
        Open();
        // Each tuple is (index, mode name, inlier threshold, principal point variance). The start
        // is 高精度, at index 1. The order 0, 2, 1 changes the index at every step, because the combo
        // box raises SelectedIndexChanged only on a change.
        var modes = new[] { (0, "低精度", 1.0, 10.0), (2, "超高精度", 0.05, 0.0), (1, "高精度", 0.5, 1.0) };
        string previous = "高精度";
        object status = null;
        foreach (var (index, name, threshold, variance) in modes)
        {
            Find<Controls.CComboBox>("cComboBox1").SelectedIndex = index;
            Assert.Equal((name, threshold, variance), (module.SelectCalibration, module.inlierThreshold, module.principalPointVar));
            Assert.Contains("畸变标定-精度模式: " + previous + " -> " + name, log.ToString());
            // Each run stores the status anew.
            Assert.NotSame(status, status = Out("模块运行状态"));
            previous = name;
        }
    }

    [Fact]
    public void Job5_Run_StraightensLinesAndRunningAgainLeavesThemStraight()
    {
        Open();
        // The picture's top line bends by more than 4 rows before the run and by at most 1 after
        // it.
        Assert.True(Bend(Preview) > 4);
        Find<Button>("button3").PerformClick();
        Assert.Equal("标定完成", dialog.label6.Text);
        Assert.Equal(true, Out("模块运行状态"));
        Assert.IsType<HImage>(Out("图像"));
        Assert.True(Bend(Preview) <= 1);
        // Running again on the module's own corrected output must not bend the lines back.
        dialog.linkControls1.SelectLink("畸变标定.图像");
        Assert.True(module.ExeModule());
        Assert.True(Bend(Preview) <= 1);
    }

    [Fact]
    public void Job5_NoDialogInstance_InEnglish()
    {
        Open();
        // Clearing the private static instance makes the module run as though no dialog existed.
        // It is put back at the end so that Dispose and later use see the dialog.
        FieldInfo instance = typeof(UI_SelfCalibration).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        instance.SetValue(null, null);
        Machine.language = Language.English;
        Assert.False(module.ExeModule());
        Assert.Contains("No instance, you need to reconfigure parameters", output.ToString());
        instance.SetValue(null, dialog);
    }

    [Fact]
    public void Job5_NoInputImageAfterGoodRun_FailsWithFalseStatus()
    {
        Open();
        Assert.True(module.ExeModule());
        dialog.linkControls1.SelectLink("畸变标定.模块运行状态");
        // The earlier run's image and status must not pass for this one.
        Assert.False(module.ExeModule());
        Assert.Contains("[Red] 无图像输入", output.ToString());
        Assert.Equal(false, Out("模块运行状态"));
    }

    [Fact]
    public void Job5_NoStraightEdges_NotSupported()
    {
        // A plain grey 64×48 picture has no edges, so the stub's self-calibration gets fewer than
        // 3 contours and throws HOperatorException. The test expects the module to log that
        // exception and report that it cannot calibrate.
        string plain = Path.Combine(Path.GetTempPath(), "plain.png");
        using (var bitmap = new Bitmap(64, 48))
        {
            using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.Gray);
            bitmap.Save(plain);
        }
        Open(plain);
        Assert.False(module.ExeModule());
        Assert.Equal("不支持标定", dialog.label6.Text);
        Assert.Equal(false, Out("模块运行状态"));
        Assert.Contains("[Red] 不支持标定", output.ToString());
        Assert.Contains("[Error] HOperatorException", log.ToString());
    }

    [Fact]
    public void Job6_Cancel_ClosesDialog()
    {
        Open();
        Find<Button>("button4").PerformClick();
        Assert.False(dialog.Visible);
    }

    [Fact]
    public void Job7_SaveAndLoad_KeepsSettingsAndRunsAgain()
    {
        Open();
        Find<Controls.CComboBox>("cComboBox1").SelectedIndex = 0;
        // Outputs are NonSerialized, so the loaded module starts with none. The job name field is
        // serialized, so the loaded module still finds "流程1".
        var formatter = new BinaryFormatter();
        var stream = new MemoryStream();
        formatter.Serialize(stream, module);
        stream.Position = 0;
        var loaded = (SelfCalibration)formatter.Deserialize(stream);
        Assert.Equal(("采集图像.图像", "低精度", 1.0, 10.0), (loaded.Linkstring, loaded.SelectCalibration, loaded.inlierThreshold, loaded.principalPointVar));
        // Index 1 holds the original module, just after the image source. Out looks the module up
        // by name with First, so the copy has to replace the original for its outputs to be read.
        job.ToolList[1] = loaded;
        Assert.True(loaded.ExeModule());
        Assert.Equal(true, Out("模块运行状态"));
    }
}
