namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsbehandler:1.0.0")]
    public partial class SagsbehandlerType
    {
        
        private string navnTekstField;
        
        private string emailTekstField;
        
        private string telefonTekstField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string NavnTekst
        {
            get
            {
                return this.navnTekstField;
            }
            set
            {
                this.navnTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string EmailTekst
        {
            get
            {
                return this.emailTekstField;
            }
            set
            {
                this.emailTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string TelefonTekst
        {
            get
            {
                return this.telefonTekstField;
            }
            set
            {
                this.telefonTekstField = value;
            }
        }
    }
}
