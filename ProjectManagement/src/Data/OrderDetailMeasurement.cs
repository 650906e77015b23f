/*
 * Keeps a serializable snapshot of a measurement module tied to an order detail: its type name,
 * file path, a copy of its parameters, its remark and its result count. Assigning a module,
 * directly or through the constructor, runs Update, so the stored fields follow the last module
 * set. OpenMeasurement loads the stored file into a session, or activates it if it is already
 * loaded, and then reattaches the loaded module. A static helper writes order detail metadata into
 * a module's "Order" and "Device" info categories and into its device under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Input;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Gui;
using Elvadex.MeasurementModules;
using Elvadex.ProjectManagement.Reports;

namespace Elvadex.ProjectManagement.Data
{
    [DataContract]
    public class OrderDetailMeasurement
    {
        /// <summary>
        /// Not a DataMember, so after deserialization this is null until OpenMeasurement or the
        /// Module setter supplies a module.
        /// </summary>
        private MeasurementModule _module;
        [DataMember]
        public bool IsFinished { get; set; }
        [DataMember]
        public string MeasurementType { get; set; }
        [DataMember]
        public Dictionary<string, string> Parameters { get; private set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string Remarks { get; set; }
        [DataMember]
        public string File { get; set; }
        [DataMember]
        public int ResultsCount { get; private set; }
        
        /// <summary>
        /// Checks the stored path on disk each time it is read.
        /// </summary>
        public bool FileExists
        {
            get { return System.IO.File.Exists(File); }
        }

        public MeasurementModule Module
        {
            get
            {
                return _module;
            }
            // Any assignment runs Update, but a null module leaves the previous snapshot as it
            // was.
            set
            {
                _module = value;
                Update();
            }
        }
        
        public static void UpdateMeasurementInfo(MeasurementModule module, OrderDetail detailMetadata)
        {
            MeasurementInfo measurementInfo = module.MeasurementInfo;

            MeasurementInfoCategoryData orderInfo =
                measurementInfo.GetCategoryData("Order");
            orderInfo.SetParameterValue("Order No", detailMetadata.GetOrderDetailIdAndBestellnummerKunde());
            orderInfo.SetParameterValue("Report No", detailMetadata.Zertifikat);
            
            // An explicit cast, so a parameter of another type throws InvalidCastException. A
            // missing parameter yields null and is skipped.
            Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter deviceArt =
                (Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter)orderInfo.GetParameter("Art (LE-dB)");
            if (deviceArt != null)
            {
                deviceArt.ValueAsString = detailMetadata.Art;
                // Locked after its value is written, so it keeps the order detail's Art.
                deviceArt.IsLocked = true;
            }


            orderInfo.SetParameterValue("Customer Address", detailMetadata.Endkunde);

            // These three module names take Art as the device model and leave "SN" untouched.
            // Every other module takes Subject and, when a device under test exists, gets
            // SerienNummer written to its "SN" parameter.
            if (module.Name == "Experimental Measurement" || module.Name == "Cable Loss Measurement" || module.Name == "VSWR Measurement")
            {
                module.SetDeviceUnderTestModel(detailMetadata.Art );
            }
            else
            {
                module.SetDeviceUnderTestModel(detailMetadata.Subject );

                var device = module.DeviceUnderTest;

                if (device != null)
                    {
                        Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter deviceSN =
                (Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter)device.GetParameter("SN");
                        if (deviceSN != null)
                        {
                            deviceSN.ValueAsString = detailMetadata.SerienNummer;
                        }
                    }
            
            }

            MeasurementInfoCategoryData deviceData =
                measurementInfo.GetCategoryData("Device");
            deviceData.SetParameterValue("Model/Type", detailMetadata.Subject);
            deviceData.SetParameterValue("Serial No", detailMetadata.SerienNummer);
        }

        /// <summary>
        /// Leaves Parameters null.
        /// </summary>
        protected OrderDetailMeasurement()
        {
        }

        public OrderDetailMeasurement(MeasurementModule module)
        {
            Parameters = new Dictionary<string, string>();
            Module = module;
        }

        public void Update()
        {
            if (Module == null)
            {
                return;
            }

            MeasurementType = Module.Name;
            File = Module.File;
            Dictionary<string, string> moduleParameters = Module.GetParameters();
            // Entries are copied into a new dictionary, so the snapshot does not share the
            // instance returned by GetParameters.
            Parameters = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> parameter in moduleParameters)
                Parameters.Add(parameter.Key, parameter.Value);

            // A direct cast: a non-string value throws, while null is stored as null.
            Remarks = (string)Module.MeasurementInfo.GetParameterValue("Remark");
            MeasurementModuleReportHandler reportHandler = new MeasurementModuleReportHandler(null, Module);
            // The handler is built with a null first argument and is used only to count results.
            ResultsCount = reportHandler.GetResultsCount();
        }
        
        public void OpenMeasurement(Elvadex.Session session)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (!session.IsLoaded(File))
                {
                    MeasurementModule module = Elvadex.Session.LoadMeasurement(File, session);
                    session.AddMeasurementToSession(module);
                    // Assigning the module runs Update, which refreshes the stored fields from the
                    // freshly loaded file.
                    Module = module;
                }
                else
                    session.MainWindow.SetActiveMeasurement(File);

                GuiUtils.ShowWindow(session.MainWindow);
            }
            catch (Exception exception)
            {
                ApplicationMessageHandler.ShowError(exception);
            }
            finally
            {
                // Runs in finally, so the wait cursor is cleared even after an error has been
                // shown.
                Mouse.OverrideCursor = null;
            }
        }
        
        /// <summary>
        /// Joins the values in dictionary order with ", " after stripping spaces. For example, "10
        /// MHz" and "5 dB" give "10MHz, 5dB". A null value adds nothing but keeps its separator,
        /// and an empty dictionary gives "".
        /// </summary>
        public string GetMeasurementParametersString()
        {
            var builder = new System.Text.StringBuilder();
            int idx = 0;
            foreach (var item in Parameters)
            {
                idx++;
                builder.Append(item.Value == null ? "" : item.Value.Replace(" ", ""));

                if (idx != Parameters.Count)
                    builder.Append(", ");
            }
            return builder.ToString();
        }

    }
}
