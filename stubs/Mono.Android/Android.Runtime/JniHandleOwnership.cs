// Stands in for Mono.Android's Android.Runtime.JniHandleOwnership: who releases a JNI reference that is handed over.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}
