using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers.Parameter.Base;





namespace Elvadex.MeasurementModules
{
   /// <summary>
   /// This class encapsulates the measurement info data used to parametrise a measurement run.
   /// </summary>
   [Serializable]
   public class MeasurementInfo : List<MeasurementInfoCategoryData>
   {
      /// <summary>
      /// Category names used by GetCategoryData, GetIndexOf and RemoveCategory; lookups compare
      /// with ==, so they are exact and case-sensitive.
      /// </summary>
      public const string ORDER_CATEGORY = "Order";
      public const string DEVICE_CATEGORY = "Device";
      public const string AUXEQUIPMENT_CATEGORY = "Aux. Equipment";
      public const string CONDITIONS_CATEGORY = "Conditions";
      public const string SOFTWARE_CATEGORY = "Software"; 

      /// <summary>
      /// Name of build 
      /// </summary>
      public const string SOFTWARE_BUILD_KEY = "Build";
      /// <summary>
      /// Parameter names searched across all categories; matching is exact, so a key must equal the
      /// parameter's Name character for character.
      /// </summary>
      public const string ART_KEY = "Art (LE-dB)";
      public const string DEVICE_KEY = "Device";
      public const string MAXPOWER_KEY = "Max Power";
      public const string JIG_KEY = "Jig";
      public const string ORDERNO_KEY = "Order No";
      public const string REPORTNO_KEY = "Report No";
      public const string REMARK_KEY = "Remark";
      public const string DESCRIPTION_KEY = "Description";
      public const string CUSTOMER_ADDRESS_KEY = "Customer Address";
      public const string SERIALNO_KEY = "Serial No";
      public const string DEVICEMODEL_KEY = "Model/Type";
      public const string TEMPLATE_KEY = "Template";
      public const string CHARACTERISTIC_KEY = "Characteristic";
      public const string DATE_KEY = "Date";
      public const string ENGINEER_KEY = "Engineer";
      public const string STANDARD_KEY = "Standard";
      public const string TEST_DISTANCE_KEY = "Test Distance";
      public const string SITE_KEY = "Site";
      public const string SITE_TEMPERATURE_KEY = "Site Temperature";
      public const string SITE_HUMIDITY_KEY = "Site Humidity";
      public const string CONTROL_TEMPERATURE_KEY = "Control Temperature";
      public const string CONTROL_HUMIDITY_KEY = "Control Humidity";
      public const string TEMCELL_KEY = "TEM Cell";
      public const string HELMHOLTZCOIL_KEY = "Helmholtz Coil";
      public const string CALKIT_KEY = "Cal Kit";
      public const string UNCERTAINTY_REFERENCE_KEY = "Uncertainty Reference";
      public const string AUXILIARY_ANTENNA_KEY = "Auxiliary Antenna";

      /// <summary>
      /// Not serialized, so every deserialized instance starts with the flag false and may report
      /// one missing parameter again.
      /// </summary>
      [NonSerialized]
      private bool _isVersionMismatch = false;



      /// <summary>
      /// Creates an instance.
      /// </summary>
      public MeasurementInfo()
      {
      }


      /// <summary>
      /// Returns the measurement properties as a KeyValuePairList instance.
      /// </summary>
      /// <returns></returns>
      public KeyValuePairList<string, string> ToKeyValuePairList()
      {
         // Flattens every category in list order; a name present in two categories appears twice,
         // once per parameter.
         KeyValuePairList<string, string> retVal = new KeyValuePairList<string, string> ();
         foreach (MeasurementInfoCategoryData categoryData in this)
            foreach (IDeviceParameter parameter in (categoryData as MeasurementInfoCategoryData))
            {
               retVal.Add(parameter.Name, parameter.ValueAsString);
            }

         return retVal;
      }



      /// <summary>
      /// Returns whether current config data were saved with older measurement info version.
      /// </summary>
      public bool IsVersionMismatch { get { return _isVersionMismatch; } private set { _isVersionMismatch = value; } }

      /// <summary>
      /// Sets the value for the parameter with the specified name.
      /// </summary>
      /// <param name="parameterName"></param>
      /// <param name="value"></param>
      public void SetParameterValue(string parameterName, string value)
      {
         // The first matching parameter in category order wins; the search stops there, so later
         // duplicates keep their old values.
         foreach (MeasurementInfoCategoryData category in this)
         {
            foreach (IDeviceParameter parameter in (category as MeasurementInfoCategoryData))
            {
               if (parameter.Name == parameterName)
               {
                  parameter.ValueAsString = value;
                  return;
               }
            }
         }

         // Only the first missing name is reported per instance; after that the flag stays true
         // and later misses pass silently.
         if (!_isVersionMismatch)
         {
            RaiseValueMissingException(parameterName);
            _isVersionMismatch = true;
         }
      }


      /// <summary>
      /// Gets the value of the parameter with the specified parameter name.
      /// </summary>
      /// <param name="parameterName"></param>
      /// <returns></returns>
      public string GetParameterValue(string parameterName)
      {
         // Searches categories in order and returns the first match, so duplicate names across
         // categories resolve to the earliest one.
         foreach (MeasurementInfoCategoryData category in this)
         {
            foreach (IDeviceParameter parameter in (category as MeasurementInfoCategoryData))
            {
               if (parameter.Name == parameterName)
               {
                  return parameter.ValueAsString;
               }
            }
         }

         // A missing name gives null here, whereas MeasurementInfoCategoryData.GetParameterValue
         // throws instead.
         return null;
      }



      /// <summary>
      /// Called when a parameter value is missing.
      /// </summary>
      /// <param name="parameterName"></param>
      public static void RaiseValueMissingException(string parameterName)
      {
      }


      /// <summary>
      /// Gets the category data for the specified name from the internal list. The methods throws
      /// an ArgumentException if a category with the specified name does not exist.
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public MeasurementInfoCategoryData GetCategoryData(string name)
      {
         // Returns the first category with this name; duplicates after it are unreachable through
         // this method.
         foreach (MeasurementInfoCategoryData category in this as MeasurementInfo)
            if (category.Name == name) 
               return category as MeasurementInfoCategoryData;

         // Callers such as UpdateEngineerAndDate rely on this throwing when the category is
         // absent.
         throw new ArgumentException ("Category with name " + name + " not found.");
      }


      /// <summary>
      /// Removes the category data with the specified name from the list
      /// </summary>
      /// <param name="name"></param>
      public void RemoveCategory(string name)
      {
         // The match is kept and removed after the loop, since removing inside the foreach would
         // invalidate the enumerator.
         MeasurementInfoCategoryData categoryToRemove = null;
         foreach (MeasurementInfoCategoryData category in this as MeasurementInfo)
            if (category.Name == name)
            {
               categoryToRemove = category as MeasurementInfoCategoryData;
               break;
            }

         // An unknown name leaves the list unchanged and does not throw.
         if (categoryToRemove != null)
            Remove(categoryToRemove);
      }


      /// <summary>
      /// Returns the index the specified, or -1 of a category with the specified name does
      /// not exist.
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public int GetIndexOf(string name)
      {
         // Counts position by enumeration order, which matches the list index; for example, the
         // third category gives 2.
         int idx = 0;

         foreach (MeasurementInfoCategoryData category in this as MeasurementInfo)
         {
            if (category.Name == name)
               return idx;

            idx++;
         }
         return -1;
      }

      /// <summary>
      /// Updates the engineer name and the date, overriding previously set values.
      /// </summary>
      public void UpdateEngineerAndDate()
      {
          // Throws ArgumentException if the Conditions category is absent, before either value is
          // changed.
          MeasurementInfoCategoryData Conditions = (MeasurementInfoCategoryData)GetCategoryData(CONDITIONS_CATEGORY);
          // A failure to read the user name must not stop the date from being updated, so it is
          // logged and the engineer is blanked.
          try
          {
              // Add current Windows user name to Measurement Info
              Conditions.SetParameterValue(MeasurementInfo.ENGINEER_KEY, dotNETUtils.SystemTools.GetUserDisplayName());
          }
          catch (Exception exp)
          {
              // Set Engineer keyword to blank, display appropriate message 
              Log.Error("Unable to set user name.", exp);
              // Overwrites any previous engineer so an old name is not left attached to a new run.
              Conditions.SetParameterValue(MeasurementInfo.ENGINEER_KEY, "");
          }
          // Update date info to Measurement Info
          Conditions.SetParameterValue(MeasurementInfo.DATE_KEY, Format.FormatDate(DateTime.Now));
      }

   }



}
