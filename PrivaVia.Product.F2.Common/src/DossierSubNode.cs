using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A node holds either a document or an attached dossier, chosen by IsDocument; the typed
    /// constructors set the flag and fill only the matching reference.
    /// </summary>
    [Serializable]
    public class DossierSubNode
    {
        private bool _isDocument;
        private Document _document;
        private AttachedDossier _attachedDossier;

        /// <summary>
        /// Cached once per type so that CopyAllFrom does not reflect over the properties on every
        /// copy.
        /// </summary>
        private static System.Reflection.PropertyInfo[] propertyInfo = typeof(DossierSubNode).GetProperties();


        public bool IsDocument
        {
            get { return _isDocument; }
            set { _isDocument = value; }
        }

        public Document Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public AttachedDossier AttachedDossier
        {
            get { return _attachedDossier; }
            set { _attachedDossier = value; }
        }

        public DossierSubNode()
        {
           
        }

        public DossierSubNode(Document doc)
        {
            _isDocument = true;
            _document = doc;
        }

        public DossierSubNode(AttachedDossier attachedDossier)
        {
            _isDocument = false;
            _attachedDossier = attachedDossier;
        }

        public DossierSubNode(DossierSubNode subNode)
        {
            // Copies the public properties of the source, so both nodes end up sharing the same
            // Document and AttachedDossier references.
            this.CopyAllFrom(subNode);
        }

        public void CopyAllFrom(DossierSubNode copyFrom)
        {
            ReflectionHelper.MapProperties(copyFrom, this, typeof(DossierSubNode), propertyInfo);
        }

    }

}
