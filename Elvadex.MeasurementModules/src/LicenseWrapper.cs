/*
 * Holds a module's public license key, fixed at construction, next to a License object assigned
 * later, and exposes that license's feature set and validity.
 */
using System;
using CopyProtectorLib;

namespace Elvadex.MeasurementModules
{
    public class LicenseWrapper
    {
        public LicenseWrapper(string modulePublicLicenseKey)
        {
            publicLicenseKey = modulePublicLicenseKey;
        }


        readonly string publicLicenseKey;
        License license;


        public string PublicLicenseKey { get { return publicLicenseKey; } }


        public License License
        {
            get
            {
                return license;
            }
            set
            {
                // Rejecting null means that once a license is assigned, it stays non-null.
                if (value == null) throw new ArgumentNullException("License must not be null.");
                license = value;
            }
        }


        /// <summary>
        /// Set License before reading this or Valid, because both dereference it.
        /// </summary>
        public string FeatureSet { get { return license.FeatureSet; } }


        public bool Valid { get { return license.Valid; } }
    }
}
