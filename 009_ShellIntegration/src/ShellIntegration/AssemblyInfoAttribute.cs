/*
 * Declares an internal attribute type that takes one string argument.
 */
using System;

namespace ShellIntegration
{
  internal class AssemblyInfoAttribute:Attribute
  {
    public AssemblyInfoAttribute(string str) : base()
    {

    }
  }
}
