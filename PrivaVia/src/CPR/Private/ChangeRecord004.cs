/*
 * Accepts a type 004 line without reading or checking any of it.
 */
using System;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord004 : ChangeRecord
	{
		public ChangeRecord004(String line, Int32 lineno)
		{
		}
	}
}
