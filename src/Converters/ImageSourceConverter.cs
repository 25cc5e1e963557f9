/*
 * Turns an asset URI string into a Bitmap for one-way Avalonia image bindings. It returns null for
 * a non-string or empty value and for any failure while opening or decoding the asset.
 */
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform; // 为了加载资源
using System;
using System.Globalization;

namespace TELTAFEN.Converters
{
    // 转换器类
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 检查输入是否为字符串路径
            if (value is string path && !string.IsNullOrEmpty(path))
            {
                // Every exception is swallowed, including one from a malformed URI or a missing
                // asset, so the image just shows nothing.
                try
                {
                    // 使用 AssetLoader 加载 Assets 资源并返回 Bitmap 对象
                    using (var stream = AssetLoader.Open(new Uri(path)))
                    {
                        return new Bitmap(stream);
                    }
                }
                catch
                {
                    // 捕获加载失败，返回 null
                    return null;
                }
            }

            // 如果路径无效或为空，返回 null
            return null;
        }

        /// <summary>
        /// Throws, so any binding that uses this converter must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 单向绑定，不需要实现反向转换
            throw new NotSupportedException();
        }
    }
}
