/*
 * Argument object for a replayable dossier action that carries a list of supplementary parties and
 * a message mask for when the dossier is being edited.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common
{
	public class AddSupplementaryPartiesToDossierArgs : ReplayableDossierActionArgs
	{
		/// <summary>
		/// The only constructor fixes the replay action kind, so every instance reports the same
		/// action.
		/// </summary>
		public AddSupplementaryPartiesToDossierArgs(): base(ReplayActionsEnum.AddSupplementaryPartiesToDossier)
		{
		}

		public List<EsdhParty> SupplementaryParties { get; set; }

		public override string ErrorMessageMaskWhenDossierIsInEdit => "Cannot add supplementary caseworkers for the dossier '{0}' because you are currently editing it.";
	}
}
