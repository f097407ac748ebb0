/*
 * Builds a new protobuf-net RuntimeTypeModel on each call and registers the dossier class chain
 * and the approval-process and secretariat DTOs with default behaviour applied. Inheritance is
 * declared through AddSubType, so a base-typed field can carry a derived instance. Each subtype
 * number only has to be unique within its own base, which is why 10000 and 20000 repeat across
 * unrelated bases.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using ProtoBuf.Meta;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public static class DossierSerialization
    {
        public static RuntimeTypeModel GetSerializer()
        {
            // A fresh model is made per call, so callers that want to reuse it must keep the
            // returned instance.
            var serializer = RuntimeTypeModel.Create();

            serializer.Add(typeof(GenericBase), true);
            serializer.Add(typeof(NodeBase), true);
            serializer.Add(typeof(DossierBase), true);
            serializer.Add(typeof(F2Dossier), true);
            // Chain from GenericBase to NodeBase to DossierBase to F2Dossier; these tag numbers
            // become part of the serialized data, so changing one breaks reading data written
            // earlier.
            serializer[typeof(GenericBase)].AddSubType(1000, typeof(NodeBase));
            serializer[typeof(NodeBase)].AddSubType(2000, typeof(DossierBase));
            serializer[typeof(DossierBase)].AddSubType(3000, typeof(F2Dossier));

            serializer.Add(typeof(ApprovalProcessDTO), true);
            serializer.Add(typeof(ApprovalProcessSearchDTO), true);
            serializer[typeof(ApprovalProcessSearchDTO)].AddSubType(10000, typeof(ApprovalProcessDTO));
            serializer.Add(typeof(ApprovalProcessBaseDTO), true);
            serializer[typeof(ApprovalProcessBaseDTO)].AddSubType(20000, typeof(ApprovalProcessSearchDTO));
            serializer.Add(typeof(SecretariatActorDTO), true);
            serializer.Add(typeof(SecretariatApproverDTO), true);
            serializer.Add(typeof(SecretariatInfoRecipientDTO), true);
            // Approver and info-recipient are separate subtypes of the secretariat actor, told
            // apart by tags 10000 and 20000.
            serializer[typeof(SecretariatActorDTO)].AddSubType(10000, typeof(SecretariatApproverDTO));
            serializer[typeof(SecretariatActorDTO)].AddSubType(20000, typeof(SecretariatInfoRecipientDTO));
            serializer.Add(typeof(EnumTypeItem), true);
            serializer.Add(typeof(EsdhParty), true);
            serializer.Add(typeof(ApprovalResponsibleDTO), true);
            serializer.Add(typeof(ApprovalActorDTO), true);
            serializer.Add(typeof(ApprovalActorBaseDTO), true);
            serializer.Add(typeof(ApprovalStepDTO), true);
            serializer.Add(typeof(ApprovalStepBaseDTO), true);
            serializer[typeof(ApprovalStepBaseDTO)].AddSubType(10000, typeof(ApprovalStepDTO));
            serializer.Add(typeof(ApproverDTO), true);
            serializer[typeof(ApprovalActorBaseDTO)].AddSubType(10000, typeof(ApprovalActorDTO));
            serializer[typeof(ApprovalActorDTO)].AddSubType(20000, typeof(ApprovalResponsibleDTO));
            serializer[typeof(ApprovalActorDTO)].AddSubType(30000, typeof(ApproverDTO));
            serializer.Add(typeof(ApprovalInfoRecipientDTO), true);
            return serializer;
        }
    }
}
