// Stand-in for Revit's API (Autodesk.Revit.Attributes): how a command asks for transactions.
using System;

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Automatic, Manual, ReadOnly }

  [AttributeUsage(AttributeTargets.Class)]
  public partial class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }
    public TransactionMode Mode { get; }
  }
}
