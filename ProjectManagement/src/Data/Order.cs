using System.IO;
using System.Runtime.Serialization;
using Elvadex.Common;

namespace Elvadex.ProjectManagement.Data
{ 
    /// <summary>
    /// Serialized with the DataContract serializer, so only the [DataMember] properties are written
    /// to file.
    /// </summary>
    [DataContract]
    public class Order
    {
        #region Private variables
        /// <summary>Id</summary>
        private string id;

        /// <summary>Customer</summary>
        private string customer;

        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets or sets the Customer
        /// </summary>
        [DataMember]
        public string Customer
        {
            get { return this.customer; }
            set { this.customer = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public Order()
        {
        }
        #endregion

        #region Methods

        ///
        /// Persistence
        ///
        /// <summary>
        /// Saves the Order to file &lt;orderId&gt;.cof
        /// </summary>
        public string Save( string dir )
        {
            // The file name is the Id plus ".cof", e.g. "4711" gives "4711.cof"; a null Id gives
            // ".cof", and characters that are not allowed in paths make Path.Combine throw.
            string filePath = Path.Combine( dir, Id + ".cof");
            ObjectUtils.SaveDataContract( this, filePath );
            // Returns the full path so the caller can find the file that was written.
            return filePath;
        }
 
        #endregion
    }
}
