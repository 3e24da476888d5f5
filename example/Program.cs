// The platform's part, and no more: a job with an image source module holding the picture named
// on the command line, selected in the job tree, then the dialog and the module as the platform
// creates them. Usage: example.exe picture [en]
using System.Windows.Forms;
using HalconDotNet;
using VisionCore;
using ZenviNo;

static class Program
{
    static void Main(string[] args)
    {
        if (args.Length > 1 && args[1] == "en") Machine.language = Language.English;
        var job = new Cthread("流程1");
        job.ToolList.Add(new ImageSource(new HImage(args[0])));
        UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add(job.jobName);
        var dialog = new UI_SelfCalibration();
        var module = new SelfCalibration();
        dialog.ModuleObjBase = module;
        job.ToolList.Add(module);
        Application.Run(dialog);
    }
}
