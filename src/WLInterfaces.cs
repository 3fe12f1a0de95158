/*
 * The default and static interfaces of the activatable classes WLConfig and NativeXHRSender.
 */
namespace WLWin8Native
{
    public interface IWLConfigClass { }

    public interface IWLConfigStatic { }

    public interface IWLNativeXHRSenderClass { }

    public interface IWLNativeXHRSenderStatic { }
}
