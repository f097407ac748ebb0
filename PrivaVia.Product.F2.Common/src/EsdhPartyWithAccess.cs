using System;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The Has... properties are derived and not serialized; only the raw flags and
    /// HasSecurityReadAccess travel.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class EsdhPartyWithAccess : EsdhPartyWithId
    {
        #region Access properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance has read access to node.
        /// Only if the actual ACL is checked by writing ReadAccessToNode to TRUE
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has read access to node; otherwise, <c>false</c>.
        /// </value>
        [ProtoMember(102)]
        public bool ReadAccessToNode { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has read access to the node.
        /// 
        /// Requires both security read access and read access to the node.
        /// 
        /// </summary>
        /// <value><c>true</c> if this instance has read access to node; otherwise, <c>false</c>.</value>
        public bool HasReadAccessToNode
        {
            get
            {
               // Every derived right requires HasSecurityReadAccess, so with it false the party
               // has no access at all, whatever other flags are set.
               return HasSecurityReadAccess && ReadAccessToNode;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has write access to document.
        /// Only if the actual ACL is checked by writing DocumentWriteAccess to TRUE
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has write access to document; otherwise, <c>false</c>.
        /// </value>
        [ProtoMember(103)]
        public bool DocumentWriteAccess { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has any access to the node.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has write, document write or read access to the node; otherwise, <c>false</c>.
        /// </value>
        public bool HasAccessToNode
        {
            get
            {
                return HasWriteAccessToNode || HasDocumentWriteAccessToNode || HasReadAccessToNode;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has write access to entire node.
        /// Only if the actual ACL is checked by writing WriteAccesToNode property to TRUE
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has write access to entire node; otherwise, <c>false</c>.
        /// </value>
        [ProtoMember(104)]
        public bool WriteAccessToNode { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has write access to the entire node.
        /// 
        /// This does not take security token into consideration until insert time.
        /// </summary>
        /// <value><c>true</c> if this instance has write access to node; otherwise, <c>false</c>.</value>
        public bool HasWriteAccessToNode
        {
            get
            {
                return HasSecurityReadAccess && WriteAccessToNode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has write access for documents on the node.
        /// 
        /// This does not take security token into consideration until insert time.
        /// </summary>
        /// <value><c>true</c> if this instance has write access for documents on the node; otherwise, <c>false</c>.</value>
        public bool HasDocumentWriteAccessToNode
        {
            get
            {
                return HasSecurityReadAccess && DocumentWriteAccess;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has security read access.
        /// 
        /// This does not take security token into consideration until insert time.
        /// </summary>
        /// <value><c>true</c> if this instance has security read access; otherwise, <c>false</c>.</value>
        [ProtoMember(105)]
        public bool HasSecurityReadAccess { get; set; }

        #endregion

        /// <summary>
        /// Gets the type of the node access. Queries the the access object.
        /// </summary>
        /// <value>The type of the node access.</value>
        public F2UserSettings.DossierAccessControl GetNodeAccessType
        {
            get
            {
                // The checks run from the strongest right to the weakest and return the first that
                // holds.
                if (HasWriteAccessToNode)
                {
                    return F2UserSettings.DossierAccessControl.Write;
                }
                else if (HasDocumentWriteAccessToNode)
                {
                    return F2UserSettings.DossierAccessControl.DocumentWrite;
                }
                else if (HasReadAccessToNode)
                {
                    return F2UserSettings.DossierAccessControl.Read;
                }
                else
                {
                    return F2UserSettings.DossierAccessControl.NoAccess;
                }
            }
        }

        public EsdhPartyWithAccess()
        {

        }

        /// <summary>
        /// The base constructor copies the identity fields; only the access flags are copied here.
        /// </summary>
        public EsdhPartyWithAccess(EsdhPartyWithAccess src) : base(src)
        {
            ReadAccessToNode = src.ReadAccessToNode;
            DocumentWriteAccess = src.DocumentWriteAccess;
            WriteAccessToNode = src.WriteAccessToNode;
            HasSecurityReadAccess = src.HasSecurityReadAccess;
        }

        public override object Clone()
        {
            return new EsdhPartyWithAccess(this);
        }
    }
}
