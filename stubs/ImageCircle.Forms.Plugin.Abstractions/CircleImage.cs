// Stand-in for the Xam.Plugins.Forms.ImageCircle package (not served here): the XAML names this
// assembly and the CircleImage type; on a phone its renderer clips the image to a circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
