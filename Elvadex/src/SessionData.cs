using System.IO;
using System.Runtime.Serialization;
using Elvadex.Common;

namespace Elvadex
{
    /// <summary>
    /// What a measurement session remembers between runs (DataContract XML in the session file).
    /// </summary>
    [DataContract]
    public class SessionData
    {
        /// <summary>
        /// Name of the module last used for a new measurement; preselected in the new-measurement
        /// dialog. Null until a measurement has been created.
        /// </summary>
        [DataMember]
        public string LastNewMeasurement { get; set; }

        /// <summary>
        /// A missing file (a folder without a session yet) gives the defaults.
        /// </summary>
        public static SessionData Load(string file)
        {
            if (!File.Exists(file))
                return new SessionData();

            return ObjectUtils.LoadDataContract<SessionData>(file);
        }

        public void Save(string file)
        {
            ObjectUtils.SaveDataContract(this, file);
        }
    }
}
