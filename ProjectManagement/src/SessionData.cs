using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.IO;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Settings of the order browser, stored as DataContract XML in Paths.OrderManagementSessionFile.
    /// OrderPaths holds category "A" at index 0 and "P" at index 1.
    /// </summary>
    [DataContract]
    public class SessionData
    {
        [DataMember]
        public List<OrderPaths> OrderPaths { get; set; }

        [DataMember]
        public string ViewDefinitionFile { get; set; }

        [DataMember]
        public List<string> ExpandedTreeNodes { get; set; }

        [DataMember]
        public string LEDBWebserviceAddress { get; set; }

        public bool IsTestInstance { get; set; }

        /// <summary>
        /// The project folders are not known until set in Settings › Paths; the view is kept in the
        /// application data folder.
        /// </summary>
        public static SessionData CreateProductionInstance()
        {
            SessionData data = new SessionData();
            data.OrderPaths = new List<OrderPaths> { new OrderPaths("A"), new OrderPaths("P") };
            data.ViewDefinitionFile = Path.Combine(Paths.ApplicationDataPath, "ordersview.txt");
            data.ExpandedTreeNodes = new List<string>();
            return data;
        }

        /// <summary>
        /// Test folders under the application data folder, created when missing.
        /// </summary>
        public static SessionData CreateTestInstance()
        {
            string testDir = Path.Combine(Paths.ApplicationDataPath, "ordermanagement-test");
            SessionData data = new SessionData();
            data.IsTestInstance = true;
            data.OrderPaths = new List<OrderPaths>
            {
                new OrderPaths("A") { ProjectsRootDir = Path.Combine(testDir, "A"), ProjectsArchiveRootDir = Path.Combine(testDir, "A-archive") },
                new OrderPaths("P") { ProjectsRootDir = Path.Combine(testDir, "P"), ProjectsArchiveRootDir = Path.Combine(testDir, "P-archive") }
            };
            foreach (OrderPaths orderPaths in data.OrderPaths)
            {
                Directory.CreateDirectory(orderPaths.ProjectsRootDir);
                Directory.CreateDirectory(orderPaths.ProjectsArchiveRootDir);
            }
            data.ViewDefinitionFile = Path.Combine(testDir, "ordersview.txt");
            data.ExpandedTreeNodes = new List<string>();
            return data;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Paths.OrderManagementSessionFile));
            ObjectUtils.SaveDataContract(this, Paths.OrderManagementSessionFile);
        }
    }

    /// <summary>
    /// Where the orders of one category (the order id before '-') are: the projects folder and the
    /// archive folder (subfolders named by order number range, e.g. "100-199").
    /// </summary>
    [DataContract]
    public class OrderPaths
    {
        public OrderPaths(string category)
        {
            Category = category;
        }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string ProjectsRootDir { get; set; }

        [DataMember]
        public string ProjectsArchiveRootDir { get; set; }
    }
}
