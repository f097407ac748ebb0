using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace OutputManager.Server.Interface
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("ForsendelseI", Namespace = "urn:oio:fjernprint:1.0.0", IsNullable = false)]
    public class ForsendelseIType
    {
        public ForsendelseIType()
        {
        }

        #region Properties
        private string afsendelseIdentifikatorField;

        private string forsendelseTypeIdentifikatorField;

        private ForsendelseModtagerType forsendelseModtagerField;

        private string filformatNavnField;

        private byte[] meddelelseIndholdDataField;

        private TransaktionsParametreIType transaktionsParametreIField;

        private DokumentParametreType dokumentParametreField;

        private KanalUafhaengigeParametreIType kanalUafhaengigeParametreIField;

        private PrintParametreType printParametreField;

        private DigitalPostParametreType digitalPostParametreField;

        private PostParametreType postParametreField;

        private System.Collections.Generic.List<BilagType> bilagSamlingField;

        public string AfsendelseIdentifikator
        {
            get
            {
                return this.afsendelseIdentifikatorField;
            }
            set
            {
                this.afsendelseIdentifikatorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "positiveInteger")]
        public string ForsendelseTypeIdentifikator
        {
            get
            {
                return this.forsendelseTypeIdentifikatorField;
            }
            set
            {
                this.forsendelseTypeIdentifikatorField = value;
            }
        }

        public ForsendelseModtagerType ForsendelseModtager
        {
            get
            {
                return this.forsendelseModtagerField;
            }
            set
            {
                this.forsendelseModtagerField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:oio:dkal:1.0.0")]
        public string FilformatNavn
        {
            get
            {
                return this.filformatNavnField;
            }
            set
            {
                this.filformatNavnField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "urn:oio:dkal:1.0.0", DataType = "base64Binary")]
        public byte[] MeddelelseIndholdData
        {
            get
            {
                return this.meddelelseIndholdDataField;
            }
            set
            {
                this.meddelelseIndholdDataField = value;
            }
        }

        public TransaktionsParametreIType TransaktionsParametreI
        {
            get
            {
                return this.transaktionsParametreIField;
            }
            set
            {
                this.transaktionsParametreIField = value;
            }
        }

        public DokumentParametreType DokumentParametre
        {
            get
            {
                return this.dokumentParametreField;
            }
            set
            {
                this.dokumentParametreField = value;
            }
        }

        public KanalUafhaengigeParametreIType KanalUafhaengigeParametreI
        {
            get
            {
                return this.kanalUafhaengigeParametreIField;
            }
            set
            {
                this.kanalUafhaengigeParametreIField = value;
            }
        }

        public PrintParametreType PrintParametre
        {
            get
            {
                return this.printParametreField;
            }
            set
            {
                this.printParametreField = value;
            }
        }

        public DigitalPostParametreType DigitalPostParametre
        {
            get
            {
                return this.digitalPostParametreField;
            }
            set
            {
                this.digitalPostParametreField = value;
            }
        }

        public PostParametreType PostParametre
        {
            get
            {
                return this.postParametreField;
            }
            set
            {
                this.postParametreField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Bilag", IsNullable = false)]
        public System.Collections.Generic.List<BilagType> BilagSamling
        {
            get
            {
                return this.bilagSamlingField;
            }
            set
            {
                this.bilagSamlingField = value;
            }
        }
        #endregion

        private static System.Xml.Serialization.XmlSerializer serializer;
        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                if ((serializer == null))
                {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(ForsendelseIType));
                }
                return serializer;
            }
        }

        public virtual string Serialize()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
            {
                Serializer.Serialize(xmlTextWriter, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string xml, out ForsendelseIType obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string xml, out ForsendelseIType obj)
        {
            return Deserialize(xml, out obj, exception: out _);
        }

        public static ForsendelseIType Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                XmlReader r = System.Xml.XmlReader.Create(stringReader);
                return (ForsendelseIType)Serializer.Deserialize(r);
            }
        }

        public static ForsendelseIType Deserialize(Stream s)
            => (ForsendelseIType)Serializer.Deserialize(s);

        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            using (StreamWriter sw = fileInfo.CreateText())
            {
                sw.WriteLine(Serialize());
                sw.Close();
            }
        }

        public static bool LoadFromFile(string fileName, out ForsendelseIType obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out ForsendelseIType obj)
        {
            return LoadFromFile(fileName, out obj, exception: out _);
        }

        public static ForsendelseIType LoadFromFile(string fileName)
        {
            using FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            using StreamReader streamReader = new StreamReader(fileStream);
            var xml = streamReader.ReadToEnd();
            streamReader.Close();
            fileStream.Close();

            return Deserialize(xml);
        }
    }
}
