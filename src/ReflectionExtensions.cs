/*
 * Invokes a reflected method, taking the receiver of an instance method from the end of the
 * argument list.
 */
using System.Linq;
using System.Reflection;

internal static class ReflectionExtensions {
  internal static TResult InvokeOnLastArgument<TResult>(this MethodBase
    thisMethod, params object[] arguments) {
    object target = null;

    if (!thisMethod.IsStatic) {
      target = arguments.Last();
      arguments = arguments.Take(arguments.Length - 1).ToArray();
    }

    // Unlike InvokeVerified, exceptions from Invoke or the cast reach the caller.
    return (TResult)thisMethod.Invoke(target, arguments);
  }

  [System.Diagnostics.Conditional("DEBUG")]
  internal static void LogDebug(string log) {
  }
}
