/*
 * Window that displays one image; ImageSource reads and writes the Source of the ImageControl
 * element directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
 public partial class PictureViewWindow : Window
 {
  #region construction

  public PictureViewWindow()
  {
   InitializeComponent();
  }

  #endregion construction



  #region public properties

  public ImageSource ImageSource
  {
   set { ImageControl.Source = value; }
   get { return ImageControl.Source; }
  }

  #endregion public properties
 }
}
