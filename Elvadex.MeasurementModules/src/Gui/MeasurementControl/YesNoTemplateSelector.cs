/*
 * Picks one of two data templates for each item by reading, through reflection, the public
 * property named by PropertyName. True gives YesTemplate, false gives NoTemplate, and any other
 * case falls back to the base selector.
 */
using System.IO;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
 public class YesNoTemplateSelector : DataTemplateSelector
 {
  #region fields

  private string        FPropertyName;
  private DataTemplate  FYesTemplate;
  private DataTemplate  FNoTemplate;

  #endregion fields



  #region construction

  public YesNoTemplateSelector() {}

  #endregion construction



  #region public properties

  public string PropertyName
  {
   get { return FPropertyName; }
   set { FPropertyName = value; }
  }

  public DataTemplate YesTemplate
  {
   get { return FYesTemplate; }
   set { FYesTemplate = value; }
  }

  public DataTemplate NoTemplate
  {
   get { return FNoTemplate; }
   set { FNoTemplate = value; }
  }

  #endregion public properties



  #region overrides

  public override DataTemplate SelectTemplate(object item, DependencyObject container)
  {
   // Checked before the item, so a missing PropertyName throws even for a null item.
   if (PropertyName == null) throw new InvalidDataException("Property name must be set.");

   if (item != null)
   {
    PropertyInfo pInfo = item.GetType().GetProperty(PropertyName);
    if (pInfo != null)
    {
     // Only a plain bool qualifies; a bool? or any other type falls through. Example: with
     // PropertyName "IsDone", an item whose IsDone is true gets YesTemplate, or null if
     // YesTemplate was never set.
     if ((pInfo != null) && (pInfo.PropertyType == typeof(bool)))
     {
      bool val = (bool)pInfo.GetValue(item);

      return val ? YesTemplate : NoTemplate;
     }
    }
   }

   return base.SelectTemplate(item, container);
  }

  #endregion overrides
 }
}
