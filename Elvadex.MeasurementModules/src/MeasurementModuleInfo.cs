/*
 * Copies a module's name, build, description, runtime type and license wrapper once at
 * construction, so later reads don't touch the module; Licensed condenses the wrapper into one
 * status string.
 */
using System;

namespace Elvadex.MeasurementModules
{
    public class MeasurementModuleInfo
    {
        public MeasurementModuleInfo(MeasurementModule module)
        {
            name = module.Name;
            build = module.ModuleBuild;
            description = module.Description;
            moduleClassType = module.GetType();
            moduleLicense = module.License;
        }
        readonly string name;
        readonly string description;
        readonly int build;
        readonly Type moduleClassType;
        readonly LicenseWrapper moduleLicense;


        public string Name { get { return name; } }


        public int Build { get { return build; } }


        public string Description { get { return description; } }


        public Type ModuleClassType { get { return moduleClassType; } }


        public string Licensed
        {
            get
            {
                // No wrapper gives "NA", an invalid license gives "Invalid", and otherwise the
                // feature set is returned; a wrapper whose License was never assigned throws here.
                return moduleLicense != null ? moduleLicense.Valid ? moduleLicense.FeatureSet : "Invalid" :
                    "NA";
            }
        }
    }
}
