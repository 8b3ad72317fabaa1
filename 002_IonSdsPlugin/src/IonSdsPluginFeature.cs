/*
 * Defines two internal plugin feature values; Licensing is zero, so it is also the enum's default
 * value.
 */
namespace IonSdsPlugin
{
    internal enum IonSdsPluginFeature
    {
        Licensing,

        CopyViewToSds
    }
}
