namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagobjekt:1.0.0")]
    public partial class SagObjektType
    {
        
        private object itemField;
        
        private ItemChoiceType itemElementNameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Bygning", typeof(BygningType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Enhed", typeof(EnhedType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Matrikel", typeof(MatrikelType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Skitse", typeof(SkitseType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("SupplerendeSkitse", typeof(SkitseType), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }
    }
}
