/*
 * Accepts a type 010 line without reading or validating it.
 */
using System;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord010 : ChangeRecord
	{
		public ChangeRecord010(String line, Int32 lineno)
		{
		}
	}
}
