/*
 * Accepts a type 005 line and stores none of its content.
 */
using System;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord005 : ChangeRecord
	{
		public ChangeRecord005(String line, Int32 lineno)
		{
		}
	}
}
