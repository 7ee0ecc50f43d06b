/*
 * An attribute that accepts a string argument but keeps nothing from it.
 */
using System;

namespace SolsaTec.Shared {
	internal class AssemblyInfoAttribute : Attribute {
		public AssemblyInfoAttribute(string str) {
		}
	}
}
