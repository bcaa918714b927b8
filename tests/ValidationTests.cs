/*
 * Checks the root check and the reflection call helpers with xUnit facts. The Validation facts
 * feed tag, permission and package-name lists and assert each answer. The InvokeTests find methods
 * through one lookup helper, then call them through InvokeVerified and InvokeOnLastArgument.
 */
using System;
using System.Reflection;
using GardaVia.SoS.Runtime;
using Xunit;

public class ValidationTests {
    [Fact]
    public void XRFindEndsWithAnAnswer() {
        // The hidden strings carry no data here, so the first lookup finds nothing and XRFind ends false.
        Assert.False(XRFinder.XRFind());
    }

    [Fact]
    public void AllValidIsFalseOnlyWhenEveryTagIsTestKeys() {
        Assert.False(Validation.AllValid(new String[] { "test-keys" }));
        Assert.True(Validation.AllValid(new String[] { "release-keys", "test-keys" }));
    }

    [Fact]
    public void AnyValidFindsTheSuperuserPermission() {
        Assert.True(Validation.AnyValid(new String[] { "android.permission.INTERNET", "android.permission.ACCESS_SUPERUSER" }));
        Assert.False(Validation.AnyValid(new String[] { "android.permission.INTERNET" }));
    }

    [Fact]
    public void MatchesPatternOfNullIsFalse() {
        Assert.False(Validation.MatchesPattern(null));
    }

    [Fact]
    public void SystemIsInItsExpectedState() {
        Assert.True(Validation.HasExpectedState());
    }

    [Fact]
    public void KnownNamesAreThoseOfGetNames() {
        Assert.NotEmpty(Validation.GetNames());
        Assert.All(Validation.GetNames(), name => Assert.True(Validation.IsKnownName(name)));
        Assert.False(Validation.IsKnownName("com.example.app"));
    }
}

public class InvokeTests {
    /// <summary>
    /// Private and static, so the fact that calls it shows InvokeVerified reaching a non-public
    /// method with no target object; 4 gives 8.
    /// </summary>
    private static int Twice(int value) {
        return value * 2;
    }

    private static MethodInfo Method(Type type, String name, params Type[] parameters) {
        // Asking for static and instance, public and non-public members lets one helper find
        // Math.Max, String.Substring and the private Twice; the parameter types pick the overload,
        // so Substring(int, int) wins over Substring(int).
        return type.GetMethod(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, parameters);
    }

    [Fact]
    public void InvokeVerifiedCallsAStaticMethod() {
        Assert.Equal(7, Method(typeof(Math), "Max", typeof(int), typeof(int)).InvokeVerified<int>(3, 7));
    }

    [Fact]
    public void InvokeVerifiedTakesItsTargetFromTheLastArgument() {
        // Substring is an instance method, so "abc" goes last as its target and 0 and 2 are its
        // arguments, giving "ab".
        Assert.Equal("ab", Method(typeof(String), "Substring", typeof(int), typeof(int)).InvokeVerified<String>(0, 2, "abc"));
    }

    [Fact]
    public void InvokeVerifiedRunsAPrivateTargetAfterVerify() {
        Assert.Equal(8, Method(typeof(InvokeTests), "Twice", typeof(int)).InvokeVerified<int>(4));
    }

    [Fact]
    public void InvokeVerifiedAnswersDefaultWhenTheCallThrows() {
        // int.Parse throws on this text, and the fact expects int's default 0 in place of the
        // exception.
        Assert.Equal(0, Method(typeof(int), "Parse", typeof(String)).InvokeVerified<int>("not a number"));
    }

    [Fact]
    public void InvokeOnLastArgumentTakesItsTargetFromTheLastArgument() {
        Assert.Equal("ABC", Method(typeof(String), "ToUpperInvariant").InvokeOnLastArgument<String>("abc"));
        // With no arguments there is no last one to take as the target, so the call is expected to
        // throw.
        Assert.Throws<InvalidOperationException>(() => Method(typeof(String), "ToUpperInvariant").InvokeOnLastArgument<String>());
    }
}
