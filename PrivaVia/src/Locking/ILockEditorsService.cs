/*
 * Editing registration keyed by document: begin or try to begin editing, end it, force it to end
 * for a staff id, and list the current editors.
 */
namespace PrivaVia.Locking
{
	public interface ILockEditorsService
	{
		bool TryDocBeginEditKey(string documentKey);
		void DocBeginEditKey(string documentKey);
		ConcurrentEditorInfo[] GetDocumentEditorsKey(string documentKey);
		void DocEndEditKey(string documentKey); 
		void DocForceEndEditKey(string documentKey, int staffId);
	}
}
