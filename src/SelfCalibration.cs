/*
 * Removes lens distortion from a linked job image without a calibration plate, as a pipeline tool
 * with a settings form. The tool's link string names another job's image output. Getimage resolves
 * it, and ExeModule runs the chain: subpixel Canny edges, a split into line and circle pieces,
 * keeping only long pieces, estimating a division-model distortion from them, then rectifying and
 * cropping the image. The rectified image and a boolean run status are published through
 * AddOutPutParam. Status text goes to the form reached through UI_SelfCalibration.Instance, so
 * ExeModule stops early when no form exists. inlierThreshold and principalPointVar are the tuning
 * values that the form's accuracy presets write.
 */
using System;
using System.Drawing;

using System.ComponentModel;
using System.Xml.Serialization;

using Log = VisionCore.Log;

using Machine = VisionCore.Machine;
using CJob = VisionCore.Cthread;
using VisionCore;
using VisionCore.Component;
using System.Windows.Forms;


namespace ZenviNo
{
    [Serializable]
    [Category("模块列表")]
    [DisplayName("畸变标定")]
    public class SelfCalibration : ToolBase
    {
        /// <summary>
        /// The Halcon objects are left out of serialization, so a restored tool has no images until
        /// Getimage or ExeModule fetches and computes them again.
        /// </summary>
        [NonSerialized]
        private HalconDotNet.HImage inputImage;

        [NonSerialized]
        private HalconDotNet.HImage outputImage;

        /// <summary>
        /// Holds the edges from the last run; ExeModule disposes them before replacing them.
        /// </summary>
        [NonSerialized]
        private HalconDotNet.HXLDCont m_Edges;

        /// <summary>
        /// The link text naming the source job output; it is passed through Machine.TranslationStr
        /// before each lookup.
        /// </summary>
        internal string Linkstring = string.Empty;
        internal string SelectCalibration = "高精度";
        /// <summary>
        /// These defaults equal the 高精度 preset named by SelectCalibration; the form's combo box
        /// always sets the mode name and both values together.
        /// </summary>
        internal double inlierThreshold = 0.5;
        internal double principalPointVar = 1;
        /// <summary>
        /// Seeds the link from the job currently selected in the tool tree, shows it on the form
        /// and fetches the image. Any exception along this chain is only logged, so the tool is
        /// still created, possibly without an input.
        /// </summary>
        public SelfCalibration()
        {
            try
            {
                HalconDotNet.HRegion region = new HalconDotNet.HRegion();
                region.GenCircle(20, 20, 12);

                Linkstring = CJob.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
                UI_SelfCalibration.Instance.linkControls1.Text = Linkstring;
                Getimage();
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }

        }

        /// <summary>
        /// Resolves Linkstring to a job output and stores it as the input image. Any failure,
        /// including an output that is not an HImage, prints a red message and leaves inputImage
        /// unchanged.
        /// </summary>
        public void Getimage()
        {
            try
            {
                CJob job = GetJoeName();
                if (Linkstring != null)
                {
                    Linkstring = Machine.TranslationStr(Linkstring);
                }
                this.inputImage = (HalconDotNet.HImage)job.GeOutPutParamByName(Linkstring, UI_SelfCalibration.Instance.linkControls1.DataType);

                if (UI_SelfCalibration.Instance.Visible)
                {
                    // The preview is updated only while the form is open and the resolved job is
                    // the one selected in the tree, so images from other jobs do not replace it.
                    if (job.jobName == CJob.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                    {
                        UI_SelfCalibration.Instance.hWindow_Final1.HobjectToHimage(inputImage);
                    }
                }
            }
            catch
            {
                UI_Out.M_instance.Output("获取对象失败", Color.Red);
                return;
            }

        }

        public override bool ExeModule()
        {
            try
            {
                // Every later branch writes to the form's labels, so without a form the run
                // returns false before touching the image and publishes no status output.
                if (UI_SelfCalibration.Instance == null)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.OutputMsg("No instance, you need to reconfigure parameters", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                            break;
                    }


                    return false;
                }

                // Cleared first, so a failed fetch is not hidden by the previous run's image.
                inputImage = null;
                Getimage();

                // Because of the clear above, any fetch failure in Getimage leaves inputImage null
                // here; the run then reports no input and publishes status false.
                if (inputImage == null)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.Output("No image enter", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.Output("无图像输入", Color.Red);
                            break;
                    }

                    AddOutPutParam("模块运行状态", DataType.BOOL.ToString(), false);
                    return false;
                }


                // Canny uses smoothing 1 and hysteresis thresholds 20 and 40. The edges are split
                // into line and circle pieces, and only pieces with a length from 60 to 99999 are
                // kept, so short fragments do not feed the estimate.
                m_Edges?.Dispose();
                m_Edges = inputImage.EdgesSubPix("canny", 1, 20, 40);
                HalconDotNet.HXLDCont segments = m_Edges.SegmentContoursXld("lines_circles", 5, 4, 2);
                HalconDotNet.HXLDCont contours_split = segments.SelectShapeXld("contlength", "and", 60, 99999);
                HalconDotNet.HXLDCont contours_final;
                HalconDotNet.HRegion ROI;
                HalconDotNet.HTuple width;
                HalconDotNet.HTuple height;
                inputImage.GetImageSize(out width, out height);
                HalconDotNet.HCamPar CamParIn;


                // Estimates CamParIn from the kept contours using the image size, the preset's
                // inlierThreshold, a fixed random seed of 42 so the same image gives the same
                // result, the division model, and a variable distortion center with
                // principalPointVar. It returns the contours it used, and they are disposed below.
                // If the estimate fails, the exception goes to the catch at the end.
                contours_final = contours_split.RadialDistortionSelfCalibration((int)width, (int)height, inlierThreshold, 42, "division", "variable", principalPointVar,
                        out CamParIn);






                ROI = inputImage.GetDomain();
                // This is the same camera with distortion coefficient 0. Mapping from CamParIn
                // to it removes the estimated distortion.
                HalconDotNet.HCamPar CamParOut = CamParIn.ChangeRadialDistortionCamPar("fixed", 0);

                outputImage?.Dispose();
                // The whole image domain is rectified, and CropDomain then trims the result to the
                // domain it ends up with.
                outputImage = inputImage.ChangeRadialDistortionImage(ROI, CamParIn, CamParOut).CropDomain();
                // Only the intermediates are released here; m_Edges and outputImage stay alive as
                // fields until the next run replaces them.
                segments.Dispose();
                contours_split.Dispose();
                contours_final.Dispose();
                ROI.Dispose();

                if (outputImage != null && outputImage.IsInitialized())
                {
                    // The preview and the published output each receive a separate HImage built
                    // from outputImage, not the field itself, which the next run disposes at its
                    // start.
                    if (UI_SelfCalibration.Instance.Visible)
                    {
                        UI_SelfCalibration.Instance.hWindow_Final1.HobjectToHimage(new HalconDotNet.HImage(outputImage));
                    }

                    //需要复制一个新图

                    AddOutPutParam("图像", DataType.IMAGE.ToString(), new HalconDotNet.HImage(outputImage));



                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_SelfCalibration.Instance.label6.Text = "Success";
                            break;
                        case Language.Chinese:
                            UI_SelfCalibration.Instance.label6.Text = "标定完成";
                            break;
                    }

                }
                else
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_SelfCalibration.Instance.label6.Text = "No Image";
                            break;
                        case Language.Chinese:
                            UI_SelfCalibration.Instance.label6.Text = "无图像";
                            break;
                    }

                    AddOutPutParam("模块运行状态", DataType.BOOL.ToString(), false);
                    return false;
                }


                AddOutPutParam("模块运行状态", DataType.BOOL.ToString(), true);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the run, including one from the Halcon calls, publishes status
                // false and labels the tool as unsupported. A language other than the two cases
                // leaves the label unchanged.
                AddOutPutParam("模块运行状态", DataType.BOOL.ToString(), false);
                switch (Machine.language)
                {
                    case Language.English:
                        UI_SelfCalibration.Instance.label6.Text = "Do not support";
                        break;
                    case Language.Chinese:
                        UI_SelfCalibration.Instance.label6.Text = "不支持标定";
                        break;
                }
                UI_Out.M_instance.Output("不支持标定", Color.Red);
                Log.SaveError(ex);
                return false;
            }


        }
    }
}
