/*
 * Adds a native camera name pointer to the shared media description.
 */
namespace SolreNix
{
    public class NativeCaptureInfo : NativeMediaInfo
    {
        unsafe sbyte* cameraName;
    }
}
