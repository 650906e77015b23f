/*
 * Wraps one order folder on disk. The order id comes from the folder name, and the detail
 * subfolders become OrderDetailDir objects. Passing a non-empty details list loads only the
 * matching subfolders, straight away in the constructor. Otherwise the first GetOrderDetailDirs
 * call scans every subfolder, and later calls reuse that cached list. Any detail folder without a
 * metadata file gets one written when it is wrapped, so reading details can create files.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Elvadex.ProjectManagement.Data {
    /// <summary>
    /// Order directory
    /// </summary>
    public class OrderDir {
        private readonly Order _order;
        private List<OrderDetailDir> _orderDetailDirs;
        private readonly string _name;
        private readonly string _path;
        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="path"></param>
        public OrderDir(string path) : this(path, null){
        }

        public OrderDir(string path, List<string> details) {
            this._path = path;
            _name = System.IO.Path.GetFileName(path);
            _order = new Order();
            _order.Id = GetOrderId(path);

            // A null or empty list leaves _orderDetailDirs null, so GetOrderDetailDirs later falls
            // back to scanning all subfolders.
            if(details!=null&&details.Count > 0) {
                // Directory.GetDirectories throws if the path does not exist, so this branch needs
                // an existing folder.
                var dirs = Directory.GetDirectories(path);
                this._orderDetailDirs = new List<OrderDetailDir>();


                // Details that have no underscore, or that match no folder, are skipped silently.
                foreach(var detail in details) {
                    var orderPath = GetOrderPath(dirs, detail);
                    if(orderPath != null && Directory.Exists(orderPath)) {
                        this._orderDetailDirs.Add(CreateOrderDetailDir(orderPath));
                    }
                }
            }
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name {
            get { return this._name; }
        }

        public string Category {
            // This is the first character of the folder name; for "A123 Foo" it is "A".
            get { return string.IsNullOrEmpty(Name) ? null : Name[0].ToString(); }
        }
        /// <summary>
        /// Full path of this order directory (including filename)
        /// </summary>
        public string Path {
            get { return this._path; }
        }

        /// <summary>
        /// The id is the name up to the first space, or else up to the first underscore. "4711
        /// Smith" and "4711_A" both give "4711", and "12_3 x" gives "12_3" because the space is
        /// checked first. A leading separator (index 0) does not count, and a name with neither
        /// separator is returned whole.
        /// </summary>
        public static string GetOrderId(string orderDiretoryPath) {
            var orderId = System.IO.Path.GetFileName(orderDiretoryPath);
            if (orderId == null) {
                return null;
            }

            var indexOf = orderId.IndexOf(" ");
            if (indexOf > 0) {
                return orderId.Substring(0, indexOf);
            }

            indexOf = orderId.IndexOf("_");
            if (indexOf > 0) {
                return orderId.Substring(0, indexOf);
            }

            return orderId;
        }

        private string GetOrderPath(string[] dirs, string detail) {
            var indexOf = detail.IndexOf("_");
            if(indexOf == -1) {
                return null;
            }
            // The prefix keeps the underscore, so "05_foo" matches folders starting with "05_" but
            // not "050".
            var prefix = detail.Substring(0, indexOf + 1);
            foreach(var dir in dirs) {
                // The first match wins, in whatever order GetDirectories returned the folders.
                if(System.IO.Path.GetFileName(dir).StartsWith(prefix)) {
                    return dir;
                }
            }

            return null;
        }

        /// <summary>
        /// Data accessor
        /// </summary>
        /// <returns></returns>
        public Order GetOrder() {
            return this._order;
        }
        /// <summary>
        /// Data accessors
        /// </summary>
        /// <returns></returns>
        public List<OrderDetailDir> GetOrderDetailDirs() {
            // If the folder is missing, an empty list is cached and never rescanned.
            if(_orderDetailDirs == null) {
                _orderDetailDirs = new List<OrderDetailDir>();
                if(Directory.Exists(this.Path)) {
                    foreach(var path in Directory.GetDirectories(this.Path)) {
                        _orderDetailDirs.Add(CreateOrderDetailDir(path));
                    }
                }
            }
            return this._orderDetailDirs;
        }

        private OrderDetailDir CreateOrderDetailDir(string path) {
            var detailMetaData = System.IO.Path.Combine(path, "detail_meta_data.cdf");
            // An existing metadata file is reused; otherwise a new OrderDetail for this folder and
            // order id is saved here and what Save returns is wrapped.
            if(File.Exists(detailMetaData)) {
                return new OrderDetailDir(this, detailMetaData);
            }
            var file = new OrderDetail(path, GetOrder().Id).Save(path);
            return new OrderDetailDir(this, file);
        }

        /// <summary>
        /// Details for this order id
        /// </summary>
        /// <returns></returns>
        public List<OrderDetail> GetOrderDetails() {
            // A fresh list is built on each call, but the detail folders come from the cached
            // list.
            var detailDirs = GetOrderDetailDirs();
            var details = new List<OrderDetail>();
            foreach(var detailDir in detailDirs) {
                details.Add(detailDir.GetOrderDetail());
            }
            return details;
        }
    }
}
