using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace OutputManager.Server.Interface
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("TransaktionsParametreI", Namespace = "urn:oio:fjernprint:1.0.0", IsNullable = false)]
    public class TransaktionsParametreIType 
    {
        #region Properties

        private System.Nullable<System.DateTime> transaktionsDatoTidField;

        private string masseForsendelseIdentifikatorField;

        private System.Nullable<KvitteringsTypeKodeType> kvitteringsTypeKodeField;

        private string kvitteringsEmailField;


        public System.DateTime TransaktionsDatoTid
        {
            get
            {
                if ((this.transaktionsDatoTidField != null))
                {
                    return this.transaktionsDatoTidField.Value;
                }
                else
                {
                    return default;
                }
            }
            set
            {
                this.transaktionsDatoTidField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransaktionsDatoTidSpecified
        {
            get
            {
                return this.transaktionsDatoTidField != null;
            }
            set
            {
                if (value == false)
                {
                    this.transaktionsDatoTidField = default;
                }
            }
        }

        public string MasseForsendelseIdentifikator
        {
            get
            {
                return this.masseForsendelseIdentifikatorField;
            }
            set
            {
                this.masseForsendelseIdentifikatorField = value;
            }
        }

        public KvitteringsTypeKodeType KvitteringsTypeKode
        {
            get
            {
                if ((this.kvitteringsTypeKodeField != null))
                {
                    return this.kvitteringsTypeKodeField.Value;
                }
                else
                {
                    return KvitteringsTypeKodeType.Alle;
                }
            }
            set
            {
                this.kvitteringsTypeKodeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KvitteringsTypeKodeSpecified
        {
            get
            {
                return this.kvitteringsTypeKodeField != null;
            }
            set
            {
                if (value == false)
                {
                    this.kvitteringsTypeKodeField = default;
                }
            }
        }

        public string KvitteringsEmail
        {
            get
            {
                return this.kvitteringsEmailField;
            }
            set
            {
                this.kvitteringsEmailField = value;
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
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(TransaktionsParametreIType));
                }
                return serializer;
            }
        }

        public virtual string Serialize()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamReader streamReader = new StreamReader(memoryStream))
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return streamReader.ReadToEnd();
            }
        }

        public static bool Deserialize(string xml, out TransaktionsParametreIType obj, out Exception exception)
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

        public static bool Deserialize(string xml, out TransaktionsParametreIType obj)
        {
            return Deserialize(xml, out obj, exception: out _);
        }

        public static TransaktionsParametreIType Deserialize(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                XmlReader r = System.Xml.XmlReader.Create(stringReader);
                return (TransaktionsParametreIType)Serializer.Deserialize(r);
            }
        }

        public static TransaktionsParametreIType Deserialize(Stream s)
            => (TransaktionsParametreIType)Serializer.Deserialize(s);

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

        public static bool LoadFromFile(string fileName, out TransaktionsParametreIType obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out TransaktionsParametreIType obj)
        {
            return LoadFromFile(fileName, out obj, exception: out _);
        }

        public static TransaktionsParametreIType LoadFromFile(string fileName)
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
