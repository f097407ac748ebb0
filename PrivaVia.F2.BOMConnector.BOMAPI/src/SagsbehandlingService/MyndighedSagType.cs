namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:myndighedsag:1.0.0")]
    public partial class MyndighedSagType
    {
        
        private string myndighedSagIdentifikatorField;
        
        private string brugervendtNoegleField;
        
        private LokalUdvidelseType lokalUdvidelseField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string MyndighedSagIdentifikator
        {
            get
            {
                return this.myndighedSagIdentifikatorField;
            }
            set
            {
                this.myndighedSagIdentifikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string BrugervendtNoegle
        {
            get
            {
                return this.brugervendtNoegleField;
            }
            set
            {
                this.brugervendtNoegleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public LokalUdvidelseType LokalUdvidelse
        {
            get
            {
                return this.lokalUdvidelseField;
            }
            set
            {
                this.lokalUdvidelseField = value;
            }
        }
    }
}
