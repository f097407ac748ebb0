/*
 * Accepts a type 910 line and does nothing with it.
 */
using System;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord910 : ChangeRecord
	{
		
		public ChangeRecord910(String line, Int32 lineno)
		{
		}
	}
}
