namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	/// <summary>
	/// Container class for the save design mode changes to process command and the unlock
	/// </summary>
	public class SaveDesignModeChangesAndReleaseLockArgs
	{
		/// <summary>
		/// Created in the constructor, so it is never null unless a caller replaces it.
		/// </summary>
		public SaveDesignModeChangesToProcessArgs SaveDesignModeChangesToProcessArgs { get; set; }
		public long DocumentNodeId { get; set; }
		public string VersionComment { get; set; }

		/// <summary>
		/// Resolves the shared settings service through the nested args constructor, so the Castle
		/// container must be configured first.
		/// </summary>
		public SaveDesignModeChangesAndReleaseLockArgs()
		{
			SaveDesignModeChangesToProcessArgs = new SaveDesignModeChangesToProcessArgs();
		}
	}
}
