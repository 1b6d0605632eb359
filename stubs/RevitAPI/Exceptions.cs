// Stand-in for Revit's API (Autodesk.Revit.Exceptions): the exceptions it throws. Written from the
// project's calls.
namespace Autodesk.Revit.Exceptions
{
  public partial class ApplicationException : System.ApplicationException { public ApplicationException(string message) : base(message) { } }
  public partial class ArgumentException : ApplicationException { public ArgumentException(string message) : base(message) { } }
  public partial class ArgumentNullException : ArgumentException { public ArgumentNullException(string message) : base(message) { } }
  public partial class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string message) : base(message) { } }
  public partial class InvalidOperationException : ApplicationException { public InvalidOperationException(string message) : base(message) { } }
  public partial class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string message) : base(message) { } }
  public partial class OperationCanceledException : ApplicationException { public OperationCanceledException(string message) : base(message) { } }
}
