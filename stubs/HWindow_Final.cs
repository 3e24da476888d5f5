// Stand-in for the HALCON window control ChoiceTech.Halcon.Control.HWindow_Final: shows an HImage
// in grey, scaled to fit. The other properties are the designer's and change nothing here.
using System.Windows.Forms;
using HalconDotNet;

namespace ChoiceTech.Halcon.Control
{
    public enum IsVision { Null }

    public class HWindow_Final : UserControl
    {
        public HWindow_Final()
        {
            BackgroundImageLayout = ImageLayout.Zoom;
        }

        public IsVision ControlVision { get; set; }
        public string DefaultText { get; set; }
        public bool DrawModel { get; set; }
        public bool EditModel { get; set; }
        public HImage h_Image { get; set; }
        public HImage Image { get; set; }
        public string TextStr { get; set; }
        public bool TimerEnder { get; set; }

        public void HobjectToHimage(HImage image)
        {
            h_Image = image;
            BackgroundImage = image.ToBitmap();
        }
    }
}
