using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules
{
   /// <summary>
   /// A named group of parameters; names are compared exactly and the first match wins.
   /// </summary>
   [Serializable]
   public class MeasurementInfoCategoryData : List<IDeviceParameter>
   {

      #region Fields

      /// <summary>
      /// Set only by the constructor, since the setter is private.
      /// </summary>
      private string _name;
      /// <summary>
      /// Not serialized, so the one-time missing-parameter report starts again after
      /// deserialization.
      /// </summary>
      [NonSerialized]
      private bool _isVersionMismatch = false;
      #endregion


      #region Constructors

      public MeasurementInfoCategoryData(string name)
      {
         Name = name;
      }

      #endregion


      #region Properties

      public string Name { get { return _name; } private set { _name = value; } }

      /// <summary>
      /// Returns whether current config data were saved with older measurement info version.
      /// </summary>
      public bool IsVersionMismatch { get { return _isVersionMismatch; } private set { _isVersionMismatch = value; } }




      #endregion


      #region Methods


      /// <summary>
      /// Returns the index the specified, or -1 of a parameter with the specified name does
      /// not exist.
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public int GetIndexOf(string name)
      {
         // Index of the first parameter with this name; for example, the second parameter gives 1.
         int idx = 0;

         foreach (IDeviceParameter parameter in this as MeasurementInfoCategoryData)
         {
            if (parameter.Name == name)
               return idx;

            idx++;
         }
         return -1;
      }


      /// <summary>
      /// Returns the parameter with the specified name. Can return null.
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public IDeviceParameter GetParameter(string name)
      {
         int idx = GetIndexOf(name);
         // Null rather than an exception when the name is absent.
         if (idx > -1) return this[idx];
         return null;
      }


      /// <summary>
      /// Returns the category data as a KeyValuePairList instance.
      /// </summary>
      /// <returns></returns>
      public KeyValuePairList<string, string> ToKeyValuePairList()
      {
         // Keeps list order and repeats duplicate names.
         KeyValuePairList<string, string> retVal = new KeyValuePairList<string, string> ();
         foreach (IDeviceParameter parameter in this)
         {
            retVal.Add(parameter.Name, parameter.ValueAsString);
         }

         return retVal;
      }


      /// <summary>
      /// Sets the value for the parameter with the specified name.
      /// </summary>
      /// <param name="parameterName"></param>
      /// <param name="value"></param>
      public void SetParameterValue(string parameterName, string value)
      {
         // Only the first matching parameter is changed; duplicates are left as they were.
         foreach (IDeviceParameter parameter in this)
         {
            if (parameter.Name == parameterName)
            {
               parameter.ValueAsString = value;
               return;
            }
         }
         // Only the first missing name is reported per instance; later misses on this category are
         // ignored.
         if (!IsVersionMismatch)
         {
            MeasurementInfo.RaiseValueMissingException(parameterName);
            IsVersionMismatch = true;
         }
      }

      /// <summary>
      /// Gets the value of the parameter with the specified parameter name.
      /// </summary>
      public string GetParameterValue(string parameterName)
      {
         foreach (IDeviceParameter parameter in this)
         {
            if (parameter.Name == parameterName)
            {
               return parameter.ValueAsString;
            }
         }

         // Unlike MeasurementInfo.GetParameterValue, which returns null, this throws for an
         // unknown name.
         throw new ArgumentException ("Parameter with name " + parameterName + " not found.");
      }


      /// <summary>
      /// Removes the parameter with the specified name.
      /// </summary>
      /// <param name="parameterName"></param>
      public void RemoveParameter(string parameterName)
      {
         // Iterates over a copy so Remove does not modify the collection being enumerated; only
         // the first match is removed.
         foreach (IDeviceParameter parameter in new List<IDeviceParameter> (this as MeasurementInfoCategoryData))
         {
            if (parameter.Name == parameterName)
            {
               Remove(parameter);
               return;
            }
         }
      }
      #endregion
   }

}
