/*
 * Looks up two image brushes by the resource keys "BrushEn" and "BrushDis" in the running WPF
 * application on first read, then keeps them in static fields for later reads.
 */
using System.Windows.Media;

namespace K8S.Model
{
    public static class StaticResources
    {
        private static ImageBrush enableBrush;
        /// <summary>
        /// 明亮的颜色
        /// </summary>
        public static ImageBrush EnableBrush
        {
            get
            {
                // FindResource throws if the key is missing; a resource that is not an ImageBrush
                // gives null, so the lookup is repeated on the next read.
                if (enableBrush == null)
                {
                    enableBrush = System.Windows.Application.Current.FindResource("BrushEn") as ImageBrush;
                }
                return enableBrush;
            }
        }
        private static ImageBrush disableBrush;
        /// <summary>
        /// 暗淡的颜色
        /// </summary>
        public static ImageBrush DisableBrush
        {
            get
            {
                if (disableBrush == null)
                {
                    disableBrush = System.Windows.Application.Current.FindResource("BrushDis") as ImageBrush;
                }
                return disableBrush;
            }
        }
    }
}
