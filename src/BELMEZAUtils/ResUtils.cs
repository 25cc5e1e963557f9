/*
 * Loads an embedded asset from its URI into a Bitmap, and returns null if opening or decoding
 * throws.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace TELTAFEN.BELMEZAUtils;

public class ResUtils
{
    public static Bitmap? GetResImg(string file)
    {
        try
        {
            using (Stream stream = AssetLoader.Open(new Uri(file)))
            {
                return new Bitmap(stream);
            }
        }
        catch
        {
            return null;
        }
    }
}
