using Elvadex.Common;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Threading;
using System.Windows.Input;

namespace Elvadex.ProjectManagement.Data
{
    /// <summary>
    /// Definiert ein Prüfungsdetail eines Auftrags mit allem was dazu gehört (Messungen von zugehörigen Zählern)
    /// Wenn nach dem Lesen der Daten von einer Datei etwas geändert wird, muss die Datei danach gespeichert werden.
    /// Die Metadaten (detail_meta_data.cdf) werden im Ordner des Auftragsdetails gespeichert.
    /// </summary>
    [DataContract]
    public class OrderDetail
    {
        #region constants
        /// <summary>
        /// File name of the metadata inside each order detail folder; Save always writes to this
        /// name and Load reads whatever path it is given.
        /// </summary>
        public const string MetaDataFileName = "detail_meta_data.cdf";
        #endregion

        #region fields
        /// <summary>
        /// Backing field for Measurements; stays null until first read after deserialization.
        /// </summary>
        private List<OrderDetailMeasurement> _measurements;
        private string orderId;
        private int number;
        private string subject;
        private string typeName;
        private string zertifikat;
        private string auftraggeber;
        private string endkunde;
        private string kundenbestellnummer;
        private string seriennummer;
        private string kalmethode;
        private string art;
        private bool akkreditiert;
        private string comment;
        private string defekt;
        private string spedition;
        /// <summary>
        /// Delivery, calibration and shipping dates are kept as long values, not DateTime; their
        /// unit is whatever the writer of the metadata uses.
        /// </summary>
        private long lieferung;
        private long kalibriert;
        private long versand;
        #endregion

        #region constructors
        /// <summary>
        /// Erzeugt ein leeres Auftragsdetail
        /// </summary>
        protected OrderDetail()
        {
        }

        /// <summary>
        /// Erzeugt ein Auftragsdetail aus dem Namen seines Ordners
        /// </summary>
        /// <param name="orderDetailDir">Ordner in dem die OrderDetail Werte gespeichert sind</param>
        /// <param name="orderId">Id des Auftrags</param>
        public OrderDetail(string orderDetailDir, string orderId)
        {
            string metaDataFile = Path.GetFileName(orderDetailDir);
            int index = metaDataFile.IndexOf('_');
            // The folder name must have the form "<number>_<subject>", e.g. "3_Pump A" gives
            // Number 3 and Subject "Pump A". Without an underscore IndexOf returns -1 and
            // Substring throws; a non-numeric prefix makes int.Parse throw.
            this.Number = int.Parse(metaDataFile.Substring(0, index));
            // Only the first underscore splits, so the subject may itself contain underscores:
            // "12_a_b" gives Number 12 and Subject "a_b".
            this.Subject = metaDataFile.Substring(index + 1);
            this.Orderid = orderId;
            this.Measurements = new List<OrderDetailMeasurement>();
        }

        /// <summary>
        /// Erzeugt ein Auftragsdetail mit den angegebenen Werten
        /// </summary>
        /// <param name="number">Prüfnummer im Auftrag</param>
        /// <param name="subject">Betreff</param>
        /// <param name="orderId">Id des Auftrags</param>
        public OrderDetail(int number, string subject, string orderId)
        {
            this.Number = number;
            this.Subject = subject;
            this.Orderid = orderId;
            this.Measurements = new List<OrderDetailMeasurement>();
        }
        #endregion

        #region properties

        /// <summary>
        /// Returns the first measurement whose File matches the argument exactly (case-sensitive,
        /// ordinal), or null when none matches or the list is empty.
        /// </summary>
        public OrderDetailMeasurement GetMeasurement(string file) 
        {
            foreach(OrderDetailMeasurement tmp in this.Measurements)
            {
                if(tmp.File == file)
                {
                    return tmp;
                }
            }
            return null;
        }
        #endregion

        #region gets and sets
        /// <summary>
        /// List of Measurement in this order detail
        /// </summary>
        [DataMember]
        public List<OrderDetailMeasurement> Measurements
        {
            get
            {
                // A deserializer may skip constructors and leave the list unset, so it is created
                // on first read; callers never get null from this property.
                if (this._measurements == null)
                {
                    this._measurements = new List<OrderDetailMeasurement>();
                }
                return _measurements;
            }
            // Only the constructors assign the list; everyone else adds to or removes from the
            // returned instance.
            private set { _measurements = value; }
        }

        /// <summary>
        /// Id des Auftrags, zu dem dieses Detail gehört
        /// </summary>
        [DataMember]
        public string Orderid
        {
            get
            {
                return this.orderId;
            }
            private set { this.orderId = value; }
        }

        /// <summary>
        /// Prüfnummer im Auftrag (Nummernkreis beginnt bei 1)
        /// </summary>
        [DataMember]
        public int Number
        {
            get
            {
                return this.number;
            }
            // Number is set only through the constructors or deserialization, so the folder name
            // built by GetName stays tied to the value read from it.
            private set
            {
                this.number = value;
            }
        }

        /// <summary>
        /// Betreff der in Filenamen vorkommt
        /// </summary>
        [DataMember]
        public string Subject
        {
            get
            {
                return this.subject;
            }
            private set { this.subject = value; }
        }

        /// <summary>
        /// Typname wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string TypeName
        {
            get
            {
                return this.typeName;
            }
            // The export fields below are writable only from derived classes or by deserialization
            // from the metadata file.
            protected set { this.typeName = value; }
        }

        /// <summary>
        /// Zertifikatnummer wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Zertifikat
        {
            get
            {
                return this.zertifikat;
            }
            protected set { this.zertifikat = value; }
        }

        /// <summary>
        /// Auftraggeber wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Auftraggeber
        {
            get
            {
                return this.auftraggeber;
            }
            protected set { this.auftraggeber = value; }
        }

        /// <summary>
        /// Endkunde wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Endkunde
        {
            get
            {
                return this.endkunde;
            }
            protected set { this.endkunde = value; }
        }

        /// <summary>
        /// KundenBestellnummer wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string BestellnummerKunde
        {
            get
            {
                return this.kundenbestellnummer;
            }
            protected set { this.kundenbestellnummer = value; }
        }

        /// <summary>
        /// Seriennummer wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string SerienNummer
        {
            get
            {
                return this.seriennummer;
            }
            protected set { this.seriennummer = value; }
        }

        /// <summary>
        /// KalMethode wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string KalMethode
        {
            get
            {
                return this.kalmethode;
            }
            protected set { this.kalmethode = value; }
        }

        /// <summary>
        /// Art wird an entsprechender Stelle in Online-Export-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Art
        {
            get
            {
                return this.art;
            }
            protected set { this.art = value; }
        }

        /// <summary>
        /// Akkreditiert wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public bool Akreditiert
        {
            get
            {
                return this.akkreditiert;
            }
            protected set { this.akkreditiert = value; }
        }

        /// <summary>
        /// Kommentar wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Comment
        {
            get
            {
                return this.comment;
            }
            protected set { this.comment = value; }
        }

        /// <summary>
        /// Defektmeldung wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Defekt
        {
            get
            {
                return this.defekt;
            }
            protected set { this.defekt = value; }
        }

        /// <summary>
        /// Spedition wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public string Spedition
        {
            get
            {
                return this.spedition;
            }
            protected set { this.spedition = value; }
        }

        /// <summary>
        /// Lieferdatum wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public long Lieferung
        {
            get
            {
                return this.lieferung;
            }
            protected set { this.lieferung = value; }
        }

        /// <summary>
        /// Kalibrdatum wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public long Kalibriert
        {
            get
            {
                return this.kalibriert;
            }
            protected set { this.kalibriert = value; }
        }

        /// <summary>
        /// Versanddatum wird an entsprechender Stelle in Online-Exoport-Excel-File geschrieben
        /// </summary>
        [DataMember]
        public long Versand
        {
            get
            {
                return this.versand;
            }
            protected set { this.versand = value; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Gibt den Auftragsdetailnamen zurück mit dem auch der Ordner benannt wird
        /// </summary>
        /// <returns>Auftragsdetailnamen</returns>
        public string GetName()
        {
            // Gives the inverse of the folder name parsing in the constructor, e.g. Number 3 and
            // Subject "Pump A" give "3_Pump A". Changing this format means changing that parsing
            // as well.
            return string.Concat(this.Number.ToString(), "_", this.Subject);
        }

        /// <summary>
        /// Gibt die Orderid des Auftragdetails zurück
        /// </summary>
        /// <returns>Orderid und Prüfnummer</returns>
        public string GetOrderDetailId()
        {
            // Joins order id and number with an underscore, e.g. order "A100" and number 3 give
            // "A100_3"; a null order id gives "_3".
            return string.Concat(this.Orderid, "_", this.Number.ToString());
        }

        /// <summary>
        /// Gibt die Orderid des Auftragsdetails und wenn vorhanden die Bestellnummer des Kunden zurück
        /// </summary>
        /// <returns>Auftragsdetail und Bestellnummer</returns>
        public string GetOrderDetailIdAndBestellnummerKunde()
        {
            string result = this.GetOrderDetailId();
            // The customer order number goes on a second line only when it is set, so labels
            // without it stay one line.
            if (!string.IsNullOrEmpty(this.BestellnummerKunde))
            {
                result = string.Concat(result, "\n", this.BestellnummerKunde);
            }
            return result;
        }

        /// <summary>
        /// Speichert die Metadaten in der Datei MetaDataFileName im angegebenen Ordner. Wenn der Ordner nicht existiert, 
        /// wird er erstellt.
        /// </summary>
        /// <param name="dir">Ordner in dem die Daten gespeichert werden sollen.</param>
        /// <returns>Vollständiger Pfad samt Dateiname in dem diese OrderDetail gespeichert wurde</returns>
        public string Save(string dir)
        {
            string metaDataFile;
            // The directory is created before the file is written because writing into a missing
            // folder fails. Both branches then build the same path inside dir.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                metaDataFile = Path.Combine(dir, OrderDetail.MetaDataFileName);
            }
            else
            {
                metaDataFile = Path.Combine(dir, OrderDetail.MetaDataFileName);
            }
            // Overwrites any existing metadata file in this folder; the returned path points at
            // that file.
            ObjectUtils.SaveDataJson(this, metaDataFile);
            return metaDataFile;
        }

        /// <summary>
        /// Sets the WPF cursor override on a new STA thread and blocks until it has run, so the
        /// caller waits for that thread to finish.
        /// </summary>
        private void SetCursorSTA(Cursor cursor)
        {
            Thread t = new Thread(delegate () { Mouse.OverrideCursor = cursor; });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
        }
        #endregion
        #region static

        /// <summary>
        /// Lädt die Daten der angegebenen Datei in ein OrderDetail Objekt
        /// </summary>
        /// <param name="file">Datei aus der die OrderDetail Daten werden sollen</param>
        /// <returns>OrderDetail</returns>
        public static OrderDetail Load(string file)
        {
            // Builds the object from the JSON metadata file.
            return ObjectUtils.LoadDataJson<OrderDetail>(file);
        }
        #endregion
    }
}
