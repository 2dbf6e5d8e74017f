// Stands in for Android.Runtime.GeneratedEnumAttribute, which marks enum parameters of bound Java methods (e.g. OnRequestPermissionsResult).
namespace Android.Runtime
{
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute { }
}
