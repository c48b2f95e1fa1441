namespace DownloadData
{
    // Hooks of the tool that hid the program's strings and resources. The calls stay where the
    // tool put them; these members decode nothing.

    public partial class FlashVideoData
    {
        internal static void Vector(FlashVideoData data)
        {
        }
    }

    internal static class Simple1
    {
        internal static void Single()
        {
        }
    }
}
